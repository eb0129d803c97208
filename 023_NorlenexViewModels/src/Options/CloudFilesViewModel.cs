/*
 * Backs the cloud-files option tab as a lazily created singleton that turns the entries of the
 * app's PrivateTemplateList into TemplateViewModel objects. Reload runs under a lock. It refreshes
 * that list when a user is logged in, builds one cached view model per Guid, and then
 * ReloadTemplates rebuilds the sorted Templates collection from that cache. Every change to
 * Templates is mirrored by index into DisplayTemplates, which the UI shows; Search rebuilds
 * DisplayTemplates as a filtered copy. Later changes to the list's Infos are applied one at a time
 * through AddItem and RemoveItem. Five busy flags combine into CanRefreshData, which gates the
 * Refresh command while loading, clearing or uploading runs on background tasks.
 */
using Microsoft.Win32;
using Print;
using Print.Series;
using Norlenex.Cloud;
using Norlenex.Documents.ViewModels;
using Norlenex.Languages;
using Norlenex.Models;
using Norlenex.Templates;
using Norlenex.ViewModels.Templates;
using Norlenex.ViewModels.Users;
using Norlenex.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Utils;
using Utils.MVVM;
using WPF.Views;
using WPF.Windows;

namespace Norlenex.ViewModels.Options
{
    /// <summary>
    /// 云端文件选项卡视图模型
    /// </summary>
    public class CloudFilesViewModel : ObservableObject, IOptionViewModel, IDisposable
    {

        #region ---变量定义---
        /// <summary>
        /// 正在搜索
        /// </summary>
        private bool _isSearching = false;

        /// <summary>
        /// Built by the static constructor; the first read of Instance creates the object, which
        /// subscribes to app events and starts a background Reload.
        /// </summary>
        private static readonly Lazy<CloudFilesViewModel> _lazyInstance;

        /// <summary>
        /// 新模板视图模型本地模板缓存，解决重复打开已选中的模板时，加载数据才能显示，体验很差，所以缓存本地模板数据
        /// </summary>
        private Dictionary<string, TemplateViewModel> _templatesCache = new Dictionary<string, TemplateViewModel>();

        /// <summary>
        /// 名称
        /// </summary>
        private string _name;

        /// <summary>
        /// 提示文本
        /// </summary>
        private string _tipText;

        /// <summary>
        /// 图标
        /// </summary>
        private Geometry _iconGeo;

        /// <summary>
        /// 是否被选中
        /// </summary>
        private bool _isSelected;

        /// <summary>
        /// 正在初始化
        /// </summary>
        private bool _isInitializing = false;

        /// <summary>
        /// 刷新锁对象
        /// </summary>
        private readonly object _reloadLock = new object();

        /// <summary>
        /// 正在刷新
        /// </summary>
        private bool _isRefreshing = false;

        /// <summary>
        /// 正在清空所有模板
        /// </summary>
        private bool _isClearing = false;

        /// <summary>
        /// 正在加载模板数据
        /// </summary>
        private bool _isTemplateLoading = false;

        /// <summary>
        /// Reassigned from AppViewModel.Instance.PrivateTemplateList on every Reload; its Infos
        /// collection is the source that fills _templatesCache.
        /// </summary>
        private PrivateTemplateList _privateTemplateList;

        /// <summary>
        /// 要查找的模板名
        /// </summary>
        private string _searchText;

        /// <summary>
        /// Stays null until the PrinterSeries getter first resolves a series from settings, the
        /// selected printer or the first known series.
        /// </summary>
        private PrinterSeries _printerSeries;

        /// <summary>
        /// Sorted list rebuilt from _templatesCache; each add, remove or reset is mirrored into
        /// _displayTemplates by Templates_CollectionChanged.
        /// </summary>
        private ThreadSafeObservableCollection<TemplateViewModel> _templates;

        /// <summary>
        /// The collection the UI shows. It follows Templates by index, but Search clears and
        /// refills it with a filtered subset.
        /// </summary>
        private ThreadSafeObservableCollection<TemplateViewModel> _displayTemplates;

        /// <summary>
        /// Filled by InitFolderList at the end of each Reload.
        /// </summary>
        private ThreadSafeObservableCollection<FolderModel> _displayFiles;


        /// <summary>
        /// 是否正在刷新
        /// </summary>
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                // Setting the current value again is a no-op, so the dependent notifications below
                // only fire on a real change.
                if (_isRefreshing == value)
                {
                    return;
                }

                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
                OnPropertyChanged(() => IsRefreshing);

