/*
 * Backs a dialog that lists the user's private cloud templates and keeps three layers in step: a
 * cache of template view models keyed by GUID, the sorted and series-filtered Templates
 * collection, and DisplayTemplates, which the view binds and which search narrows. Reload rebuilds
 * all of them from the app-wide private template list under _reloadLock. Later changes to that
 * list's Infos are applied one by one through a chained task under the same lock. Every change to
 * Templates is replayed onto DisplayTemplates on the UI thread. Five busy flags gate the refresh
 * command, and login, logout, language and printer series changes each trigger a rebuild or fresh
 * bound text.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MsBox.Avalonia.Enums;
using Norlenex.Document.Views.ViewModels;
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels.Navigates;
using norlenex.Editor.ViewModels.Templates;
using norlenex.Editor.ViewModels.Users;
using norlenex.Print;
using norlenex.Print.Series;
using Norlenex.Templates;
using Norlenex.Templates.Cloud;
using Norlenex.Templates.Mobile;
using Norlenex.WebApi.Model;
using norlenex.Util;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Norlenex.Documents.ViewModels;


namespace norlenex.Editor.ViewModels {
    public class CloudFilesDialogViewModel : ObservableObject {
        /// <summary>
        /// Holds one view model per template GUID for the whole list, including those the series
        /// filter keeps out of Templates, so ReloadTemplates can re-filter without re-reading
        /// files. It is cleared in Reload and ClearItems and trimmed in RemoveItem.
        /// </summary>
        private Dictionary<string, TemplateViewModel> _templatesCache = new Dictionary<string, TemplateViewModel>();

        private readonly Services.IFileDialogService _dialogService;
        private bool _isSearching;
        private string? _name;
        private string? _tipText;
        private Geometry? _iconGeo;
        private bool _isSelected;
        private bool _isInitializing;
        private bool _isRefreshing;
        private bool _isClearing;
        private bool _isUploading;
        private bool _isTemplateLoading;

        private PrivateTemplateList? _privateTemplateList;
        /// <summary>
        /// Serializes Reload, the background ReloadTemplates started by the PrinterSeries setter,
        /// and each queued Infos change, so the cache and Templates are never rebuilt by two
        /// threads at once. Reload calls ReloadTemplates while already holding it, which C# locks
        /// allow on the same thread.
        /// </summary>
        private readonly object _reloadLock = new object();
        /// <summary>
        /// Tail of the chain of Infos changes. Each new change is appended with ContinueWith, so
        /// changes are applied in the order they were raised. It starts completed, so the first
        /// change runs at once.
        /// </summary>
        private Task _infosChanges = Task.CompletedTask;

        public CloudFilesDialogViewModel(Services.IFileDialogService dialogService) {
            // Removing each handler before adding it keeps this instance from being subscribed
            // twice to the same app-wide event.
            AppViewModel.Instance.LanguageChanged -= Instance_LanguageChanged;
            AppViewModel.Instance.LanguageChanged += Instance_LanguageChanged;

            AppViewModel.Instance.User.Logined -= User_Logined;
            AppViewModel.Instance.User.Logined += User_Logined;

            AppViewModel.Instance.User.LoginOuted -= User_LoginOuted;
            AppViewModel.Instance.User.LoginOuted += User_LoginOuted;

            // The first load runs on a worker task, so construction returns at once. Reload does
            // not use _dialogService, so assigning it afterwards does not race with the load.
            Task.Factory.StartNew(() => { Reload(); });
            _dialogService = dialogService;
        }

        ~CloudFilesDialogViewModel() {
            Dispose();
        }

        public UserViewModel User => AppViewModel.Instance.User;

        /// <summary>
        /// Read lazily from the resource table and cached. Instance_LanguageChanged nulls the
        /// cache, so the next read picks up the new language.
        /// </summary>
        public string Name {
            get {
                if (_name == null) {
                    _name = ResourceUtil.GetString("Home.Option.CloudFiles");
                }
                return _name;
            }
            set {
                if (_name == value) return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Uses the same resource key as Name, so both show the same text until a setter overrides
        /// one of them.
        /// </summary>
        public string TipText {
            get {
                if (_tipText == null) {
                    _tipText = ResourceUtil.GetString("Home.Option.CloudFiles");
                }
                return _tipText;
            }
            set {
                if (_tipText == value) return;
                _tipText = value;
                OnPropertyChanged(nameof(TipText));
            }
        }

        /// <summary>
        /// Loaded once from resources as a Geometry. If the resource is missing or of another type,
        /// the cast yields null and the lookup repeats on every get.
        /// </summary>
        public Geometry IconGeo {
            get {
                if (_iconGeo == null) {
                    _iconGeo = ResourceUtil.GetObject("Geometrys.Icons.Home.Options.CloudFiles") as Geometry;
                }
                return _iconGeo;
            }
            set {
                if (_iconGeo == value) return;
                _iconGeo = value;
                OnPropertyChanged(nameof(IconGeo));
            }
        }

        public bool IsSelected {
            get { return _isSelected; }
            set {
                if (_isSelected == value) return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public bool IsInitializing {
            get { return _isInitializing; }
            set {
                if (_isInitializing == value) return;
                _isInitializing = value;
                OnPropertyChanged(nameof(IsInitializing));
                OnPropertyChanged(nameof(CanRefreshData));
            }
        }

        /// <summary>
        /// Unlike IsInitializing, this setter raises change notifications even when the value is
        /// unchanged, and so do IsClearing and IsUploading.
        /// </summary>
        public bool IsRefreshing {
            get { return _isRefreshing; }
            set {
                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
                OnPropertyChanged(nameof(CanRefreshData));
            }
        }

        public bool IsClearing {
            get { return _isClearing; }
            set {
                _isClearing = value;
                OnPropertyChanged(nameof(IsClearing));
                OnPropertyChanged(nameof(CanRefreshData));
            }
        }

        public bool IsUploading {
            get { return _isUploading; }
            set {
                _isUploading = value;
                OnPropertyChanged(nameof(IsUploading));
                OnPropertyChanged(nameof(CanRefreshData));
            }
        }

        public bool IsTemplateLoading {
            get { return _isTemplateLoading; }
            set {
                if (_isTemplateLoading == value) return;
                _isTemplateLoading = value;
                OnPropertyChanged(nameof(IsTemplateLoading));
                OnPropertyChanged(nameof(CanRefreshData));
            }
        }

        /// <summary>
        /// Refresh is allowed only when no load, refresh, clear, template rebuild or upload is in
        /// progress. Each of the five flag setters raises a change for this property, so bound
        /// command states can re-evaluate.
        /// </summary>
        public bool CanRefreshData {
            get { return !IsInitializing && !IsRefreshing && !IsClearing && !IsTemplateLoading && !IsUploading; }
        }

        /// <summary>
        /// Set by Reload from AppViewModel.Instance. CacheAndGetTemplate, Reload and Clear
        /// dereference it with the null-forgiving operator, so Reload must have set it before those
        /// run.
        /// </summary>
        public PrivateTemplateList? PrivateTemplateList {
            get { return _privateTemplateList; }
            private set {
                _privateTemplateList = value;
                OnPropertyChanged(nameof(PrivateTemplateList));
            }
        }

        #region Search

        private string? _searchText;

        public string? SearchText {
            get {
                return _searchText;
            }
            set {
                if (_searchText != value) {
                    _searchText = value;
                    OnPropertyChanged(nameof(SearchText));
                }
            }
        }

        #endregion

        #region PrinterSeries

        private PrinterSeries? _printerSeries;

        /// <summary>
        /// On first read the series is resolved in this order: the series name stored in settings,
        /// then the series bound to the selected printer, then the first entry of
        /// PrinterSeriesList. For example, if settings are empty and the selected printer's series
        /// is named "X", "X" is looked up by name; if no entry has that name, the first entry wins.
        /// </summary>
        public PrinterSeries? PrinterSeries {
            get {
                if (_printerSeries == null) {

                    // 优先使用用户选择的系列
                    string? ps = AppViewModel.Instance.Settings.PrinterSeries;
                    if (string.IsNullOrWhiteSpace(ps)) {
                        // 优使用用户选择的打印机绑定的系列
                        IPrinter? printer = AppViewModel.Instance.SelectedPrinter;
                        if (printer != null && printer.SeriesType.HasValue) {
                            PrinterSeries? s = AppViewModel.Instance.PrinterManger.GetPrinterSeries(printer.SeriesType.Value, printer.Name);
                            if (s != null) {
                                ps = s.Name;
                            }
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(ps)) {
                        _printerSeries = AppViewModel.PrinterSeriesList.FirstOrDefault(p => p.Name == ps);
                    }
                    // 使用默认系列
                    if (_printerSeries == null) {
                        _printerSeries = AppViewModel.PrinterSeriesList.FirstOrDefault();
                    }
                    // The chosen series' ID is also pushed to
                    // AppViewModel.Instance.CurrentPrinterSeries, so merely reading this property
                    // changes app-wide state.
                    if (_printerSeries != null) {
                        AppViewModel.Instance.CurrentPrinterSeries = _printerSeries.ID;
                    }
                }
                return _printerSeries;
            }
            set {
                if (_printerSeries == value) return;
                _printerSeries = value;
                OnPropertyChanged(nameof(PrinterSeries));
                OnPropertyChanged(nameof(SeriesID));

                // Persists the choice both as the app's current ID and as the settings name, which
                // the getter checks first the next time a fresh view model resolves its series.
                if (PrinterSeries != null) {
                    AppViewModel.Instance.CurrentPrinterSeries = PrinterSeries.ID;
                    AppViewModel.Instance.Settings.PrinterSeries = PrinterSeries.Name;
                }

                // Templates are rebuilt on a worker under _reloadLock, so AddTemplateWithFilter
                // applies the new SeriesID. The lock keeps this rebuild from overlapping a Reload
                // or a queued Infos change.
                Task.Factory.StartNew(() => {
                    lock (_reloadLock) {
                        ReloadTemplates();
                    }
                });
            }
        }

        /// <summary>
        /// Returns null when no series resolves, and otherwise the series ID, except that "-1" is
        /// reported as "1". For example, ID "-1" gives "1" and ID "7" gives "7".
        /// </summary>
        public string? SeriesID {
            get {
                if (PrinterSeries == null) {
                    return null;
                }
                // 此属性的使用地方，云端走不通
                if (PrinterSeries.ID == (-1).ToString()) {
                    return "1";
                }
                return PrinterSeries.ID;
            }
        }
        #endregion

        #region Printer Series VM List
        /// <summary>
        /// Finds the wrapper whose Model equals the resolved PrinterSeries under ==. Setting this
        /// property routes through the PrinterSeries setter, which persists the series and reloads
        /// templates.
        /// </summary>
        public PrinterSeriesViewModel? PrinterSeriesVM {
            get {
                PrinterSeries? model = PrinterSeries;
                if (model != null) {
                    return AppViewModel.PrinterSeriesVMList.FirstOrDefault(p => p.Model == model);
                }
                return null;
            }
            set {
                if (PrinterSeriesVM != value) {
                    PrinterSeries = value.Model;
                    OnPropertyChanged(nameof(PrinterSeriesVM));
                }
            }
        }

        /// <summary>
        /// Shared app-wide list. Instance_LanguageChanged raises a change for it so that displayed
        /// series names are read again.
        /// </summary>
        public List<PrinterSeriesViewModel> PrinterSeriesVMList => AppViewModel.PrinterSeriesVMList;
        #endregion

        #region Items

        private ThreadSafeObservableCollection<TemplateViewModel>? _templates;

        /// <summary>
        /// Created on first access and holds the sorted, series-filtered templates. Reload attaches
        /// Templates_CollectionChanged, so every edit here is mirrored into DisplayTemplates.
        /// </summary>
        public ThreadSafeObservableCollection<TemplateViewModel> Templates {
            get {
                if (_templates == null) {
                    _templates = new ThreadSafeObservableCollection<TemplateViewModel>();
                }
                return _templates;
            }
            private set {
                if (_templates == value) return;
                _templates = value;
                OnPropertyChanged(nameof(Templates));
            }
        }

        private ThreadSafeObservableCollection<TemplateViewModel>? _displayTemplates;

        /// <summary>
        /// What the view shows. It is a copy of Templates maintained on the UI thread and narrowed
        /// by Search. Any clear of Templates resets it, because the Reset is mirrored.
        /// </summary>
        public ThreadSafeObservableCollection<TemplateViewModel> DisplayTemplates {
            get {
                if (_displayTemplates == null) {
                    _displayTemplates = new ThreadSafeObservableCollection<TemplateViewModel>();
                }
                return _displayTemplates;
            }
            private set {
                if (_displayTemplates == value) return;
                _displayTemplates = value;
                OnPropertyChanged(nameof(DisplayTemplates));
                OnPropertyChanged(nameof(IsEmptyDisplayResult));
            }
        }

        private ThreadSafeObservableCollection<FolderModel>? _displayFiles;

        public ThreadSafeObservableCollection<FolderModel> DisplayFiles {
            get {
                if(_displayFiles == null) {
                    _displayFiles = new ThreadSafeObservableCollection<FolderModel>();                    
                }
                return _displayFiles;
            }
            private set {
                if(_displayFiles== value) return;
                _displayFiles = value;
                OnPropertyChanged(nameof(_displayFiles));
            }
        }

        /// <summary>
        /// 显示查询结果为空
        /// </summary>
        public bool IsEmptyFilesDisplayResult {
            // Computed from DisplayFiles on every read.
            get { return DisplayFiles.Count == 0; }
        }

        /// <summary>
        /// 显示查询结果为空
        /// </summary>
        public bool IsEmptyDisplayResult {
            // Stays false while IsRefreshing is set, so an empty list during a refresh is not
            // reported as an empty result. DisplayTemplates_CollectionChanged re-raises it on
            // every change.
            get { return !IsRefreshing && DisplayTemplates.Count == 0; }
        }


        #endregion

        #region  Event

        /// <summary>
        /// Clearing the cached strings makes the Name and TipText getters reload them from
        /// resources when these notifications cause a read. Exceptions are logged rather than
        /// rethrown, because this runs inside an app-wide event.
        /// </summary>
        private void Instance_LanguageChanged(object? sender, EventArgs e) {
            try {
                _name = null;
                OnPropertyChanged(nameof(Name));
                _tipText = null;
                OnPropertyChanged(nameof(TipText));                
                OnPropertyChanged(nameof(PrinterSeriesVMList));
            }
            catch (Exception ex) {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// Reloads on a worker after a one-second pause, so the login handler returns at once. The
        /// try only covers starting the task; Reload logs its own errors.
        /// </summary>
        private void User_Logined() {
            try {
                Task.Factory.StartNew(() => {
                    Thread.Sleep(1000);
                    Reload();
                });
            }
            catch (Exception ex) {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// Does the same delayed background reload as on login, so the list reflects the logged-out
        /// state.
        /// </summary>
        private void User_LoginOuted() {
            try {
                Task.Factory.StartNew(() => {
                    Thread.Sleep(1000);
                    Reload();
                });
            }
            catch (Exception ex) {
                Log.Error($"Error:{ex}");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Rebuilds the cache, Templates and the folder list from scratch. IsInitializing is set
        /// and cleared inside the lock, so another thread waits on the lock instead of returning.
        /// The early return fires only for a nested call made on the thread that is already
        /// reloading.
        /// </summary>
        private void Reload() {
            lock (_reloadLock) {
                try {
                    if (IsInitializing) return;
                    IsInitializing = true;

                    PrivateTemplateList = AppViewModel.Instance.PrivateTemplateList;

                    _templatesCache.Clear();

                    // Removing before adding means repeated reloads leave exactly one subscription
                    // on each collection.
                    Templates.CollectionChanged -= Templates_CollectionChanged;
                    Templates.CollectionChanged += Templates_CollectionChanged;                    

                    DisplayTemplates.CollectionChanged -= DisplayTemplates_CollectionChanged;
                    DisplayTemplates.CollectionChanged += DisplayTemplates_CollectionChanged;                    

                    // Clearing Templates raises a Reset, which Templates_CollectionChanged turns
                    // into a clear of DisplayTemplates.
                    Templates.Clear();

                    // The Infos handler is detached while the list is refreshed, which happens
                    // only when the user is logged in. Whatever Refresh changes in Infos is
                    // therefore not applied item by item; the loop below rebuilds the cache from
                    // the final contents instead. Reattaching before the loop keeps later changes
                    // flowing.
                    PrivateTemplateList!.Infos.CollectionChanged -= Infos_CollectionChanged;
                    if (AppViewModel.Instance.User.IsLogined) {
                        PrivateTemplateList.Refresh();  // 刷新本地模板信息信息
                    }
                    PrivateTemplateList.Infos.CollectionChanged += Infos_CollectionChanged;

                    // Iterates a snapshot so that Infos may change meanwhile. The returned view
                    // model is not needed here, and entries that yield null are simply left out of
                    // the cache.
                    foreach (SimpleTemplateInfo info in PrivateTemplateList!.Infos.ToList()) {
                        TemplateViewModel? pTVM = CacheAndGetTemplate(info);
                    }
                    ReloadTemplates();
                    InitFolderList();
                }
                catch (Exception e) {
                    Log.Error($"Error:{e}");
                }
                finally {
                    // Cleared in finally, so a failed load does not leave CanRefreshData false.
                    IsInitializing = false;
                }
            }
        }

        /// <summary>
        /// Replaces the folder collection with two fixed entries. Each entry is previewed with the
        /// file icon loaded from the application's embedded assets through an avares URI.
        /// </summary>
        public void InitFolderList() {
            _displayFiles = new ThreadSafeObservableCollection<FolderModel>();
            _displayFiles.Add(new FolderModel() {
                Name = "test1",
                FilePath = "ddd",
                IsNewFile = true,
                PreviewImage = new Avalonia.Media.Imaging.Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri("avares://norlenex.Editor/Themes/Images/Icons/File.png")))
            });
             _displayFiles.Add(new FolderModel() {
                 Name = "test2",
                 FilePath = "ddd",
                 IsNewFile = true,
                 PreviewImage = new Avalonia.Media.Imaging.Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri("avares://norlenex.Editor/Themes/Images/Icons/File.png")))
             });
        }

        /// <summary>
        /// Returns the cached view model for the info's Guid, or builds and caches a new one. When
        /// the info lacks a printer series or client type, both are read from the template JSON at
        /// the local data path and written back into the info itself. Any exception, including a
        /// null Guid rejected by the dictionary, is logged and yields null, so callers must skip
        /// null.
        /// </summary>
        private TemplateViewModel? CacheAndGetTemplate(SimpleTemplateInfo dataInfo) {
            try {
                if (_templatesCache.ContainsKey(dataInfo.Guid!)) {
                    return _templatesCache[dataInfo.Guid!];
                }
                else {
                    string filePath = PrivateTemplateList!.GetLocalDataFilePath(dataInfo);
                    if (string.IsNullOrEmpty(dataInfo.PrinterSeries) || dataInfo.ClientType == null) {
                        Norlenex.Templates.Mobile.Template? template = JsonUtil.Read<Norlenex.Templates.Mobile.Template>(filePath);
                        if (template != null) {
                            dataInfo.PrinterSeries = template.series;
                            dataInfo.ClientType = (ClientType)template.tClientType;
                        }
                    }
                    // Size, GUID and file path are copied from the info. The client type is set
                    // only when it is known; otherwise the view model keeps its default.
                    TemplateViewModel pTVM = new TemplateViewModel(PrivateTemplateList!.Owner!, dataInfo, filePath) { PrinterSeries = dataInfo.PrinterSeries };
                    pTVM.Width = dataInfo.Width;
                    pTVM.Height = dataInfo.Height;
                    pTVM.LocalGuid = dataInfo.Guid;
                    pTVM.FilePath = dataInfo.FilePath;
                    if (dataInfo.ClientType != null) {
                        pTVM.ClientType = dataInfo.ClientType.Value;
                    }
                    _templatesCache[dataInfo.Guid!] = pTVM;
                    return pTVM;
                }
            }
            catch (Exception e) {
                Log.Error($"Error:{e}");
                return null;
            }
        }

        /// <summary>
        /// Rebuilds Templates from the whole cache. It clears Templates, sorts a copy of the cached
        /// view models with TemplateViewModelCompare, passes each through AddTemplateWithFilter,
        /// then starts image loading. A failure on one template is logged and the rest are still
        /// added. IsTemplateLoading disables refresh meanwhile and is reset in finally.
        /// </summary>
        public void ReloadTemplates() {
            try {
                IsTemplateLoading = true;
                // 先清空
                Templates.Clear();

                List<TemplateViewModel> ts = new List<TemplateViewModel>();
                foreach (TemplateViewModel pTVM in _templatesCache.Values.ToList()) {
                    ts.Add(pTVM);
                }
                ts.Sort(new TemplateViewModelCompare());

                // 再添加
                foreach (TemplateViewModel task in ts) {
                    try {                        
                        AddTemplateWithFilter(task);
                    }
                    catch (Exception e) {
                        Log.Error($"Error:{e}");
                    }
                }

                StartGetItemsImage();
            }
            catch (Exception e) {
                Log.Error($"Error:{e}");
            }
            finally {
                IsTemplateLoading = false;
            }
        }

        /// <summary>
        /// Loads images for a snapshot of Templates one after another on the thread pool. A failure
        /// on one template is logged and the loop moves on; the caller does not wait for it.
        /// </summary>
        private void StartGetItemsImage() {
            Task.Run(async () => {
                List< TemplateViewModel> tesks = Templates.ToList();
                foreach (TemplateViewModel task in tesks) {
                    try {
                        await task.CacheImage().ConfigureAwait(false);
                    }
                    catch (Exception e) {
                        Log.Error($"Error:{e}");
                    }
                }
            });
        }

        /// <summary>
        /// Appends the template to Templates, or inserts it at insertIdx, unless the series filter
        /// rejects it. Filtering is enabled only when SeriesID parses as an integer: "3" gives
        /// series type 3, while null or "abc" disables it. A template is rejected only when
        /// filtering is enabled, tTemplateType is nonzero, and its series types are known and
        /// exclude the current one.
        /// </summary>
        private void AddTemplateWithFilter(TemplateViewModel template, bool isInsert = false, int insertIdx = 0) {

            string? seriesID = this.SeriesID;

            // 此功能只限于打印机系列过滤
            int seriesVal;
            int? tSeriesType = null;
            if (int.TryParse(seriesID, out seriesVal)) {
                tSeriesType = seriesVal;
            }
            bool isEnableFilter = (!string.IsNullOrWhiteSpace(seriesID) && tSeriesType.HasValue);

            // 批注不算
            int tTemplateType = 0;
            // 不兼容
            List<int>? seriesVals = template.GetSeriesTypes();
            if (isEnableFilter && tTemplateType != 0 && seriesVals != null && !seriesVals.Contains(tSeriesType!.Value)) {
                return;
            }

            // 添加
            if (isInsert) {
                Templates.Insert(insertIdx, template);
            }
            else {
                Templates.Add(template);
            }
        }

        /// <summary>
        /// Caches the info and adds its view model to Templates; an info that yields null is
        /// dropped. With sort, the position comes from sorting a copy of Templates plus the new
        /// item. For example, with four templates where the new one sorts third, insertIdx is 2.
        /// Its image is then loaded in the background without waiting.
        /// </summary>
        private void AddItem(SimpleTemplateInfo dataInfo, bool sort = false) {
            try {
                TemplateViewModel? pTVM = CacheAndGetTemplate(dataInfo);
                if (pTVM == null) {
                    return;
                }

                if (sort) {
                    List<TemplateViewModel> ts = Templates.ToList();
                    ts.Add(pTVM);
                    ts.Sort(new TemplateViewModelCompare());

                    int insertIdx = ts.IndexOf(pTVM);
                    AddTemplateWithFilter(pTVM, true, insertIdx);
                }
                else {
                     AddTemplateWithFilter(pTVM);
                    
                }

                Task.Run(async () => {
                    await pTVM.CacheImage().ConfigureAwait(false);
                });
            }
            catch (Exception e) {
                Log.Error($"Error:{e}");
            }
        }

        /// <summary>
        /// Drops the info's view model from both the cache and Templates; unknown GUIDs are
        /// ignored. The removal reaches DisplayTemplates through Templates_CollectionChanged.
        /// </summary>
        private void RemoveItem(SimpleTemplateInfo objectInfo) {
            try {
                if (_templatesCache.ContainsKey(objectInfo.Guid!)) {
                    TemplateViewModel pTVM = _templatesCache[objectInfo.Guid!];
                    _templatesCache.Remove(objectInfo.Guid!);
                    Templates.Remove(pTVM);
                }
            }
            catch (Exception e) {
                Log.Error($"Error:{e}");
            }
        }

        /// <summary>
        /// Empties both the cache and Templates. It is used when Infos signals a Reset.
        /// </summary>
        private void ClearItems() {
            try {
                _templatesCache.Clear();
                Templates.Clear();
            }
            catch (Exception e) {
                Log.Error($"Error:{e}");
            }
        }

        #endregion

        #region Events

        private void Infos_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) {
            // The changes are applied in order on a worker thread under the reload lock. Most are
            // raised on the UI thread, which must not wait for the lock while its holder waits for
            // the UI thread to change Templates.
            _infosChanges = _infosChanges.ContinueWith(_ => {
                lock (_reloadLock) {
                    try {
                        // Within one change, removals run before additions, and a Reset clears
                        // everything afterwards. A Replace therefore becomes a removal followed by
                        // a sorted insert.
                        if (e.OldItems != null) {
                            foreach (SimpleTemplateInfo objectInfo in e.OldItems) {
                                RemoveItem(objectInfo);
                            }
                        }
                        if (e.NewItems != null) {
                            foreach (SimpleTemplateInfo dataInfo in e.NewItems) {
                                AddItem(dataInfo, true);
                            }
                        }

                        if (e.Action == NotifyCollectionChangedAction.Reset) {
                            ClearItems();
                        }
                    }
                    catch (Exception ex) {
                        Log.Error($"Error:{ex}");
                    }
                }
            }, TaskScheduler.Default);
        }

        /// <summary>
        /// Replays each Templates change onto DisplayTemplates on the UI thread. A new item goes to
        /// its index in Templates as it stands when this runs, clamped: index 5 with three
        /// displayed items appends, index 2 inserts at 2, and an item no longer in Templates (index
        /// -1) goes to the front. Removed items are removed by reference, and a Reset clears the
        /// display.
        /// </summary>
        private void Templates_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) {
            UIAction.RunAsync(delegate () {
                try {
                    if (e.NewItems != null) {
                        foreach (TemplateViewModel objectInfo in e.NewItems) {
                            int idx = Templates.IndexOf(objectInfo);
                            if (idx >= 0 && idx <= DisplayTemplates.Count) {
                                DisplayTemplates.Insert(idx, objectInfo);
                            } else if (idx < 0) {
                                DisplayTemplates.Insert(0, objectInfo);
                            } else if(idx>DisplayTemplates.Count) {
                                DisplayTemplates.Add(objectInfo);
                            }
                        }
                    }
                    if (e.OldItems != null) {
                        foreach (TemplateViewModel pTVM in e.OldItems) {
                            DisplayTemplates.Remove(pTVM);
                        }
                    }

                    if (e.Action == NotifyCollectionChangedAction.Reset) {
                        DisplayTemplates.Clear();
                    }
                }
                catch (Exception ex) {
                    Log.Error($"Error:{ex}");
                }
            });
        }

        /// <summary>
        /// Keeps the empty-result indicator in step with every display change, including those made
        /// by Search.
        /// </summary>
        private void DisplayTemplates_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) {
            try {
                OnPropertyChanged(nameof(IsEmptyDisplayResult));
            }
            catch (Exception ex) {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// Disposes each view model currently in Templates, working from a snapshot. Cached view
        /// models that the filter kept out of Templates are not disposed here. This method is also
        /// called from the finalizer.
        /// </summary>
        public virtual void Dispose() {
            if (Templates != null) {
                foreach (TemplateViewModel templateViewModel in Templates.ToList()) {
                    templateViewModel.Dispose();
                }
            }
        }
        #endregion

        #region Command

        /// <summary>
        /// A new command object is built on every read. It can execute only while no search is
        /// running.
        /// </summary>
        public ICommand SearchCommand => new RelayCommand(Search, () => {
            return !_isSearching;
        });

        /// <summary>
        /// Rebuilds DisplayTemplates from a snapshot of Templates. An empty search keeps
        /// everything, and templates without a name are always kept. Otherwise the name must
        /// contain SearchText by ordinal, case-sensitive comparison: "Lab" matches "Label 1" but
        /// "lab" does not.
        /// </summary>
        public void Search() {
            try {
                _isSearching = true;

                // 查询结果
                List<TemplateViewModel> ts = Templates.ToList();
                DisplayTemplates.Clear();
                foreach (TemplateViewModel pTVM in ts) {
                    if (string.IsNullOrEmpty(SearchText)) {
                        DisplayTemplates.Add(pTVM);
                        continue;
                    }
                    if (string.IsNullOrEmpty(pTVM.Name)) {
                        DisplayTemplates.Add(pTVM);
                        continue;
                    }
                    if (pTVM.Name.Contains(SearchText)) {
                        DisplayTemplates.Add(pTVM);
                        continue;
                    }
                }
            }
            catch (Exception e) {
                Log.Error($"Error:{e}");
            }
            finally {
                _isSearching = false;
            }
        }

        /// <summary>
        /// Enabled only while no clear is running.
        /// </summary>
        public ICommand ClearCommand => new RelayCommand(Clear, () => {
            return !IsClearing;
        });

        /// <summary>
        /// Asks for confirmation with a dialog whose checkbox decides whether local files are
        /// deleted too; unchecked or null means no. On OK, deletion runs on a worker over a
        /// snapshot of Templates with a wait cursor. IsClearing stays set until that worker
        /// finishes, pauses one second and refreshes the user's cloud storage figures. Cancelling
        /// or an error clears the flag at once.
        /// </summary>
        public async void Clear() {
            try {
                IsClearing = true;
                DeleteLocalFileDialogView view = new DeleteLocalFileDialogView(ResourceUtil.GetString("Home.Option.Toolbar.Clear.CloudFiles.MsgTip"), null, true);
                ButtonResult result = await view.ShowDialog(null);
                if (result == ButtonResult.Ok) {
                    bool isDeleteFile = view.IsCheckedOption ?? false;
                    Task.Factory.StartNew(() => {
                        try {
                            MouseUtil.SetCursor(new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Wait));
                            List<TemplateViewModel> ts = Templates.ToList();
                            PrivateTemplateList privateTemplateList = PrivateTemplateList!;
                            foreach (TemplateViewModel pTVM in ts) {
                                pTVM.Delete(isDeleteFile, privateTemplateList);
                            }
                        }
                        catch (Exception e) {
                            Log.Error($"Error:{e}");
                        }
                        finally {
                            Thread.Sleep(1000);
                            IsClearing = false;
                            MouseUtil.SetCursor(new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Arrow));
                            AppViewModel.Instance.User.RefreshUserCloudStorageAsync();
                        }
                    });
                }
                else {
                    IsClearing = false;
                }
            }
            catch (Exception e) {
                Log.Error($"Error:{e}");
                IsClearing = false;
            }
        }

        /// <summary>
        /// Enabled only when CanRefreshData is true.
        /// </summary>
        public ICommand RefreshCommand => new RelayCommand(Refresh, () => {
            return CanRefreshData;
        });

        /// <summary>
        /// Runs on a worker: it sets the refreshing flag, shows a wait cursor, refreshes the app's
        /// printers and then does a full Reload. The flag and cursor are restored in finally even
        /// if either step throws.
        /// </summary>
        public void Refresh() {
            Task.Factory.StartNew(() => {
                try {
                    IsRefreshing = true;
                    MouseUtil.SetCursor(new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Wait));
                    AppViewModel.Instance.RefreshPrinters();
                    Reload();
                }
                catch (Exception e) {
                    Log.Error($"Error:{e}");
                }
                finally {
                    IsRefreshing = false;
                    MouseUtil.SetCursor(new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Arrow));
                }
            });
        }

        public ICommand UploadCommand => new RelayCommand(Upload, () => {
            return !IsUploading;
        });

        /// <summary>
        /// Refuses a second upload while one is flagged, and asks for login first; if the user is
        /// still not logged in, the flag is cleared and nothing happens. Otherwise the storage
        /// figures are refreshed through UIAction, upload permission is checked, and a file picker
        /// limited to the app's label extension is shown. The chosen file is opened as a label and
        /// saved with LabelSaveType.Upload. The inner finally clears IsUploading on every path past
        /// the login check.
        /// </summary>
        public void Upload() {
            try {
                if (IsUploading) return;
                IsUploading = true;

                if (!User.IsLogined) {
                    Navigates.Commands.Login();
                    if (!User.IsLogined) {
                        IsUploading = false;
                        return;
                    }
                }

                try {
                    // 选择文件时，需使用UIAction
                    UIAction.STAAsync(() => {
                        // 先刷新,再检测是否可以上传
                        AppViewModel.Instance.User.RefreshUserCloudStorage();
                    });
                    if (!AppViewModel.Instance.User.CanUploadTemplate) {
                        return;
                    }

                    UIAction.STAAsync(async () => {
                        try {
                            // For example, with a label extension of "lbl", both the pattern and
                            // the MIME entry are "*.lbl". Only the first selected file is used.
                            string filterStr = $"*.{AppViewModel.Instance.LabelFileExtension}";
                            string title = ResourceUtil.GetString("Home.Option.Toolbar.Upload.CloudFiles.MsgTip")!;
                            var tplFile = (await _dialogService.OpenFilesAsync(title, false, new Avalonia.Platform.Storage.FilePickerFileType[]
                            {
                                new Avalonia.Platform.Storage.FilePickerFileType("文件")
                                {
                                    Patterns = new[] { filterStr },
                                    MimeTypes = new[] { filterStr },
                                }
                            })).FirstOrDefault();
                            if (tplFile != null) {
                                string filePath = tplFile.Path.LocalPath;
                                if (File.Exists(filePath)) {
                                    // A file that cannot be opened as a label yields null and is
                                    // skipped without a message.
                                    LabelViewModel? tVM = AppViewModel.Instance.GetLabelViewModelForOpen(filePath, false, false);
                                    if (tVM == null) {
                                        return;
                                    }
                                    tVM.Save(LabelSaveType.Upload);
                                }
                            }
                        }
                        catch (Exception e) {
                            Log.Error($"Error:{e}");
                        }
                    });
                }
                catch (Exception e) {
                    Log.Error($"Error:{e}");
                }
                finally {
                    IsUploading = false;
                }
            }
            catch (Exception e) {
                Log.Error($"Error:{e}");
                IsUploading = false;
            }
        }
        #endregion

    }
}
