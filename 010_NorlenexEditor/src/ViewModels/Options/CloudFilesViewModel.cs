/*
 * Runs the home screen's cloud files option page. It copies the shared private template list into
 * a sorted, null-free info list, filters that list by search text, and shows it twelve items per
 * page. Template view models are built lazily, cached by Guid, and their previews load in the
 * background. Reload runs on construction, on refresh and on login or logout; it rebuilds
 * everything under a lock and subscribes to the template list's change events. Later changes
 * arrive through AddItem, RemoveItem and ClearItems, and each one re-pages the list. Busy flags
 * control the refresh command, and toolbar commands clear, refresh or upload templates.
 */
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using MsBox.Avalonia.Enums;
using Norlenex.Document.Views.ViewModels;
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels.Navigates;
using norlenex.Editor.ViewModels.Templates;
using norlenex.Editor.ViewModels.Users;
using norlenex.Editor.Services;
using norlenex.Print;
using norlenex.Print.Series;
using norlenex.Util;
using Norlenex.WebApi.Model;
using Norlenex.Templates;
using Norlenex.Templates.Mobile;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Norlenex.Documents.ViewModels;
using Template = Norlenex.Templates.Mobile.Template;

namespace norlenex.Editor.ViewModels.Options
{
    /// <summary>
    /// Implements IOptionViewModel so it can appear among the home page options. It keeps
    /// _allInfos, _displaySource, DisplayTemplates and _templatesCache consistent with one another.
    /// </summary>
    public class CloudFilesViewModel : ObservableObject, IOptionViewModel, IDisposable
    {
        private readonly IFileDialogService _dialogService;
        private bool _isSearching;
        /// <summary>
        /// Resolved from the service provider the first time the type is used, so the container
        /// must already be built by then. The constructor's event hooks and its first Reload run at
        /// that moment.
        /// </summary>
        static readonly CloudFilesViewModel _lazyInstance = App.ServiceProvider.GetRequiredService<CloudFilesViewModel>();
        public static CloudFilesViewModel Instance { get => _lazyInstance; }

        /// <summary>
        /// Removing each handler before adding it keeps this instance subscribed at most once per
        /// event. The first Reload runs on a thread-pool task, so it may start before
        /// _dialogService is assigned; Reload does not read the dialog service, and only Upload
        /// does.
        /// </summary>
        public CloudFilesViewModel(IFileDialogService dialogService)
        {
            AppViewModel.Instance.LanguageChanged -= Instance_LanguageChanged;
            AppViewModel.Instance.LanguageChanged += Instance_LanguageChanged;
            AppViewModel.Instance.User.Logined -= User_Logined;
            AppViewModel.Instance.User.Logined += User_Logined;
            AppViewModel.Instance.User.LoginOuted -= User_LoginOuted;
            AppViewModel.Instance.User.LoginOuted += User_LoginOuted;
            Task.Factory.StartNew(() => { Reload(); });
            _dialogService = dialogService;
        }

        /// <summary>
        /// Runs Dispose during finalization, which cancels preview loading and disposes the cached
        /// template view models.
        /// </summary>
        ~CloudFilesViewModel()
        {
            Dispose();
        }

        /// <summary>
        /// Forwards to the app-wide user, whose login state decides whether Reload refreshes the
        /// template list and whether Upload asks for a login.
        /// </summary>
        public UserViewModel User { get { return AppViewModel.Instance.User; } }
        public string Name
        {
            // Looked up lazily from resources. Instance_LanguageChanged sets the field back to
            // null, so the next read returns text in the new language.
            get { if (_name == null) { _name = ResourceUtil.GetString("Home.Option.CloudFiles"); } return _name; }
            set
            {
                if (_name == value) { return; }
                _name = value; OnPropertyChanged(nameof(Name));
            }
        }

        string _name;

        public string TipText
        {
            // Reads the same resource key as Name, so both show the same text until one of the
            // setters overrides it.
            get { if (_tipText == null) { _tipText = ResourceUtil.GetString("Home.Option.CloudFiles"); } return _tipText; }
            set
            {
                if (_tipText == value) { return; }
                _tipText = value; OnPropertyChanged(nameof(TipText));
            }
        }

        string _tipText;

        public Geometry IconGeo
        {
            // The cast gives null when the resource is missing or is not a Geometry; in that case
            // the lookup repeats on every read.
            get { if (_iconGeo == null) { _iconGeo = ResourceUtil.GetObject("Geometrys.Icons.Home.Options.CloudFiles") as Geometry; } return _iconGeo; }
            set
            {
                if (_iconGeo == value) { return; }
                _iconGeo = value; OnPropertyChanged(nameof(IconGeo));
            }
        }