                //设置了正在刷新属性, 刷新数据按钮有相关的绑定, 由于正在刷新中, 必须要禁用刷新数据按钮
                OnPropertyChanged("CanRefreshData");
                OnPropertyChanged(() => CanRefreshData);
                // IsEmptyDisplayResult reads IsRefreshing, so it has to be re-announced here or
                // the empty hint would keep its old value.
                OnPropertyChanged("IsEmptyDisplayResult");
                // RefreshCommand hands out a new RelayCommand on every read; announcing it makes
                // bindings fetch one whose CanExecute sees the new CanRefreshData.
                OnPropertyChanged("RefreshCommand");
            }
        }

        /// <summary>
        /// 是否正在清空所有模板
        /// </summary>
        public bool IsClearing
        {
            get { return _isClearing; }
            set
            {
                if (_isClearing == value)
                {
                    return;
                }

                _isClearing = value;
                OnPropertyChanged("IsClearing");
                OnPropertyChanged(() => IsClearing);

                //设置了正在刷新属性, 刷新数据按钮有相关的绑定, 由于正在刷新中, 必须要禁用刷新数据按钮
                OnPropertyChanged("CanRefreshData");
                OnPropertyChanged(() => CanRefreshData);
                // Makes bindings fetch a fresh ClearCommand whose CanExecute reads the new
                // IsClearing value.
                OnPropertyChanged("ClearCommand");
                OnPropertyChanged("RefreshCommand");
            }
        }

        /// <summary>
        /// 是否正在上传模板
        /// </summary>
        public bool IsUploading
        {
            // Backed by _isUploading, which is declared next to the clear command.
            get { return _isUploading; }
            set
            {
                if (_isUploading == value)
                {
                    return;
                }

                _isUploading = value;
                OnPropertyChanged("IsUploading");
                OnPropertyChanged(() => IsUploading);

                //设置了正在上传属性, 刷新数据按钮有相关的绑定, 由于正在刷新中, 必须要禁用刷新数据按钮
                OnPropertyChanged("CanRefreshData");
                OnPropertyChanged(() => CanRefreshData);
                // Bindings re-read UploadCommand so its CanExecute sees the new flag.
                OnPropertyChanged("UploadCommand");
                OnPropertyChanged("RefreshCommand");
            }
        }

        /// <summary>
        /// 正在初始化
        /// </summary>
        public bool IsInitializing
        {
            get { return _isInitializing; }
            set
            {
                if (_isInitializing == value)
                {
                    return;
                }

                _isInitializing = value;
                OnPropertyChanged("IsInitializing");
                OnPropertyChanged(() => IsInitializing);

                //设置了正在初始化属性, 刷新数据按钮有相关的绑定, 由于正在初始化中, 必须要禁用刷新数据按钮
                OnPropertyChanged("CanRefreshData");
                OnPropertyChanged(() => CanRefreshData);
                OnPropertyChanged("RefreshCommand");
            }
        }

        /// <summary>
        /// 是否正在加载模板
        /// </summary>
        public bool IsTemplateLoading
        {
            get { return _isTemplateLoading; }
            set
            {
                if (_isTemplateLoading == value)
                {
                    return;
                }

                _isTemplateLoading = value;
                OnPropertyChanged("IsTemplateLoading");
                OnPropertyChanged(() => IsTemplateLoading);

                //设置了正在加载模板列表了, 刷新数据按钮有相关的绑定, 由于正在加载, 必须要禁用刷新数据按钮
                OnPropertyChanged("CanRefreshData");
                OnPropertyChanged(() => CanRefreshData);
                OnPropertyChanged("RefreshCommand");
            }
        }

        #endregion

        #region ---字段定义---

        /// <summary>
        /// 可以刷新数据吗
        /// </summary>
        public bool CanRefreshData
        {
            get
            {
                // True only when all five busy flags are false. Reload sets IsInitializing and
                // then, inside it, ReloadTemplates sets IsTemplateLoading, so two flags can be
                // true at once; the button re-enables only after both are cleared.
                return !IsInitializing
                    && !IsRefreshing
                    && !IsClearing
                    && !IsTemplateLoading // 防止刷新模板和展示模板出错
                    && !IsUploading
                    ;
            }
        }

        /// <summary>
        /// 本地模板列表
        /// </summary>
        public PrivateTemplateList PrivateTemplateList
        {
            get { return _privateTemplateList; }
            private set
            {
                // Reload assigns the same app-wide list each time, so in the usual case nothing is
                // raised here after the first load.
                if (Object.Equals(_privateTemplateList, value))
                {
                    return;
                }
                _privateTemplateList = value;
                OnPropertyChanged("RefreshCommand");
                OnPropertyChanged("PrivateTemplateList");
                OnPropertyChanged(() => PrivateTemplateList);
            }
        }

        /// <summary>
        /// 搜索文本
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                // Typing only stores the text and re-announces SearchCommand; filtering happens
                // when Search runs.
                if (_searchText != value)
                {
                    _searchText = value;
                    OnPropertyChanged("SearchText");
                    OnPropertyChanged(() => SearchText);
                    OnPropertyChanged("SearchCommand");
                }
            }
        }

        /// <summary>
        /// 打印机系列
        /// </summary>
        public PrinterSeries PrinterSeries
        {
            get
            {
                // Resolution order: series name saved in settings, then the series of the selected
                // printer, then the first entry of PrinterSeriesList.
                if (_printerSeries == null)
                {
                    //先取应用程序使用过的系列, 再取当前选中的, 最后取第一个
                    string seriesName = AppViewModel.Instance.Settings.PrinterSeries;
                    if (string.IsNullOrWhiteSpace(seriesName))
                    {
                        IPrinter curPrinter = AppViewModel.Instance.SelectedPrinter;
                        if (curPrinter != null && curPrinter.SeriesType != null)
                        {
                            // Looks the series up from the printer's series type and name; a
                            // printer without a SeriesType skips this step.
                            PrinterSeries printerSeries = AppViewModel.Instance.PrinterManger.GetPrinterSeries(curPrinter.SeriesType.Value, curPrinter.Name);
                            if (printerSeries != null)
                            {
                                seriesName = printerSeries.Name;
                            }
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(seriesName))
                    {
                        // Matched by Name against the static list. If the saved name matches no
                        // entry, the check below falls back to the first entry.
                        _printerSeries = AppViewModel.PrinterSeriesList.FirstOrDefault(p => p.Name == seriesName);
                    }

                    if (_printerSeries == null)
                    {
                        _printerSeries = AppViewModel.PrinterSeriesList.FirstOrDefault();
                    }

                    if (_printerSeries != null)
                    {
                        // Publishes the resolved ID to the app. Unlike the setter, the getter does
                        // not write the name back to Settings.
                        AppViewModel.Instance.CurrentPrinterSeries = _printerSeries.ID;
                    }
                }
                return _printerSeries;
            }
            set
            {
                // Reference comparison, so an equal but different PrinterSeries instance counts as
                // a change.
                if (_printerSeries == value)
                {
                    return;
                }

                _printerSeries = value;
                OnPropertyChanged("PrinterSeries");
                OnPropertyChanged(() => PrinterSeries);
                OnPropertyChanged("SeriesID");
                OnPropertyChanged(() => SeriesID);
                OnPropertyChanged("PrinterSeriesVM");
                OnPropertyChanged("RefreshCommand");
                // Reads the getter, not the field. After a null assignment the getter resolves a
                // default series again, so that default's ID and name are the ones stored here.
                if (PrinterSeries != null)
                {
                    AppViewModel.Instance.CurrentPrinterSeries = PrinterSeries.ID;
                    AppViewModel.Instance.Settings.PrinterSeries = PrinterSeries.Name;
                }

                //重新过滤数据
                Task.Factory.StartNew(() =>
                {
                    // Rebuilds Templates from the already cached view models, not from disk, on a
                    // pool thread so the setter returns at once.
                    ReloadTemplates();
                });

            }
        }

        /// <summary>
        /// 当前展示的模板系列ID
        /// 搜索条件，如果为空则显示所有数据
        /// </summary>
        public string SeriesID
        {
            get
            {
                if (PrinterSeries == null)
                {
                    return null;
                }
                else
                {
                    // A series whose ID is "-1" is reported as "1"; every other ID is returned
                    // unchanged, and no series gives null.
                    if (PrinterSeries.ID == (-1).ToString())
                    {
                        return (1).ToString();
                    }
                    else
                    {
                        return PrinterSeries.ID;
                    }
                }
            }
        }

        /// <summary>
        /// 选中的系列
        /// </summary>
        public PrinterSeriesViewModel PrinterSeriesVM
        {
            get
            {
                PrinterSeries curSeries = PrinterSeries;
                if (curSeries != null)
                {
                    // Finds the wrapper whose Model is this exact series instance; it is null when
                    // no entry in the shared list wraps it.
                    return PrinterSeriesVMList.FirstOrDefault(p => p.Model == curSeries);
                }
                return null;
            }
            set
            {

                // Compares against the getter's result. Assigning the model goes through the
                // PrinterSeries setter, which also triggers ReloadTemplates.
                if (PrinterSeriesVM != value)
                {
                    PrinterSeries = value.Model;
                    OnPropertyChanged(() => PrinterSeriesVM);
                }
                // Raised even when the value did not change, so a binding that pushed an unchanged
                // selection gets re-synced.
                OnPropertyChanged("PrinterSeriesVM");
            }
        }

        public List<PrinterSeriesViewModel> PrinterSeriesVMList
        {
            // Shared static list from AppViewModel; this class only exposes it.
            get { return AppViewModel.PrinterSeriesVMList; }
        }



        /// <summary>
        /// 云端文件 List
        /// </summary>
        public ThreadSafeObservableCollection<TemplateViewModel> Templates
        {
            get
            {
                // Created on first read, so the getter never returns null.
                if (_templates == null)
                {
                    _templates = new ThreadSafeObservableCollection<TemplateViewModel>();
                }
                return _templates;
            }
            private set
            {
                if (_templates == value)
                {
                    return;
                }

                _templates = value;
                OnPropertyChanged("Templates");
                OnPropertyChanged(() => Templates);
                OnPropertyChanged("RefreshCommand");
                OnPropertyChanged("SearchCommand");
            }
        }

        /// <summary>
        /// 根据条件过滤后要显示的数据
        /// </summary>
        public ThreadSafeObservableCollection<TemplateViewModel> DisplayTemplates
        {
            get
            {
                if (_displayTemplates == null)
                {
                    _displayTemplates = new ThreadSafeObservableCollection<TemplateViewModel>();
                }
                return _displayTemplates;
            }
            private set
            {
                if (_displayTemplates == value)
                {
                    return;
                }

                _displayTemplates = value;
                OnPropertyChanged("DisplayTemplates");
                OnPropertyChanged(() => DisplayTemplates);
                OnPropertyChanged("SearchCommand");
                OnPropertyChanged("RefreshCommand");
                OnPropertyChanged("IsEmptyDisplayResult");
                OnPropertyChanged(() => IsEmptyDisplayResult);
            }
        }

        /// <summary>
        /// 根据条件过滤后要显示的数据
        /// </summary>
        public ThreadSafeObservableCollection<FolderModel> DisplayFiles
        {
            get
            {
                if (_displayFiles == null)
                {
                    _displayFiles = new ThreadSafeObservableCollection<FolderModel>();
                }
                return _displayFiles;
            }
            private set
            {
                if (_displayFiles == value)
                {
                    return;
                }

                _displayFiles = value;
                OnPropertyChanged("DisplayFiles");
                OnPropertyChanged(() => _displayFiles);
                OnPropertyChanged("RefreshCommand");
                OnPropertyChanged("IsEmptyFilesDisplayResult");
               
            }
        }

        #endregion

        #region ---属性和字段实现---

        /// <summary>
        /// 是否显示模板文件
        /// </summary>
        public bool IsEmptyFilesDisplayResult
        {
            get
            {
                // True when DisplayFiles has zero entries.
                return DisplayFiles.Count == 0;
            }
        }

        /// <summary>
        /// 是否显示"暂无数据"
        /// </summary>
        public bool IsEmptyDisplayResult
        {
            get
            {
                // Suppressed while refreshing: with IsRefreshing true and 0 items this is false,
                // so the no-data hint only appears once the refresh ends with an empty list.
                return !IsRefreshing && DisplayTemplates.Count == 0;
            }
        }

        #endregion

        #region ---初始化---
        static CloudFilesViewModel()
        {
            // Lazy<T> with its default mode runs the factory once even if several threads read
            // Instance at the same time.
            _lazyInstance = new System.Lazy<CloudFilesViewModel>(() =>
            {
                return new CloudFilesViewModel();
            });
        }

        /// <summary>
        /// The constructor is private, so the Lazy factory is the only place that creates the
        /// instance.
        /// </summary>
        private CloudFilesViewModel()
        {
            // Each handler is removed before it is added so it cannot end up registered twice.
            AppViewModel.Instance.LanguageChanged -= Instance_LanguageChanged;
            AppViewModel.Instance.LanguageChanged += Instance_LanguageChanged;
            AppViewModel.Instance.User.Logined -= User_Logined;
            AppViewModel.Instance.User.Logined += User_Logined;
            AppViewModel.Instance.User.LoginOuted -= User_LoginOuted;
            AppViewModel.Instance.User.LoginOuted += User_LoginOuted;

            //异步加载模板
            Task.Factory.StartNew(() =>
            {
                // Loads on a pool thread; the collections start empty and fill once Reload
                // finishes.
                Reload();
            });
        }

        /// <summary>
        /// 此类本来是单例的, 没有手动释放, 释放Templates
        /// </summary>
        ~CloudFilesViewModel()
        {
            // The finalizer calls Dispose, which disposes every template view model still in
            // Templates.
            Dispose();
        }

        #endregion

        #region ---公共属性和字段---

        /// <summary>
        /// 单例
        /// </summary>
        public static CloudFilesViewModel Instance { get { return _lazyInstance.Value; } }

        /// <summary>
        /// 当前用户
        /// </summary>
        public UserViewModel User
        {
            get
            {
                // Always the app-wide user, so login state is read from the same object whose
                // events this class subscribes to.
                return AppViewModel.Instance.User;
            }
        }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get
            {
                if (_name == null)
                {
                    // Looked up once and cached; Instance_LanguageChanged resets it to null so the
                    // next read fetches text in the new language.
                    _name = ResourceUtil.GetString("Home.Option.CloudFiles");
                }
                return _name;
            }
            set
            {
                if (_name == value)
                {
                    return;
                }

                _name = value;
                OnPropertyChanged("Name");
                OnPropertyChanged(() => Name);
            }
        }

        /// <summary>
        /// 提示文本
        /// </summary>
        public string TipText
        {
            get
            {
                if (_tipText == null)
                {
                    // Uses the same resource key as Name, so the tip shows the same text as the
                    // tab title.
                    _tipText = ResourceUtil.GetString("Home.Option.CloudFiles");
                }
                return _tipText;
            }
            set
            {
                if (_tipText == value)
                {
                    return;
                }

                _tipText = value;
                OnPropertyChanged("TipText");
                OnPropertyChanged(() => TipText);
            }
        }

        /// <summary>
        /// 图标
        /// </summary>
        public Geometry IconGeo
        {
            get
            {
                if (_iconGeo == null)
                {
                    // The as cast yields null when the resource is missing or not a Geometry; in
                    // that case the lookup is repeated on every read.
                    _iconGeo = ResourceUtil.GetObject("Geometrys.Icons.Home.Options.CloudFiles") as Geometry;
                }
                return _iconGeo;
            }
            set
            {
                if (_iconGeo == value)
                {
                    return;
                }

                _iconGeo = value;
                OnPropertyChanged("IconGeo");
                OnPropertyChanged(() => IconGeo);
            }
        }

        /// <summary>
        /// 是否被选中
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                OnPropertyChanged("IsSelected");
                OnPropertyChanged(() => IsSelected);
            }
        }

        #endregion

        #region ---私有方法---

        /// <summary>
        /// 语言被改变了
        /// </summary>
        void Instance_LanguageChanged(object sender, EventArgs e)
        {
            try
            {
                // Clearing the cached strings before notifying makes the bound getters reload them
                // from resources.
                _name = null;
                OnPropertyChanged(() => Name);
                _tipText = null;
                OnPropertyChanged(() => TipText);
                // The list object itself does not change; this only prompts bindings to read it
                // again.
                OnPropertyChanged(() => PrinterSeriesVMList);
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }

        /// <summary>
        /// 已经登录了
        /// </summary>
        private void User_Logined()
        {
            try
            {
                // The try only covers scheduling; errors inside Reload are caught and logged by
                // Reload itself.
                Task.Factory.StartNew(() =>
                {
                    // Waits one second on the pool thread, then runs a full Reload.
                    Thread.Sleep(1000);
                    Reload();
                });
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        /// <summary>
        /// 已经退出登录了
        /// </summary>
        private void User_LoginOuted()
        {
            try
            {
                Task.Factory.StartNew(() =>
                {
                    // Same delayed full Reload as after login, so the lists are rebuilt for the
                    // logged-out state.
                    Thread.Sleep(1000);
                    Reload();
                });
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        private void Reload()
        {
            // Serializes reloads: a second caller blocks here until the running one finishes, then
            // performs its own full reload.
            lock (_reloadLock)
            {
                try
                {
                    // The flag is set and cleared while the lock is held, so this early return
                    // only triggers when the same thread re-enters Reload.
                    if (IsInitializing)
                    {
                        return;
                    }
                    IsInitializing = true;
                    PrivateTemplateList = AppViewModel.Instance.PrivateTemplateList;

                    // Emptying the cache forces every template view model to be rebuilt from the
                    // current Infos.
                    _templatesCache.Clear();
                    // Detaching before attaching keeps one subscription across repeated reloads;
                    // the same holds for DisplayTemplates below.
                    Templates.CollectionChanged -= Templates_CollectionChanged;
                    Templates.CollectionChanged += Templates_CollectionChanged;
                    DisplayTemplates.CollectionChanged -= DisplayTemplates_CollectionChanged;
                    DisplayTemplates.CollectionChanged += DisplayTemplates_CollectionChanged;
                    // The Reset event from this clear reaches Templates_CollectionChanged, which
                    // also clears DisplayTemplates.
                    Templates.Clear();


                    // Detached during the refresh so the changes Refresh makes are not applied one
                    // by one through AddItem and RemoveItem; the whole list is read below instead.
                    PrivateTemplateList.Infos.CollectionChanged -= Infos_CollectionChanged;
                    // Only a logged-in user gets the list refreshed; otherwise the entries already
                    // in memory are used as they are.
                    if (AppViewModel.Instance.User.IsLogined)
                    {
                        //加载本地已经有的数据操作会影响到下边的代码, 不能刷新了
                        PrivateTemplateList.Refresh();
                    }

                    // Re-attached after the refresh, so later additions and removals are applied
                    // incrementally.
                    PrivateTemplateList.Infos.CollectionChanged += Infos_CollectionChanged;
                    // ToList takes a snapshot, so the loop does not walk Infos directly while
                    // other threads may change it.
                    foreach (SimpleTemplateInfo info in PrivateTemplateList.Infos.ToList())
                    {
                        // Only fills the cache; the return value is ignored, and entries that fail
                        // to load are logged and left out.
                        this.CacheAndGetTemplate(info);
                    }

                    // Turns the filled cache into the sorted Templates list.
                    this.ReloadTemplates();

                    InitFolderList();
                }
                catch (Exception e)
                {
                    LogUtil.Log(e);
                }
                finally
                {
                    IsInitializing = false;
                }
            }
        }

        public void InitFolderList()
        {
            _displayFiles = new ThreadSafeObservableCollection<FolderModel>();

            _displayFiles.Add(new FolderModel()
            {
                Name = "test1",
                FilePath = "ddd",
                IsNewFile = true,
                PreviewImage = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"pack://application:,,,/Norlenex.Views;component/Themes/Images/Icons/File.png", System.UriKind.Absolute))
            });

            _displayFiles.Add(new FolderModel()
            {
                Name = "test2",
                FilePath = "ddd",
                IsNewFile = true,
                PreviewImage = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"pack://application:,,,/Norlenex.Views;component/Themes/Images/Icons/File.png", System.UriKind.Absolute))
            });
        }

        /// <summary>
        /// 缓存本地模板, 然后得到此本地模板的视图模型
        /// </summary>
        /// <param name="dataInfo"></param>
        /// <returns></returns>
        private TemplateViewModel CacheAndGetTemplate(SimpleTemplateInfo dataInfo)
        {
            try
            {
                // A cache hit returns the existing view model, so each Guid maps to one instance
                // and repeated opens keep their loaded data.
                if (_templatesCache.ContainsKey(dataInfo.Guid))
                {
                    return _templatesCache[dataInfo.Guid];
                }

                // Path of the template's local data file, used both for the fallback read below
                // and by the view model.
                string localFilePath = PrivateTemplateList.GetLocalDataFilePath(dataInfo);
                // When the series or client type is missing, the local data file is read as a
                // mobile template JSON to fill them in. This writes into dataInfo itself, so the
                // shared info object keeps the values.
                if (string.IsNullOrEmpty(dataInfo.PrinterSeries) || dataInfo.ClientType == null)
                {
                    Norlenex.Templates.Mobile.Template mobileTemplate = JsonUtil.Read<Norlenex.Templates.Mobile.Template>(localFilePath);
                    if (mobileTemplate != null)
                    {
                        dataInfo.PrinterSeries = mobileTemplate.series;
                        // The numeric tClientType is cast straight to the ClientType enum.
                        dataInfo.ClientType = (ClientType)mobileTemplate.tClientType;
                    }
                }

                // Series, size, Guid, file path and, if known, client type are copied from the
                // info into the new view model.
                TemplateViewModel pTVM = new TemplateViewModel(PrivateTemplateList.Owner, dataInfo, localFilePath)
                {
                    PrinterSeries = dataInfo.PrinterSeries,
                };
                pTVM.Width = dataInfo.Width;
                pTVM.Height = dataInfo.Height;

                pTVM.LocalGuid = dataInfo.Guid;
                pTVM.FilePath = dataInfo.FilePath;
                if (dataInfo.ClientType != null)
                {
                    pTVM.ClientType = (ClientType)dataInfo.ClientType;
                }
                // Indexer assignment rather than Add, so storing under an existing key overwrites
                // instead of throwing.
                _templatesCache[dataInfo.Guid] = pTVM;
                return pTVM;
            }
            catch (Exception ex)
            {
                // Any failure is logged and turns into a null result; AddItem checks for it and
                // Reload ignores it.
                LogUtil.Log(ex);
            }
            return null;
        }

        /// <summary>
        /// 重新加载模板列表
        /// </summary>
        public void ReloadTemplates()
        {
            try
            {
                // Disables Refresh through CanRefreshData while the list is rebuilt; the finally
                // clears it even if the rebuild throws.
                IsTemplateLoading = true;

                // The Reset from this clear empties DisplayTemplates before the sorted items are
                // added back.
                this.Templates.Clear();
                List<TemplateViewModel> addList = new List<TemplateViewModel>();
                // Snapshot of the cache values, sorted with TemplateViewModelCompare before being
                // added.
                foreach (var item in _templatesCache.Values.ToList())
                {
                    addList.Add(item);
                }
                addList.Sort(new TemplateViewModelCompare());

                foreach (TemplateViewModel item in addList)
                {
                    try
                    {
                        // Each add raises an Add event, which inserts the item into
                        // DisplayTemplates at the same index; a failing item is logged and the
                        // rest are still added.
                        this.AddTemplateWithFilter(item);
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Log(ex);
                    }
                }
                // Image loading runs in the background; IsTemplateLoading is cleared without
                // waiting for it.
                this.StartGetItemsImage();
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
            finally
            {
                IsTemplateLoading = false;
            }
        }

        /// <summary>
        /// 循环开始获取模板项的图片
        /// </summary>
        private void StartGetItemsImage()
        {
            Task.Factory.StartNew(() =>
            {
                // Works on a snapshot of Templates, one image at a time on a single task; a
                // failing item is logged and the loop continues.
                foreach (var item in this.Templates.ToList())
                {
                    try
                    {
                        item.CacheImage();
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Log(ex);
                    }
                }
            });
        }

        /// <summary>
        /// 添加的时候按照机型进行过滤
        /// </summary>
        /// <param name="template"></param>
        private void AddTemplateWithFilter(TemplateViewModel template, bool isInsert = false, int insertIdx = 0)
        {
            string curSeriesID = SeriesID;
            int? selectID = null;
            int seriesID = 0;
            // The series ID string is parsed to a number: "3" gives selectID 3, while null or
            // non-numeric text leaves selectID null.
            if (int.TryParse(curSeriesID, out seriesID))
            {
                selectID = seriesID;
            }

            bool needFilter = !string.IsNullOrWhiteSpace(curSeriesID) && selectID != null;
            int val = 0;
            List<int> seriesTypes = template.GetSeriesTypes();

            if (val != 0 && seriesTypes != null && !seriesTypes.Contains(selectID.Value))
            {
                return;
            }

            // With isInsert the template goes to insertIdx, which AddItem takes from a sorted
            // copy; otherwise it is appended.
            if (isInsert)
            {
                this.Templates.Insert(insertIdx, template);
            }
            else
            {
                this.Templates.Add(template);
            }
        }

        /// <summary>
        /// 添加一个项
        /// </summary>
        /// <param name="dataInfo"></param>
        private void AddItem(SimpleTemplateInfo dataInfo, bool sort = false)
        {
            try
            {
                // Reuses the cached view model when the Guid is already known; a null result means
                // loading failed and nothing is added.
                TemplateViewModel pTVM = CacheAndGetTemplate(dataInfo);
                if (pTVM == null)
                {
                    return;
                }

                // Finds the sorted position by adding the new item to a copy and sorting it.
                // Example: Templates [A, C] plus B sorts to [A, B, C], so idx is 1 and B is
                // inserted between A and C.
                if (sort)
                {
                    List<TemplateViewModel> dataList = this.Templates.ToList();
                    dataList.Add(pTVM);
                    dataList.Sort(new TemplateViewModelCompare());
                    int idx = dataList.IndexOf(pTVM);

                    this.AddTemplateWithFilter(pTVM, true, idx);
                }
                else
                {
                    this.AddTemplateWithFilter(pTVM);
                }

                // The preview image loads on a pool thread so the list change is not held up.
                Task.Factory.StartNew(() =>
                {
                    pTVM.CacheImage();
                });
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        /// <summary>
        /// 删除一个项
        /// </summary>
        /// <param name="objectInfo"></param>
        private void RemoveItem(SimpleTemplateInfo objectInfo)
        {
            try
            {
                // Only cached entries are removed; an unknown Guid leaves everything unchanged.
                if (_templatesCache.ContainsKey(objectInfo.Guid))
                {
                    TemplateViewModel pTVM = _templatesCache[objectInfo.Guid];
                    _templatesCache.Remove(objectInfo.Guid);
                    // Removing from Templates raises a Remove event that also takes the item out
                    // of DisplayTemplates.
                    this.Templates.Remove(pTVM);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        /// <summary>
        /// 清除所有项
        /// </summary>
        private void ClearItems()
        {
            try
            {
                // The cache is cleared together with Templates so a later Reload or AddItem
                // rebuilds view models instead of reusing stale ones.
                _templatesCache.Clear();
                this.Templates.Clear();
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        #endregion

        #region ---事件处理---
        /// <summary>
        /// 列表集合发生改变了
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Infos_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // 删除
                if (e.OldItems != null)
                {
                    // Old items are handled before new ones, so a Replace first drops the old
                    // entry and then inserts the new one in sorted order.
                    foreach (SimpleTemplateInfo item in e.OldItems)
                    {
                        RemoveItem(item);
                    }
                }

                // 添加
                if (e.NewItems != null)
                {
                    foreach (SimpleTemplateInfo item in e.NewItems)
                    {
                        // New entries are inserted at their sorted position rather than appended.
                        AddItem(item, true);
                    }
                }

                // 重置
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    // A Reset carries no item lists, so the branches above do nothing for it and
                    // everything is cleared here.
                    ClearItems();
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        /// <summary>
        /// 云端模板集合发生改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Templates_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The mirroring runs inside UIAction.Run, which is also how this class shows its
            // dialogs and message boxes.
            UIAction.Run(() =>
            {
                try
                {
                    // 添加
                    if (e.NewItems != null)
                    {
                        foreach (var item in e.NewItems)
                        {
                            TemplateViewModel temp = (TemplateViewModel)item;
                            // The item's index in Templates is reused as its position in
                            // DisplayTemplates. That holds while both lists match. After a Search
                            // DisplayTemplates may be shorter: with idx 5 and 3 displayed items it
                            // is appended, and with idx -1, when the item already left Templates,
                            // it goes to the front.
                            int idx = this.Templates.IndexOf(temp);
                            if (idx >= 0 && idx <= this.DisplayTemplates.Count)
                            {
                                this.DisplayTemplates.Insert(idx, temp);
                            }
                            else if (idx < 0)
                            {
                                this.DisplayTemplates.Insert(0, temp);
                            }
                            else if (idx > this.DisplayTemplates.Count)
                            {
                                this.DisplayTemplates.Add(temp);
                            }
                        }
                    }

                    // 删除
                    if (e.OldItems != null)
                    {
                        foreach (var item in e.OldItems)
                        {
                            TemplateViewModel temp = (TemplateViewModel)item;
                            // Remove does nothing for an item that a Search had already filtered
                            // out.
                            this.DisplayTemplates.Remove(temp);
                        }
                    }

                    // 重置
                    if (e.Action == NotifyCollectionChangedAction.Reset)
                    {
                        // A Reset of Templates always empties the display list, whatever filter
                        // was applied.
                        this.DisplayTemplates.Clear();
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex);
                }
            });
        }

        /// <summary>
        /// 显示的模板集合发生改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void DisplayTemplates_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Every change to the displayed list re-evaluates the empty-result hint.
                OnPropertyChanged(() => IsEmptyDisplayResult);
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        #endregion

        #region ---IOptionViewModel 实现---

        /// <summary>
        /// Disposes each template view model in a snapshot of Templates; the collections, cache and
        /// event subscriptions stay as they are.
        /// </summary>
        public virtual void Dispose()
        {
            //释放所有视图模型
            if (Templates != null)
            {
                foreach (var item in Templates.ToList())
                {
                    item.Dispose();
                }
            }
        }
        #endregion

        #region ---搜索命令---

        /// <summary>
        /// 搜索命令
        /// </summary>
        public ICommand SearchCommand
        {
            get
            {
                // A new command is created on each read; its CanExecute reads _isSearching at the
                // moment it is asked.
                return new RelayCommand(this.Search, () => !_isSearching);
            }
        }

        /// <summary>
        /// 搜索
        /// </summary>
        public void Search()
        {
            try
            {
                _isSearching = true;

                // 复制数据
                List<TemplateViewModel> selectTemplateList = this.Templates.ToList();
                // From here DisplayTemplates is a filtered copy. Later changes to Templates are
                // still mirrored into it by index.
                this.DisplayTemplates.Clear();

                // 过滤数据
                foreach (var item in selectTemplateList)
                {
                    // Rules in order: empty search text keeps everything, a template without a
                    // name is always kept, a name containing the text is kept with a
                    // case-sensitive match, and otherwise the width or height must print exactly
                    // as the text. Example: with "40", "Label40x30" matches by name and an
                    // unnamed-match "Box" with width 40 matches by size.
                    if (string.IsNullOrEmpty(this.SearchText))
                    {
                        this.DisplayTemplates.Add(item);
                    }
                    else if (string.IsNullOrEmpty(item.Name))
                    {
                        this.DisplayTemplates.Add(item);
                    }
                    else if (item.Name.Contains(this.SearchText))
                    {
                        this.DisplayTemplates.Add(item);
                    }
                    else if (
                        item.Width.ToString().Equals(this.SearchText) ||
                        item.Height.ToString().Equals(this.SearchText))
                    {
                        this.DisplayTemplates.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
            finally
            {
                _isSearching = false;
            }
        }

        #endregion

        #region ---清空命令---

        /// <summary>
        /// 清除命令
        /// </summary>
        public ICommand ClearCommand
        {
            get
            {
                // CanExecute turns false while IsClearing is set, which covers the confirmation
                // dialog and the background delete.
                return new RelayCommand(this.Clear, () => !IsClearing);
            }
        }

        private bool _isUploading;

        /// <summary>
        /// 清空
        /// </summary>
        public void Clear()
        {
            try
            {
                // Set before the dialog opens, so Refresh and Clear stay disabled while the user
                // decides.
                this.IsClearing = true;

                DeleteLocalFileDialogView msg = new DeleteLocalFileDialogView(ResourceUtil.GetString("Home.Option.Toolbar.Clear.CloudFiles." + "MsgTip"));
                MessageBoxResult result = msg.ShowDialog();
                if (result == MessageBoxResult.OK)
                {
                    // An unset checkbox counts as false; the value decides whether each template's
                    // Delete also removes its file.
                    bool isDeleteFile = msg.IsCheckedOption ?? false;
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            MouseUtil.SetCursor(Cursors.Wait);

                            // Works on a snapshot, so deletes that change Templates do not disturb
                            // the loop.
                            List<TemplateViewModel> deleteTemplateList = Templates.ToList();
                            var privateTemplateList = PrivateTemplateList;

                            foreach (TemplateViewModel item in deleteTemplateList)
                            {
                                item.Delete(isDeleteFile, privateTemplateList);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogUtil.Log(ex);
                        }
                        finally
                        {
                            // The flag is cleared one second after the deletes finish, whether
                            // they succeeded or threw; only then is the cloud storage info
                            // refreshed.
                            Thread.Sleep(1000);
                            IsClearing = false;
                            MouseUtil.SetCursor(Cursors.Arrow);
                            AppViewModel.Instance.User.RefreshUserCloudStorageAsync();
                        }
                    });
                }
                else
                {
                    // Cancelling the dialog re-enables the commands at once.
                    this.IsClearing = false;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
                // An error while showing the dialog also clears the flag, so the commands do not
                // stay disabled.
                this.IsClearing = false;
            }
        }
        #endregion

        #region ---刷新命令---

        /// <summary>
        /// 刷新命令
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                // Enabled only while CanRefreshData is true.
                return new RelayCommand(this.Refresh, () => this.CanRefreshData);
            }
        }

        /// <summary>
        /// 刷新
        /// </summary>
        public void Refresh()
        {
            // The whole refresh runs on a pool thread with a wait cursor; IsRefreshing keeps
            // Refresh disabled and the finally restores the cursor even on error.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    this.IsRefreshing = true;
                    MouseUtil.SetCursor(Cursors.Wait);
                    // Printers are refreshed before templates, so the reload works against the
                    // updated printer list.
                    AppViewModel.Instance.RefreshPrinters();
                    this.Reload();
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex);
                }
                finally
                {
                    // Cleared only after Reload returns, which includes its wait for any reload
                    // that was already running.
                    this.IsRefreshing = false;
                    MouseUtil.SetCursor(Cursors.Arrow);
                }
            });
        }

        #endregion

        #region ---上传命令---

        /// <summary>
        /// 上传命令
        /// </summary>
        public ICommand UploadCommand
        {
            get
            {
                return new RelayCommand(this.Upload, () => !IsUploading);
            }
        }

        /// <summary>
        /// 上传标签文件
        /// </summary>
        public void Upload()
        {
            try
            {
                // Extra guard against a second run starting before the command's CanExecute has
                // been re-evaluated.
                if (IsUploading)
                {
                    return;
                }

                this.IsUploading = true;
                if (!this.User.IsLogined)
                {
                    // If the login prompt does not leave the user logged in, the flag is reset and
                    // nothing is uploaded.
                    Navigates.Commands.Login();
                    if (!User.IsLogined)
                    {
                        IsUploading = false;
                        return;
                    }
                }

                //在线程上打开提示文件选择窗口，解决导致主窗口失去交互
                UIAction.STAAsync(() =>
                {
                    try
                    {
                        // The storage info is refreshed synchronously on the STA thread, so
                        // CanUploadTemplate reflects current usage before the check.
                        AppViewModel.Instance.User.RefreshUserCloudStorage();
                        if (!AppViewModel.Instance.User.CanUploadTemplate)
                        {
                            UIAction.Run(() =>
                            {
                                CustomMessageBox.Show(ResourceUtil.GetString("Home.Option.CloudFiles.Limit.NoSpace"));
                            });
                            // Returning here still runs the finally below, which clears
                            // IsUploading.
                            return;
                        }
                        UIAction.Run(() =>
                        {
                            try
                            {
                                OpenFileDialog opfd = new OpenFileDialog();
                                opfd.Multiselect = false;
                                // Dialog filter built from the app's label extension: for an
                                // extension "abc" the default is ".abc" and the filter is
                                // "*.abc|*.abc".
                                string ext = string.Format(".{0}", AppViewModel.Instance.LabelFileExtension);
                                opfd.DefaultExt = ext;
                                opfd.Filter = string.Format("*.{0}|*.{0}", AppViewModel.Instance.LabelFileExtension);
                                opfd.Title = ResourceUtil.GetString("Home.Option.Toolbar.Upload.CloudFiles." + "MsgTip");
                                bool? result = opfd.ShowDialog();
                                // A cancelled or closed dialog gives null or false, and nothing
                                // happens.
                                if (result != null && (bool)result)
                                {
                                    string filePath = opfd.FileName;
                                    if (File.Exists(filePath))
                                    {
                                        // The chosen file is opened as a label; a null result
                                        // shows the open-failure message and stops.
                                        LabelViewModel label = AppViewModel.Instance.GetLabelViewModelForOpen(filePath, false);
                                        if (label == null)
                                        {
                                            CustomMessageBox.Show(ResourceUtil.GetString("Home.Option.Toolbar.Upload.CloudFiles.OpenFail"));
                                            return;
                                        }
                                        // Saving with LabelSaveType.UploadCloud is what sends the
                                        // label to the cloud.
                                        label.Save(LabelSaveType.UploadCloud);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LogUtil.Log(ex);
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Log(ex);
                    }
                    finally
                    {
                        // Reached on every path through the STA work, including the no-space
                        // return and errors.
                        IsUploading = false;
                    }
                });
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
                // Errors before the STA work starts clear the flag here, since the finally above
                // never runs for them.
                this.IsUploading = false;
            }
        }
        #endregion

    }
}