        Geometry _iconGeo;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value) { return; }
                _isSelected = value; OnPropertyChanged(nameof(IsSelected));
            }
        }

        bool _isSelected;
        bool _isInitializing = false;

        /// <summary>
        /// Also raises CanRefreshData and IsEmptyDisplayResult, because both are computed from this
        /// flag.
        /// </summary>
        public bool IsInitializing
        {
            get => _isInitializing;
            set
            {
                if (_isInitializing == value) { return; }
                _isInitializing = value;
                OnPropertyChanged(nameof(IsInitializing));
                OnPropertyChanged(nameof(CanRefreshData));
                OnPropertyChanged(nameof(IsEmptyDisplayResult));
            }
        }
        bool _isRefreshing = false;
        /// <summary>
        /// This setter has no equality check, so every assignment raises all three notifications
        /// even when the value is unchanged.
        /// </summary>
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
                OnPropertyChanged(nameof(CanRefreshData));
                OnPropertyChanged(nameof(IsEmptyDisplayResult));
            }
        }

        bool _isClearing = false;
        /// <summary>
        /// Raises CanRefreshData too, so RefreshCommand is disabled while Clear is deleting
        /// templates.
        /// </summary>
        public bool IsClearing
        {
            get => _isClearing; set
            {
                _isClearing = value;
                OnPropertyChanged(nameof(IsClearing));
                OnPropertyChanged(nameof(CanRefreshData));
            }
        }

        bool _isUploading = false;
        /// <summary>
        /// Set and cleared by Upload. It also blocks a second upload, both through the command's
        /// can-execute and through the check at the start of Upload.
        /// </summary>
        public bool IsUploading
        {
            get => _isUploading;
            set
            {
                _isUploading = value;
                OnPropertyChanged(nameof(IsUploading));
                OnPropertyChanged(nameof(CanRefreshData));
            }
        }

        bool _isTemplateLoading = false;
        public bool IsTemplateLoading
        {
            get => _isTemplateLoading;
            set
            {
                if (_isTemplateLoading == value) { return; }
                _isTemplateLoading = value;
                OnPropertyChanged(nameof(IsTemplateLoading));
                OnPropertyChanged(nameof(CanRefreshData));
                OnPropertyChanged(nameof(IsEmptyDisplayResult));
            }
        }

        /// <summary>
        /// True only when no initialization, refresh, clear, template load or upload is in
        /// progress, and RefreshCommand's can-execute reads it. For example, while IsUploading is
        /// true this returns false and Refresh cannot run from the command.
        /// </summary>
        public bool CanRefreshData { get => !IsInitializing && !IsRefreshing && !IsClearing && !IsTemplateLoading && !IsUploading; }

        /// <summary>
        /// Template view models keyed by info Guid. CacheAndGetTemplate builds them on demand, and
        /// they are released and disposed when their Guid leaves the info list or the keep list
        /// given to EvictTemplatesOutside.
        /// </summary>
        private Dictionary<string, TemplateViewModel> _templatesCache = new Dictionary<string, TemplateViewModel>();

        PrivateTemplateList _privateTemplateList;
        /// <summary>
        /// Reassigned from the app-wide list on each Reload. CacheAndGetTemplate, Clear and Reload
        /// read its Infos, Owner and local file paths.
        /// </summary>
        public PrivateTemplateList PrivateTemplateList
        {
            get => _privateTemplateList;
            private set
            {
                _privateTemplateList = value;
                OnPropertyChanged(nameof(PrivateTemplateList));
            }
        }

        string _searchText;
        /// <summary>
        /// Setting this only raises a notification. The list is filtered again the next time Search
        /// or another re-page runs.
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (_searchText != value) { _searchText = value; OnPropertyChanged(nameof(SearchText)); }
            }
        }

        /// <summary>
        /// Makes Reload calls from construction, login events and Refresh run one at a time.
        /// IsInitializing is reset before the lock is released, so a waiting caller then runs its
        /// own full reload.
        /// </summary>
        readonly object _reloadLock = new object();

        public PrinterSeries PrinterSeries
        {
            get
            {
                // Resolved lazily: first the series name saved in settings, otherwise the series
                // of the selected printer. That name is matched against PrinterSeriesList, falling
                // back to the list's first entry. The resolved ID is then written to
                // AppViewModel.CurrentPrinterSeries. If the list is empty the field stays null and
                // the lookup repeats on each read.
                if (_printerSeries == null)
                {
                    var str = AppViewModel.Instance.Settings.PrinterSeries;
                    if (string.IsNullOrWhiteSpace(str))
                    {
                        var printer = AppViewModel.Instance.SelectedPrinter;
                        if (printer != null && printer.SeriesType.HasValue)
                        {
                            var model = AppViewModel.Instance.PrinterManger.GetPrinterSeries(printer.SeriesType.Value, printer.Name);
                            if (model != null)
                            {
                                str = model.Name;
                            }
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(str))
                    {
                        _printerSeries = AppViewModel.PrinterSeriesList.FirstOrDefault(p => p.Name == str);
                    }
                    if (_printerSeries == null)
                    {
                        _printerSeries = AppViewModel.PrinterSeriesList.FirstOrDefault();
                    }
                    if (_printerSeries != null)
                    {
                        AppViewModel.Instance.CurrentPrinterSeries = _printerSeries.ID;
                    }

                }
                return _printerSeries;
            }
            set
            {
                // Saves the new series ID and name to app state and settings, then reloads
                // templates on a background task. ReloadTemplates moves its own work to the UI
                // thread. A null value skips the saving but still triggers the reload.
                if (_printerSeries == value) { return; }
                _printerSeries = value;
                OnPropertyChanged(nameof(PrinterSeries));
                OnPropertyChanged(nameof(SeriesID));
                if (PrinterSeries != null)
                {
                    AppViewModel.Instance.CurrentPrinterSeries = PrinterSeries.ID;
                    AppViewModel.Instance.Settings.PrinterSeries = PrinterSeries.Name;
                }
                Task.Factory.StartNew(() => { ReloadTemplates(); });
            }
        }

        norlenex.Print.Series.PrinterSeries _printerSeries;

        public string SeriesID
        {
            get
            {
                // Returns null when no series can be resolved. The ID "-1" is returned as "1", and
                // any other ID is returned unchanged.
                if (PrinterSeries == null) { return null; }
                if (PrinterSeries.ID == (-1).ToString())
                {
                    return 1.ToString();
                }
                return PrinterSeries.ID;
            }
        }

        public PrinterSeriesViewModel PrinterSeriesVM
        {
            get
            {
                // Finds the wrapper whose Model equals the current series. Setting a wrapper
                // forwards its model, or null, to PrinterSeries, which then does the saving and
                // the reload.
                if (PrinterSeries != null) { return PrinterSeriesVMList.FirstOrDefault(p => p.Model == PrinterSeries); }
                return null;
            }
            set
            {
                if (PrinterSeriesVM != value)
                {
                    PrinterSeries = value?.Model;
                    OnPropertyChanged(nameof(PrinterSeriesVM));
                }
            }
        }

        public List<PrinterSeriesViewModel> PrinterSeriesVMList { get => AppViewModel.PrinterSeriesVMList; }

        ThreadSafeObservableCollection<TemplateViewModel> _templates;
        /// <summary>
        /// Created empty on first read. RemoveItem and ClearItems remove items from it; the paged
        /// list the user sees is DisplayTemplates.
        /// </summary>
        public ThreadSafeObservableCollection<TemplateViewModel> Templates
        {
            get
            {
                if (_templates == null) { _templates = new ThreadSafeObservableCollection<TemplateViewModel>(); }
                return _templates;
            }
            private set
            {
                if (_templates == value) { return; }
                _templates = value; OnPropertyChanged(nameof(Templates));
            }
        }

        ThreadSafeObservableCollection<TemplateViewModel> _displayTemplates;
        /// <summary>
        /// Holds only the current page. ApplyCurrentPageToDisplay replaces its contents in one
        /// batch, and its CollectionChanged handler raises IsEmptyDisplayResult again.
        /// </summary>
        public ThreadSafeObservableCollection<TemplateViewModel> DisplayTemplates
        {
            get
            {
                if (_displayTemplates == null) { _displayTemplates = new ThreadSafeObservableCollection<TemplateViewModel>(); }
                return _displayTemplates;
            }
            private set
            {
                if (_displayTemplates == value) { return; }
                _displayTemplates = value; OnPropertyChanged(nameof(DisplayTemplates)); OnPropertyChanged(nameof(IsEmptyDisplayResult));
            }
        }

        ThreadSafeObservableCollection<FolderModel> _displayFiles;
        public ThreadSafeObservableCollection<FolderModel> DisplayFiles
        {
            get
            {
                if (_displayFiles == null) { _displayFiles = new ThreadSafeObservableCollection<FolderModel>(); }
                return _displayFiles;
            }
            private set
            {
                if (_displayFiles == value) { return; }
                _displayFiles = value; OnPropertyChanged(nameof(_displayFiles));
            }
        }
        /// <summary>
        /// Reads the count of whichever collection DisplayFiles currently returns, which
        /// InitFolderList replaces on every Reload.
        /// </summary>
        public bool IsEmptyFilesDisplayResult { get => DisplayFiles.Count == 0; }
        /// <summary>
        /// Stays false while initialization, refresh or template loading is running, so a page
        /// counts as empty only after loading has finished.
        /// </summary>
        public bool IsEmptyDisplayResult { get => !IsInitializing && !IsRefreshing && !IsTemplateLoading && DisplayTemplates.Count == 0; }

        /// <summary>
        /// Clears the cached texts so the getters read the resources again, and asks bindings to
        /// re-read the series list for translated names.
        /// </summary>
        private void Instance_LanguageChanged(object sender, EventArgs e)
        {
            try
            {

                _name = null;
                OnPropertyChanged(nameof(Name));
                _tipText = null;
                OnPropertyChanged(nameof(TipText));
                OnPropertyChanged(nameof(PrinterSeriesVMList));
            }
            catch (Exception ex) { Log.Error($"Error:{ex}"); }
        }

        /// <summary>
        /// Waits one second on a pool thread before reloading. The try block only guards starting
        /// the task; errors inside Reload are caught and logged by Reload itself.
        /// </summary>
        private void User_Logined()
        {
            try
            {
                Task.Factory.StartNew(() => { System.Threading.Thread.Sleep(1000); Reload(); });
            }
            catch (Exception ex) { Log.Error($"Error:{ex}"); }
        }

        /// <summary>
        /// Runs the same delayed reload as on login, so the page rebuilds for the logged-out state.
        /// </summary>
        private void User_LoginOuted()
        {
            try
            {
                Task.Factory.StartNew(() => { System.Threading.Thread.Sleep(1000); Reload(); });
            }
            catch (Exception ex) { Log.Error($"Error:{ex}"); }
        }
        /// <summary>
        /// The order of these steps matters. The infos handler stays detached while the list is
        /// synced and refreshed, so changes made by PrivateTemplateList.Refresh are not also
        /// handled one by one by AddItem and RemoveItem. The first sync and ReloadTemplates show
        /// the local list before that refresh. The sync after the handler is reattached picks up
        /// whatever the refresh changed. IsInitializing is cleared in finally even when a step
        /// throws.
        /// </summary>
        private void Reload()
        {
            lock (_reloadLock)
            {
                try
                {
                    if (IsInitializing) { return; }
                    IsInitializing = true;
                    PrivateTemplateList = AppViewModel.Instance.PrivateTemplateList;
                    // Removing each handler before adding it keeps one handler per collection
                    // across repeated reloads.
                    Templates.CollectionChanged -= Templates_CollectionChanged;
                    Templates.CollectionChanged += Templates_CollectionChanged;
                    DisplayTemplates.CollectionChanged -= DisplayTemplates_CollectionChanged;
                    DisplayTemplates.CollectionChanged += DisplayTemplates_CollectionChanged;
                    PrivateTemplateList.Infos.CollectionChanged -= Infos_CollectionChanged;
                    SyncTemplatesFromInfos(PrivateTemplateList.Infos.ToList());
                    ReloadTemplates();
                    if (AppViewModel.Instance.User.IsLogined) { PrivateTemplateList.Refresh(); }
                    // Reattached only after the refresh; the full sync and reload that follow
                    // cover the refresh's changes.
                    PrivateTemplateList.Infos.CollectionChanged += Infos_CollectionChanged;
                    SyncTemplatesFromInfos(PrivateTemplateList.Infos.ToList());
                    ReloadTemplates();
                    // Rebuilds DisplayFiles on every reload.
                    InitFolderList();
                }
                catch (Exception ex) { Log.Error($"Error:{ex}"); }
                finally { IsInitializing = false; }
            }
        }

        /// <summary>
        /// 与本地文件列表同步：排序后的 infos（去 null），并释放已删除条目的缓存，避免翻页时「列表已变但仍用旧缓存」。
        /// </summary>
        private void SyncTemplatesFromInfos(IReadOnlyList<SimpleTemplateInfo> infos)
        {
            // Calls itself again synchronously on the UI thread, so Reload waits for the sync to
            // finish before it calls ReloadTemplates. Null entries are dropped and the list is
            // sorted with TemplateCompare. Cache entries whose Guid is no longer listed get their
            // preview released and are disposed. For example, if the cache holds A, B and C and
            // the new infos hold A, C and D, then B is disposed and removed, and D is built later
            // when its page is shown.
            if (!Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Invoke(() => SyncTemplatesFromInfos(infos));
                return;
            }
            _allInfos = infos == null ? new List<SimpleTemplateInfo>() : infos.Where(i => i != null).ToList();
            _allInfos.Sort(new TemplateCompare());
            // 清理不在新列表中的缓存，防止模板被替换但旧 ViewModel 残留
            var guids = new HashSet<string>();
            foreach (var info in _allInfos) { if (!string.IsNullOrEmpty(info.Guid)) { guids.Add(info.Guid); } }
            // The keys are copied with ToList because removing from the dictionary while
            // enumerating Keys would throw.
            foreach (var key in _templatesCache.Keys.Where(k => !guids.Contains(k)).ToList())
            {
                try { _templatesCache[key]?.ReleasePreviewImage(); _templatesCache[key]?.Dispose(); } catch (Exception ex) { Log.Error($"Error:{ex}"); }
                _templatesCache.Remove(key);
            }
        }

        /// <summary>
        /// Builds a new DisplayFiles collection with two folder entries, each with its own bitmap
        /// loaded from the same file-icon asset. The backing field is assigned directly, so no
        /// DisplayFiles notification is raised; bindings see the new collection only when they read
        /// the property again.
        /// </summary>
        public void InitFolderList()
        {
            _displayFiles = new ThreadSafeObservableCollection<FolderModel>();
            DisplayFiles.Add(new FolderModel
            {
                Name = "test1",
                FilePath = "ddd",
                IsNewFile = true,
                PreviewImage = new Avalonia.Media.Imaging.Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri("avares://norlenex.Editor/Themes/Images/Icons/File.png")))
            });
            DisplayFiles.Add(new FolderModel
            {
                Name = "test2",
                FilePath = "ddd",
                IsNewFile = true,
                PreviewImage = new Avalonia.Media.Imaging.Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri("avares://norlenex.Editor/Themes/Images/Icons/File.png")))
            });
        }

        /// <summary>
        /// Returns the cached view model for the info's Guid, or builds a new one. When the info
        /// has no series or no client type, the template file at its local path is read as JSON to
        /// fill both in. This changes the shared info object, so later builds skip the file read.
        /// Any exception, including a lookup with a null Guid, is logged and returns null, and
        /// callers skip null results.
        /// </summary>
        private TemplateViewModel CacheAndGetTemplate(SimpleTemplateInfo dataInfo)
        {
            try
            {
                if (_templatesCache.ContainsKey(dataInfo.Guid)) { return _templatesCache[dataInfo.Guid]; }
                var path = PrivateTemplateList.GetLocalDataFilePath(dataInfo);
                if (string.IsNullOrEmpty(dataInfo.PrinterSeries) || dataInfo.ClientType == null)
                {
                    var temp = JsonUtil.Read<Template>(path);
                    if (temp != null)
                    {
                        dataInfo.PrinterSeries = temp.series;
                        dataInfo.ClientType = (ClientType)temp.tClientType;
                    }
                }
                var model = new TemplateViewModel(PrivateTemplateList.Owner, dataInfo, path) { PrinterSeries = dataInfo.PrinterSeries };
                model.Width = dataInfo.Width;
                model.Height = dataInfo.Height;
                model.LocalGuid = dataInfo.Guid;
                model.FilePath = dataInfo.FilePath;
                if (dataInfo.ClientType != null) { model.ClientType = dataInfo.ClientType.Value; }
                // Stored under the Guid before returning, so the page pass and the warm-up pass in
                // ApplyCurrentPageToDisplay share one view model per template.
                _templatesCache[dataInfo.Guid] = model;
                return model;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}"); return null;
            }
        }

        public void ReloadTemplates()
        {
            // Posts itself asynchronously to the UI thread when called from elsewhere, so
            // background callers return before the reload runs.
            if (!Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Post(() => ReloadTemplates());
                return;
            }
            try
            {
                IsTemplateLoading = true;
                // Only drops null entries here; no series filtering is applied to the infos.
                var infos = FilterInfosForSeries(_allInfos);
                Templates.CollectionChanged -= Templates_CollectionChanged;
                try
                {
                    // With the view attached, it filters again and shows page one with previews.
                    // With the view detached, it only rebuilds _displaySource and empties
                    // DisplayTemplates, leaving _displayReady false so that OnViewAttached
                    // rebuilds the page later.
                    if (_isViewAttached)
                    {
                        _displayReady = false;
                        ShowPagedTemplates(infos, resetToFirstPage: true);
                    }
                    else
                    {
                        _displayReady = false;
                        _displaySource = FilterForDisplay(infos);
                        DisplayTemplates.ReplaceAll(Array.Empty<TemplateViewModel>());
                        NotifyPagerProperties();
                    }
                }
                finally { Templates.CollectionChanged += Templates_CollectionChanged; }
            }
            catch (Exception ex) { Log.Error($"Error:{ex}"); }
            finally { IsTemplateLoading = false; }
        }

        #region 分页

        /// <summary>
        /// Items per page, passed to every HomeOptionPager call.
        /// </summary>
        public const int PageSize = 12;

        int _currentPage = 1;

        public int CurrentPage
        {
            get => _currentPage;
            set
            {
                // The requested page is clamped against TotalCount before the comparison, so a
                // request outside the range lands on a valid page, or does nothing if it clamps to
                // the current page. A real change renders the new page and updates the pager
                // properties and command states.
                var clamped = HomeOptionPager.ClampPage(value, TotalCount, PageSize);
                if (_currentPage == clamped) { return; }
                _currentPage = clamped;
                OnPropertyChanged(nameof(CurrentPage));
                ApplyCurrentPageToDisplay();
                NotifyPagerProperties();
            }
        }

        /// <summary>
        /// Counts the search-filtered display source, not every info.
        /// </summary>
        public int TotalCount => _displaySource?.Count ?? 0;

        public int TotalPages => HomeOptionPager.TotalPages(TotalCount, PageSize);

        /// <summary>
        /// Also false when the list is empty, so the first and previous commands are disabled when
        /// nothing matches.
        /// </summary>
        public bool CanGoPreviousPage => CurrentPage > 1 && TotalCount > 0;

        public bool CanGoNextPage => CurrentPage < TotalPages && TotalCount > 0;

        public bool IsPagerVisible => TotalCount > 0;

        /// <summary>
        /// The format receives the current page, total pages and total count, in that order. For
        /// example, page 2 of 3 with 30 items fills {0} with 2, {1} with 3 and {2} with 30. The
        /// built-in format is used when the resource is missing or empty.
        /// </summary>
        public string PageInfoText
        {
            get
            {
                if (TotalCount <= 0) { return string.Empty; }
                var fmt = ResourceUtil.GetString("Home.Option.Pager.InfoFormat");
                if (string.IsNullOrEmpty(fmt)) { fmt = "第 {0}/{1} 页，共 {2} 条"; }
                return string.Format(fmt, CurrentPage, TotalPages, TotalCount);
            }
        }

        RelayCommand _firstPageCommand;
        /// <summary>
        /// Each command is created once, on first read. First and Previous share CanGoPreviousPage,
        /// Next and Last share CanGoNextPage, and NotifyPagerProperties re-queries all four.
        /// Decrement and increment go through the clamping CurrentPage setter.
        /// </summary>
        public RelayCommand FirstPageCommand => _firstPageCommand ??= new RelayCommand(() => CurrentPage = 1, () => CanGoPreviousPage);

        RelayCommand _previousPageCommand;
        public RelayCommand PreviousPageCommand => _previousPageCommand ??= new RelayCommand(() => CurrentPage--, () => CanGoPreviousPage);

        RelayCommand _nextPageCommand;
        public RelayCommand NextPageCommand => _nextPageCommand ??= new RelayCommand(() => CurrentPage++, () => CanGoNextPage);

        RelayCommand _lastPageCommand;
        public RelayCommand LastPageCommand => _lastPageCommand ??= new RelayCommand(() => CurrentPage = TotalPages, () => CanGoNextPage);

        /// <summary>视图（Tab）被附加，仅在每次打开主页 Option 列表时调用。</summary>
        public void OnViewAttached()
        {
            // If a page was already rendered and still has items, it only re-applies the current
            // page, reusing cached view models and restarting preview loading. Otherwise it
            // rebuilds from _allInfos, going back to page one only when the previous display
            // source was empty.
            _isViewAttached = true;
            // 优先复用已构建的预览层（方案B）；无缓存时再按当前页重建（方案A）
            if (_displayReady && DisplayTemplates.Count > 0) { ApplyCurrentPageToDisplay(); return; }
            ShowPagedTemplates(_allInfos, resetToFirstPage: _displaySource.Count == 0);
        }

        /// <summary>视图（Tab）被卸载：关闭列表时停止预览加载；ViewModel 保留，可秒开。</summary>
        public void OnViewDetached()
        {
            // Leaves DisplayTemplates and the cache as they are so the next attach can reuse them;
            // only preview loading is stopped.
            _isViewAttached = false;
            CancelPreviewLoading();
        }

        private void CancelPreviewLoading()
        {
            // 传入的预览版本号递增 => 旧的异步加载任务在赋值前自检到不一致而停止
            Interlocked.Increment(ref _displayPopulateVersion);
            // Cancels and disposes the current preview token source, which CacheImagesBatch checks
            // before each item. Setting the field to null makes later cancel calls skip the
            // disposed source.
            _cacheImageCts?.Cancel();
            _cacheImageCts?.Dispose();
            _cacheImageCts = null;
        }

        /// <summary>
        /// Raises every pager-derived property and re-queries the can-execute of all four page
        /// commands. Call it after _displaySource or _currentPage has been changed directly through
        /// the field.
        /// </summary>
        private void NotifyPagerProperties()
        {
            OnPropertyChanged(nameof(TotalCount));
            OnPropertyChanged(nameof(TotalPages));
            OnPropertyChanged(nameof(CanGoPreviousPage));
            OnPropertyChanged(nameof(CanGoNextPage));
            OnPropertyChanged(nameof(IsPagerVisible));
            OnPropertyChanged(nameof(PageInfoText));
            OnPropertyChanged(nameof(CurrentPage));
            _firstPageCommand?.NotifyCanExecuteChanged();
            _previousPageCommand?.NotifyCanExecuteChanged();
            _nextPageCommand?.NotifyCanExecuteChanged();
            _lastPageCommand?.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Keeps a template unless SeriesID parses as a non-zero integer that is missing from the
        /// template's series types. For example, SeriesID "3" with series types {1, 2} excludes the
        /// template. SeriesID "0", a non-numeric or null ID, or null series types all keep it.
        /// </summary>
        private bool ShouldIncludeTemplate(TemplateViewModel template)
        {
            var seriesId = SeriesID;
            int? index = null;
            //如果因技术问题，导致SeriesID不能解析成整数，返回全部文件列表
            //由这返回，给用户在云列表中查看自己的文件
            if (int.TryParse(seriesId, out int _index)) { index = _index; }
            //用户如果切换了打印机系列，则选择正确的模板列表
            if (!string.IsNullOrWhiteSpace(seriesId) && index.HasValue)
            {
                var ss = template.GetSeriesTypes();
                if (index != 0 && ss != null && !ss.Contains(index.Value)) { return false; }
            }
            return true;
        }

        /// <summary>按搜索关键字过滤后展示一页，并异步预取当前页缩略图。</summary>
        private void ShowPagedTemplates(IEnumerable<SimpleTemplateInfo> infos, bool resetToFirstPage)
        {
            // Writes _currentPage directly instead of going through the CurrentPage setter, so the
            // page is rendered once, in ApplyCurrentPageToDisplay. When resetToFirstPage is false,
            // as after an add or remove, the current page is kept but clamped to the new total.
            CancelPreviewLoading();   // 旧一轮预览停止，版本号递增
            _displaySource = FilterForDisplay(infos);
            if (resetToFirstPage || _currentPage < 1) { _currentPage = 1; }
            _currentPage = HomeOptionPager.ClampPage(_currentPage, TotalCount, PageSize);
            NotifyPagerProperties();
            ApplyCurrentPageToDisplay();
        }

        /// <summary>按当前页为主渲染；同时小批量预热前/后各 5 条，让翻页更快。</summary>
        private void ApplyCurrentPageToDisplay()
        {
            // Builds view models for the warm-up window first and then for the page itself, so the
            // page lookups find entries already cached. EvictTemplatesOutside keeps only the Guids
            // in the window list. Previews then load page first, under a new token that replaces
            // and cancels any earlier batch.
            var pageItems = HomeOptionPager.GetPageItems(_displaySource, CurrentPage, PageSize);
            var cacheItems = HomeOptionPager.GetCachedPageItems(_displaySource, CurrentPage, PageSize, 5);

            // 1) 为预热窗口（当前页 ± 5）创建/获取 ViewModel（缓存优先）
            var cacheTemplates = new List<TemplateViewModel>();
            foreach (var info in cacheItems)
            {
                var tvm = CacheAndGetTemplate(info);
                if (tvm != null) { cacheTemplates.Add(tvm); }
            }

            // 2) 当前页用于展示；缓存中已有的 ViewModel 直接复用（不再重复创建）
            var pageTemplates = new List<TemplateViewModel>();
            foreach (var info in pageItems)
            {
                var tvm = CacheAndGetTemplate(info);
                if (tvm == null) { continue; }
                pageTemplates.Add(tvm);
            }

            // 先释放窗口外的预览（避免翻页到第100页仍占 100 页内存），
            // 再整批替换成当前页，一次通知减少列表重建次数；窗口内的会保留以便下一页继续用
            EvictTemplatesOutside(cacheItems);
            DisplayTemplates.ReplaceAll(pageTemplates);
            _displayReady = true;
            OnPropertyChanged(nameof(IsEmptyDisplayResult));

            // The previous token source is cancelled and disposed before the new one is stored, so
            // at most one preview batch keeps running.
            _cacheImageCts?.Cancel();
            _cacheImageCts?.Dispose();
            var cts = new CancellationTokenSource();
            _cacheImageCts = cts;
            StartGetItemsImage(OrderPreviewLoad(pageTemplates, cacheTemplates), cts.Token);
        }

        /// <summary>
        /// 释放缓存中所有「不在保留集合」里的模板预览，避免整份缓存常驻内存。
        /// </summary>
        private void EvictTemplatesOutside(IList<SimpleTemplateInfo> keepInfos)
        {
            // A null or empty keep list disposes the whole cache. Null entries and empty Guids in
            // the list are skipped. For example, with keep {B, C} and cache {A, B, C, D}, A and D
            // have their previews released, are disposed and are removed.
            var keep = new HashSet<string>();
            if (keepInfos != null)
            {
                foreach (var i in keepInfos)
                {
                    if (i != null && !string.IsNullOrEmpty(i.Guid)) { keep.Add(i.Guid); }
                }
            }
            foreach (var key in _templatesCache.Keys.Where(k => !keep.Contains(k)).ToList())
            {
                try { _templatesCache[key]?.ReleasePreviewImage(); _templatesCache[key]?.Dispose(); } catch (Exception ex) { Log.Error($"Error:{ex}"); }
                _templatesCache.Remove(key);
            }
        }

        /// <summary>
        /// 预览加载顺序：当前页在前（保证用户立刻看到当前页），预热批次在后；
        /// 同一 ViewModel 出现在两者时只排在第一位，避免重复 CacheImage。
        /// </summary>
        private static List<TemplateViewModel> OrderPreviewLoad(List<TemplateViewModel> pageItems, List<TemplateViewModel> cacheItems)
        {
            // Removes duplicates using a HashSet, keeping each view model's first position. For
            // example, page [B, C] and window [A, B, C, D] produce [B, C, A, D].
            var list = new List<TemplateViewModel>((cacheItems?.Count ?? pageItems.Count));
            var seen = new HashSet<TemplateViewModel>();
            if (pageItems != null)
            {
                foreach (var t in pageItems)
                {
                    if (t == null) { continue; }
                    if (seen.Add(t)) { list.Add(t); }
                }
            }
            if (cacheItems != null)
            {
                foreach (var t in cacheItems)
                {
                    if (t == null) { continue; }
                    if (seen.Add(t)) { list.Add(t); }
                }
            }
            return list;
        }

        /// <summary>去除 null 条目；不做搜索（分页前先传入此集合）。</summary>
        private List<SimpleTemplateInfo> FilterInfosForSeries(IEnumerable<SimpleTemplateInfo> infos)
        {
            var list = new List<SimpleTemplateInfo>();
            if (infos == null) { return list; }
            foreach (var dataInfo in infos)
            {
                if (dataInfo == null) { continue; }
                list.Add(dataInfo);
            }
            return list;
        }

        /// <summary>再按搜索关键字过滤，得到最终用于展示的源列表（供分页显示用）。</summary>
        private List<SimpleTemplateInfo> FilterForDisplay(IEnumerable<SimpleTemplateInfo> infos)
        {
            // Items with an empty name are kept whatever the search is. Otherwise an item matches
            // when its name contains SearchText, compared ordinally and case-sensitively, or when
            // its width or height printed as text equals SearchText exactly. For example, "40"
            // keeps "Box40" and any item whose width or height prints as "40".
            var list = new List<SimpleTemplateInfo>();
            if (infos == null) { return list; }
            foreach (var dataInfo in infos)
            {
                if (dataInfo == null) { continue; }
                if (string.IsNullOrEmpty(SearchText)) { list.Add(dataInfo); continue; }
                if (string.IsNullOrEmpty(dataInfo.Name)) { list.Add(dataInfo); continue; }
                if (dataInfo.Name.Contains(SearchText) ||
                    dataInfo.Width.ToString().Equals(SearchText) ||
                    dataInfo.Height.ToString().Equals(SearchText)) { list.Add(dataInfo); }
            }
            return list;
        }

        /// <summary>
        /// Adds to Templates only when ShouldIncludeTemplate passes, either at insertIdx or at the
        /// end.
        /// </summary>
        private void AddTemplateWithFilter(TemplateViewModel template, bool isInsert = false, int insertIdx = 0)
        {
            if (!ShouldIncludeTemplate(template)) { return; }
            if (isInsert) { Templates.Insert(insertIdx, template); return; }
            Templates.Add(template);
        }

        /// <summary>
        /// Incremented atomically by CancelPreviewLoading each time a preview round is stopped.
        /// </summary>
        private int _displayPopulateVersion;
        /// <summary>
        /// Set true once a page has been rendered. ReloadTemplates clears it, and OnViewAttached
        /// reads it to choose between reusing the page and rebuilding it.
        /// </summary>
        private volatile bool _displayReady;

        CancellationTokenSource _cacheImageCts;
        /// <summary>
        /// 按给定顺序为条目异步生成预览（不创建新条目）；取消令牌触发后停止。
        /// </summary>
        private void StartGetItemsImage(IList<TemplateViewModel> items, CancellationToken token)
        {
            // Starts the batch without awaiting it, so the UI-thread caller continues at once. The
            // items are copied to a new list only when they are not already a List.
            if (items == null || items.Count == 0) { return; }
            _ = CacheImagesBatch(items as List<TemplateViewModel> ?? new List<TemplateViewModel>(items), token);
        }

        // 逐条生成预览；单条失败不影响其他条目。
        private static async Task CacheImagesBatch(IList<TemplateViewModel> items, CancellationToken token)
        {
            // Items load one after another. ConfigureAwait(false) lets later items continue off
            // the UI thread. Cancellation is checked before each item and also passed to
            // CacheImage. A cancellation exception from CacheImage is logged like any other error,
            // and the loop stops at its next check.
            foreach (var item in items)
            {
                if (token.IsCancellationRequested) { break; }
                try { await item.CacheImage(token).ConfigureAwait(false); }
                catch (Exception ex) { Log.Error($"Error:{ex}"); }
            }
        }

        #endregion

        /// <summary>增量改动（新建/复制/删除）的结果；注意不是全量刷新，需要「判断当前模板列表的这次改动」。</summary>
        private void AddItem(SimpleTemplateInfo dataInfo, bool sort = false)
        {
            // Appends the info when no existing entry has the same Guid, sorts again when asked,
            // and re-pages while keeping the current page. A duplicate Guid is not added, but the
            // list is still re-paged.
            try
            {
                if (dataInfo == null) { return; }
                // 同一 Guid 已存在时不重复添加
                if (_allInfos.All(x => x == null || x.Guid != dataInfo.Guid)) { _allInfos.Add(dataInfo); }
                if (sort) { _allInfos.Sort(new TemplateCompare()); }
                ShowPagedTemplates(_allInfos, resetToFirstPage: false);
            }
            catch (Exception ex) { Log.Error($"Error:{ex}"); }
        }

        private void RemoveItem(SimpleTemplateInfo objectInfo)
        {
            try
            {
                // Removes every info with this Guid, disposes its cached view model and takes it
                // out of Templates, then re-pages on the same page, clamped if that page no longer
                // exists.
                if (objectInfo != null && !string.IsNullOrEmpty(objectInfo.Guid))
                {
                    _allInfos.RemoveAll(x => x != null && x.Guid == objectInfo.Guid);
                }
                if (_templatesCache.ContainsKey(objectInfo.Guid))
                {
                    var template = _templatesCache[objectInfo.Guid];
                    template?.ReleasePreviewImage();
                    template?.Dispose();
                    _templatesCache.Remove(objectInfo.Guid);
                    Templates.Remove(template);
                }
                ShowPagedTemplates(_allInfos, resetToFirstPage: false);
            }
            catch (Exception ex) { Log.Error($"Error:{ex}"); }
        }


        private void ClearItems()
        {
            try
            {
                // Disposes each cached view model on its own, so one failure does not stop the
                // rest. It then empties the info list and Templates and shows an empty first page.
                var list = _templatesCache.Values.ToList();
                foreach (var tvm in list)
                {
                    try { tvm?.ReleasePreviewImage(); tvm?.Dispose(); } catch (Exception ex) { Log.Error($"Error:{ex}"); }
                }
                _templatesCache.Clear();
                _allInfos = new List<SimpleTemplateInfo>();
                Templates.Clear();
                ShowPagedTemplates(_allInfos, resetToFirstPage: true);
            }
            catch (Exception ex) { Log.Error($"Error:{ex}"); }
        }

        private void Infos_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Removals are handled before additions, so a Replace event drops the old Guid and
                // then adds the new info. Each item triggers its own re-page. On Reset any listed
                // items are handled first and then everything is cleared.
                if (e.OldItems != null) { foreach (SimpleTemplateInfo dataInfo in e.OldItems) { RemoveItem(dataInfo); } }
                if (e.NewItems != null) { foreach (SimpleTemplateInfo dataInfo in e.NewItems) { AddItem(dataInfo, true); } }
                if (e.Action == NotifyCollectionChangedAction.Reset) { ClearItems(); }
            }
            catch (Exception ex) { Log.Error($"Error:{ex}"); }
        }

        private void Templates_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        private void DisplayTemplates_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Raises the empty-state flag again after every page replacement.
                OnPropertyChanged(nameof(IsEmptyDisplayResult));
            }
            catch (Exception ex) { Log.Error($"Error:{ex}"); }
        }

        public virtual void Dispose()
        {
            // Cancels preview loading, then disposes every cached view model and empties the
            // cache. The info lists and event subscriptions stay in place. The finalizer also
            // calls this method.
            CancelPreviewLoading();
            // 查看器关闭或关窗时统一释放本地模板缓存，避免 TemplateViewModel / DrawingImage 驻留
            var cached = _templatesCache.Values.ToList();
            foreach (var tvm in cached)
            {
                try { tvm?.Dispose(); } catch (Exception ex) { Log.Error($"Error:{ex}"); }
            }
            _templatesCache.Clear();
        }

        /// <summary>
        /// A new RelayCommand is created on every read. Search runs synchronously, so _isSearching
        /// is true only during the call.
        /// </summary>
        public ICommand SearchCommand { get => new RelayCommand(Search, () => !_isSearching); }
        public void Search()
        {
            try
            {
                _isSearching = true;
                // Filters all infos again with the current SearchText and goes back to page one.
                ShowPagedTemplates(_allInfos, resetToFirstPage: true);
            }
            catch (Exception ex) { Log.Error($"Error:{ex}"); }
            finally { _isSearching = false; }
        }

        public ICommand ClearCommand { get => new RelayCommand(Clear, () => !IsClearing); }

        /// <summary>清除本地所有模板</summary>
        public async void Clear()
        {
            try
            {
                IsClearing = true;
                var view = new DeleteLocalFileDialogView(ResourceUtil.GetString("Home.Option.Toolbar.Clear.CloudFiles.MsgTip"), null, true);
                var result = await view.ShowDialog(null);
                if (result == ButtonResult.Ok)
                {
                    var isDeleteFile = view.IsCheckedOption ?? false;
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            // Takes a snapshot of the infos, so the loop's enumeration does not
                            // depend on later changes to Infos.
                            var temps = PrivateTemplateList?.Infos?.ToList() ?? new List<SimpleTemplateInfo>();
                            var pData = this.PrivateTemplateList;
                            foreach (var dataInfo in temps)
                            {
                                var temp = Dispatcher.UIThread.Invoke(() => CacheAndGetTemplate(dataInfo));
                                if (temp != null) { temp.Delete(isDeleteFile, pData); }
                            }
                        }
                        catch (Exception ex) { Log.Error($"Error:{ex}"); }
                        finally
                        {
                            System.Threading.Thread.Sleep(1000);
                            IsClearing = false;
                            AppViewModel.Instance.User.RefreshUserCloudStorageAsync();
                        }
                    });
                }
                else { IsClearing = false; }
            }
            catch (Exception ex) { Log.Error($"Error:{ex}"); IsClearing = false; }
        }

        public ICommand RefreshCommand { get => new RelayCommand(Refresh, () => CanRefreshData); }

        public void Refresh()
        {
            // Runs on a pool thread: shows the wait cursor, refreshes printers, then does a full
            // Reload under the reload lock. The refreshing flag and the arrow cursor are restored
            // in finally, even when a step fails.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    IsRefreshing = true;
                    MouseUtil.SetCursor(new Cursor(StandardCursorType.Wait));
                    AppViewModel.Instance.RefreshPrinters();
                    Reload();
                }
                catch (Exception ex) { Log.Error($"Error:{ex}"); }
                finally
                {
                    IsRefreshing = false;
                    MouseUtil.SetCursor(new Cursor(StandardCursorType.Arrow));
                }
            });
        }

        public ICommand UploadCommand { get => new AsyncRelayCommand(Upload, () => !IsUploading); }

        /// <summary>
        /// The IsUploading check prevents a second concurrent run, and finally clears the flag on
        /// every exit, including the early returns. When the user is not logged in, Login runs and
        /// the state is checked again. Cloud storage is refreshed before CanUploadTemplate is
        /// checked. The user picks one file matching the app's label extension, which is opened as
        /// a label view model and saved with the upload save type.
        /// </summary>
        public async Task Upload()
        {
            try
            {
                if (IsUploading)
                {
                    return;
                }
                IsUploading = true;

                if (!User.IsLogined)
                {
                    Navigates.Commands.Login();
                    if (!User.IsLogined)
                    {
                        return;
                    }
                }

                AppViewModel.Instance.User.RefreshUserCloudStorage();
                if (!AppViewModel.Instance.User.CanUploadTemplate)
                {
                    return;
                }

                var tipTitle = ResourceUtil.GetString("Home.Option.Toolbar.Upload.CloudFiles.MsgTip");
                var fileExt = $"*.{AppViewModel.Instance.LabelFileExtension}";

                var storage = await _dialogService.OpenFilesAsync(tipTitle, false,
                    new Avalonia.Platform.Storage.FilePickerFileType("文件")
                    {
                        Patterns = new[] { fileExt }
                    });

                var file = storage?.FirstOrDefault();
                if (file == null)
                {
                    return;
                }

                var filePath = file.Path.LocalPath;
                if (!System.IO.File.Exists(filePath))
                {
                    return;
                }

                var labelVm = AppViewModel.Instance.GetLabelViewModelForOpen(filePath, false);
                if (labelVm == null)
                {
                    return;
                }

                // The boolean result chooses the success or failure toast; a built-in text is used
                // when the resource string is empty.
                var ok = await labelVm.SaveAsync(LabelSaveType.AsUploadLabelFile);
                if (ok)
                {
                    var msg = ResourceUtil.GetString("Home.Option.Toolbar.Upload.CloudFiles.Success");
                    if (string.IsNullOrEmpty(msg)) { msg = "上传成功"; }
                    ToastService.SuccessAsync(msg);
                }
                else
                {
                    var msg = ResourceUtil.GetString("Home.Option.Toolbar.Upload.CloudFiles.Fail");
                    if (string.IsNullOrEmpty(msg)) { msg = "上传失败"; }
                    ToastService.ErrorAsync(msg);
                }
            }
            catch (Exception ex)
            {
                // An exception from any step, including the file dialog or the save, is logged and
                // shows the failure toast.
                Log.Error($"Error:{ex}");
                var msg = ResourceUtil.GetString("Home.Option.Toolbar.Upload.CloudFiles.Fail");
                if (string.IsNullOrEmpty(msg)) { msg = "上传失败"; }
                ToastService.ErrorAsync(msg);
            }
            finally { IsUploading = false; }
        }



        /// <summary>
        /// Null-free list of all templates. SyncTemplatesFromInfos replaces it and sorts it with
        /// TemplateCompare; AddItem, RemoveItem and ClearItems edit it, and adds from the infos
        /// handler sort it again.
        /// </summary>
        private List<SimpleTemplateInfo> _allInfos = new List<SimpleTemplateInfo>();
        /// <summary>
        /// Search-filtered subset of _allInfos that the paging code reads; TotalCount is its count.
        /// </summary>
        private List<SimpleTemplateInfo> _displaySource = new List<SimpleTemplateInfo>();
        /// <summary>
        /// 视图（Tab）当前是否已附加；未附加时只更新数据源，不构建当前页与预览。
        /// </summary>
        private volatile bool _isViewAttached;
    }
}
