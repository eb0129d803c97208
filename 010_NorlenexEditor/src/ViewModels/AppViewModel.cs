/*
 * Acts as the main-window view model. The constructor publishes itself as Instance, which the
 * static commands and static printer series lists read. It then wires the user, the configuration
 * flags, a printer manager chosen by PrintMode, printer plug events and a background thread that
 * refreshes online template, logo, border and symbol lists. Tab state lives in TabItems, which
 * starts with a home page; setting SelectedItem sets EditingLabel, which moves event subscriptions
 * to the new label and its paragraph and re-raises the command-state properties. Label files are
 * read off the UI thread and deduplicated by normalized path and by a per-path open key.
 */
using System;
using MsBox.Avalonia.Enums;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using norlenex.Editor.Controls;
using norlenex.Editor.Models;
using norlenex.Editor.ViewModels.Attributes;
using norlenex.Editor.ViewModels.Borders;
using norlenex.Editor.ViewModels.Files;
using norlenex.Editor.ViewModels.Home;
using norlenex.Editor.ViewModels.Navigates;
using norlenex.Editor.ViewModels.Symbol;
using norlenex.Editor.ViewModels.Users;
using norlenex.Editor.Views;
using norlenex.Languages;
using norlenex.Print;
using norlenex.Print.Recognizers;
using norlenex.Print.Series;
using Norlenex.Document.Views.Documents;
using Norlenex.Document.Views.ViewModels;
using Norlenex.Document.Views.ViewModels.Tables;
using Norlenex.Templates;
using Norlenex.Templates.Cloud;
using Norlenex.Templates.Mobile;
using Norlenex.WebApi;
using Norlenex.WebApi.Model;
using norlenex.Util;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Norlenex.Documents.ViewModels;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Template = Norlenex.Templates.Mobile.Template;
using System.Windows.Input;

namespace norlenex.Editor.ViewModels
{
    /// <summary>
    /// ViewModel for the main application window.
    /// Manages tab items (Home tab + Label tabs acts as main content switcher), printer selection, and editing state.
    /// </summary>
    public partial class AppViewModel : ObservableObject
    {
        /// <summary>
        /// 当前标签版本
        /// </summary>
        public static readonly string CurrentLabelVersion = "1";
        /// <summary>
        /// OpenLabelAsync begins a key made of "file:" plus the normalized path and gives up
        /// without opening when TryBegin refuses it. TryBeginLabelOpen and EndLabelOpen expose the
        /// same coordinator, and callers must pair them just as OpenLabelAsync does in its finally
        /// block.
        /// </summary>
        private readonly LabelOpenCoordinator _labelOpenCoordinator = new LabelOpenCoordinator();
        private PrintMode _printMode;
        private CommunicationMode _communicationMode;
        /// <summary>
        /// Created lazily by the TabItems getter with the home page already in it, so this field is
        /// null only until the first read.
        /// </summary>
        private ObservableCollection<ITabItemViewModel> _tabItems;
        ITabItemViewModel _selectedItem;
        /// <summary>
        /// Backs IsOpeningLabel. OpenLabelAsync sets it while a file is loading, and
        /// SetOpeningLabel lets other callers drive the same flag.
        /// </summary>
        private bool _isOpeningLabel;
        /// <summary>
        /// Suffix counter for default titles. GetNewTitle only increases it, and only while a
        /// candidate title is taken, so numbering starts at 1 and continues from the last collision
        /// for the life of the process.
        /// </summary>
        private int _newLabelIndex = 1;
        private bool _isHome = false;
        private UserViewModel _user;
        /// <summary>
        /// The series caches below are static, so all instances share them. PrinterSeriesList and
        /// PrinterSeriesVMList build them lazily under their own locks, and AddPrinterSeries
        /// extends them later under _printerSeriesListLock.
        /// </summary>
        private static readonly object _printerSeriesListLock = new object();
        private static List<PrinterSeries> _printerSeriesList = null;
        private static readonly object _printerSeriesVMListLock = new object();
        private static List<PrinterSeriesViewModel> _printerSeriesVMList = null;
        /// <summary>
        /// Backing fields of SelectedPrinter, SelectedTubeMarkingPrinter and
        /// SelectedTubeMarkingNetPrinter. Each setter also copies the display name into Settings.
        /// </summary>
        private IPrinter _printer = null;
        private IPrinter _tubeMarkingPrinter = null;
        private IPrinter _tubeMarkingNetPrinter = null;
        private string _currentPrinterSeries = null;
        /// <summary>
        /// The label whose selection, property and undo events this object is subscribed to. The
        /// EditingLabel setter moves those subscriptions whenever this field changes.
        /// </summary>
        private LabelViewModel _editingLabel;
        /// <summary>
        /// Serializes RefreshPrinters, so two refreshes never compute their add and remove lists
        /// against Printers at the same time. Plug events do not take this lock; they run their
        /// changes on the UI thread instead.
        /// </summary>
        private readonly object _refreshPrintersLock = new object();
        /// <summary>
        /// Cached version text for CurrentVersion. It is recomputed on read while it is blank.
        /// </summary>
        private string _currentVesion;
        /// <summary>
        /// Like the template dictionaries, these three are keyed by language ID and filled with one
        /// list per language by InitializeData.
        /// </summary>
        private Dictionary<string, LogoClassificationList> _logoClassificationsDictionary = new Dictionary<string, LogoClassificationList>();
        private Dictionary<string, BorderClassificationList> _borderClassificationsDictionary = new Dictionary<string, BorderClassificationList>();
        private Dictionary<string, SymbolClassificationList> _SymbolClassificationsDictionary = new Dictionary<string, SymbolClassificationList>();
        /// <summary>
        /// The private list is tied to a user ID and is replaced when the current user changes; the
        /// public list is created once.
        /// </summary>
        PrivateLogoList _privateLogoList = null;
        PublicLogoList _publicLogoList = null;
        /// <summary>
        /// Guards creating a new PrivateTemplateList, whose getter can be reached from the login
        /// task and from UI code at the same time.
        /// </summary>
        private readonly object _getPrivateTemplateListLock = new object();
        PrivateTemplateList _privateTemplateList = null;
        PublicTemplateList _publicTemplateList = null;
        IndustryTemplateList _IndustryTemplateList = null;
        private Dictionary<string, TemplateClassificationList> _templateClassificationsDictionary = new Dictionary<string, TemplateClassificationList>();
        private Dictionary<string, IndustryTemplateClassificationList> _industryTemplateClassificationsDictionary = new Dictionary<string, IndustryTemplateClassificationList>();
        /// <summary>
        /// Non-null while the sync thread runs. StartSyncData refuses to start a second thread, and
        /// SyncDataAsync clears the field in its finally block.
        /// </summary>
        private System.Threading.Thread _syncDataThread = null;
        /// <summary>
        /// Printer catalog, created lazily by PrinterSeriesInfos and read by the USB recognizer
        /// task and the printer-setting lookups.
        /// </summary>
        PrinterSeriesList _printerSeriesInfos = null;
        /// <summary>
        /// 初始化AppViewModel
        /// </summary>
        public AppViewModel()
        {
            // Published before Initialize runs. Static members such as Close, ShowLabel and
            // PrinterSeriesList, and the callbacks handed to the template lists, reach this object
            // only through Instance, so each new construction redirects them all.
            AppViewModel.Instance = this; // 设置全局实例

            Initialize();
        }
        /// <summary>
        /// 切换到主页
        /// </summary>
        public void SwitchHome()
        {
            // Works on a copy of the tabs. If the home page is already SelectedItem, the setter
            // does nothing, so IsHome is also set explicitly here.
            foreach (ITabItemViewModel item in TabItems.ToList())
            {
                var home = item as norlenex.Editor.ViewModels.Home.HomeViewModel;
                if (home != null)
                {
                    SelectedItem =home;
                    IsHome = true;
                }
            }
        }
        /// <summary>
        /// 初始化
        /// </summary>
        private void Initialize()
        {
            // UserViewModel receives CloseAllLabelTabItem as a delegate. That method closes label
            // tabs one by one with save prompts and reports false as soon as one is kept open.
            User = new UserViewModel(CloseAllLabelTabItem);
            // Removing the handler before adding it keeps a single OnLogin subscription.
            User.Logined -= OnLogin;
            User.Logined += OnLogin;
            RequireLoginWhenPrinting = AppInfo.RequireLoginWhenPrinting;
            ShowOtherPrintersWhenCreatingLabel = AppInfo.ShowOtherPrintersWhenCreatingLabel;

            // The mode is parsed from the configuration string by enum name; for example, "Mix"
            // gives PrintMode.Mix.
            PrintMode printMode = PrintMode.AllInPlatform;
            Enum.TryParse(AppInfo.PrintMode, out printMode);
            PrintMode = printMode;
            IsVirtualDeviceEnabled = AppInfo.IsVirtualDeviceEnabled;
            // Must exist before RefreshPrinters, because the SelectedPrinter and tube-printer
            // setters write the chosen display name into Settings.
            Settings = new SettingsViewModel();

            // These collections are static but are replaced by each construction. They must exist
            // before the CollectionChanged hook below and before the first RefreshPrinters.
            Printers = new ObservableCollection<IPrinter>();
            TubeMarkingPrinters = new ObservableCollection<IPrinter>();
            NetTubeMarkingPrinters = new ObservableCollection<IPrinter>();
            // A network printer connected by address offers its series as a plugged one does and
            // becomes the tube labels' printer, whichever series is current.
            NetTubeMarkingPrinters.CollectionChanged += (s, e) => e.NewItems?.Cast<IPrinter>().ToList().ForEach(p => { AddPrinterSeries(p); SelectedTubeMarkingPrinter = p; });
            // Native uses the driver manager, Mix both the USB printers and the system's printers
            // (MixPrintersManager); Usb and every other mode, AllInPlatform included, use
            // PrinterManager.
            switch (PrintMode)
            {
                case PrintMode.Native:
                    PrinterManger = new PrinterDriverManager();
                    break;
                case PrintMode.Mix:
                    PrinterManger = new MixPrintersManager();
                    break;
                case PrintMode.Usb:
                default:
                    PrinterManger = new PrinterManager();
                    break;
            }

            // Runs after the manager is chosen, because it reads PrinterManger to find the USB
            // manager. It registers nothing when the manager is neither a PrinterManager nor a
            // MixPrintersManager.
            InitializeUsbPrinterRecognizers();
            // Plug events are hooked before the first refresh. Both paths avoid duplicates: the
            // events by VPath and the refresh by DisplayName.
            PrinterManger.PrinterInserted += _printerManger_PrinterInserted;
            PrinterManger.PrinterRemoved += _printerManger_PrinterRemoved;
            RefreshPrinters();

            User.TryAutoLogin();

            // InitializeData must run before StartSyncData, because the sync thread iterates the
            // per-language dictionaries that it fills.
            InitializeData();
            // 同步在线数据
            StartSyncData();
            // Runs synchronously on the constructing thread. A failure is only logged, so
            // construction continues.
            InitializeIndustryDatas();
            // Removing the handler before adding it keeps one clipboard subscription on the shared
            // DocumentClipboard instance.
            DocumentClipboard.Instance.PropertyChanged -= Instance_PropertyChanged;
            DocumentClipboard.Instance.PropertyChanged += Instance_PropertyChanged;
            Log.Debug("have enter initial");
        }

        /// <summary>
        /// After a sign-in the private template list is the signed-in user's; it is fetched from
        /// the cloud in the background.
        /// </summary>
        private void OnLogin()
        {
            // Task.Run keeps the cloud fetch off the thread that raised Logined. The
            // PrivateTemplateList getter creates a fresh list for the new user ID before Refresh
            // runs on it.
            Task.Run(() => PrivateTemplateList.Refresh());
        }

        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An empty or null property name means that all properties changed, so CanPaste is
            // re-raised in that case as well. CanPaste itself reads the editing paragraph, not the
            // clipboard.
            if (e.PropertyName == "HasCopyedObjects" || string.IsNullOrEmpty(e.PropertyName))
            {
                OnPropertyChanged("CanPaste");
            }
        }

        #region 单例实现
        /// <summary>
        /// 获取AppViewModel的单例实例
        /// </summary>
        public static AppViewModel Instance { get; private set; }
        #endregion
        /// <summary>
        /// 获取应用程序配置信息
        /// </summary>
        public AppCfgInfo AppInfo
        {
            // Not cached: each read returns what AppConfigManager.CurrentAppInfo holds now, which
            // is why UpdateLanguage raises a change for AppInfo.
            get { return AppConfigManager.CurrentAppInfo; }
        }
        /// <summary>
        /// 获取或设置打印模式
        /// </summary>
        public PrintMode PrintMode
        {
            get { return _printMode; }
            set
            {
                // Changing the mode later does not replace PrinterManger, which Initialize picks
                // once from the mode it sees at startup.
                if (_printMode != value)
                {
                    _printMode = value;
                    OnPropertyChanged("PrintMode");
                }
            }
        }
        /// <summary>
        /// 获取或设置通信模式
        /// </summary>
        public CommunicationMode CommunicationMode
        {
            get { return _communicationMode; }
            set
            {
                if (_communicationMode != value)
                {
                    _communicationMode = value;
                    OnPropertyChanged("CommunicationMode");
                }
            }
        }

        /// <summary>
        /// 获取或设置是否要求登录
        /// </summary>
        public bool RequireLoginWhenPrinting { get; private set; }
        /// <summary>
        /// 获取或设置是否启用虚拟设备
        /// </summary>
        public bool IsVirtualDeviceEnabled { get; private set; }
        /// <summary>
        /// 获取或设置是否在创建标签时显示其他打印机
        /// </summary>
        public bool ShowOtherPrintersWhenCreatingLabel { get; private set; }
        /// <summary>
        /// 获取或设置主页展示
        /// </summary>
        public ObservableCollection<ITabItemViewModel> TabItems
        {
            get
            {
                // The first read creates the list with the home page at index 0. AddLabel and
                // ShowLabel insert labels after it, so it stays first.
                if (_tabItems == null)
                {
                    _tabItems = new ObservableCollection<ITabItemViewModel>();
                    var home = new HomeViewModel() { IsSelected = true };
                    _tabItems.Add(home);
                    // The home page becomes SelectedItem only if nothing was selected yet; that
                    // setter also sets IsHome to true.
                    if (_selectedItem == null)
                    {
                        SelectedItem = home;
                    }
                }
                return _tabItems;
            }
        }

        /// <summary>
        /// Whether a label is currently being opened/loaded.
        /// </summary>
        public bool IsOpeningLabel
        {
            get => _isOpeningLabel;
            private set
            {
                // Raises a change only when the value actually differs, so repeated resets from
                // finally and catch blocks are silent.
                if (_isOpeningLabel == value) return;
                _isOpeningLabel = value;
                OnPropertyChanged("IsOpeningLabel");
            }
        }

        public void SetOpeningLabel(bool value)
        {
            // Lets code outside this class show or hide the same loading state that OpenLabelAsync
            // drives.
            IsOpeningLabel = value;
        }

        public bool TryBeginLabelOpen(string key)
        {
            // True when the key was free and is now held. Pair it with EndLabelOpen using the same
            // key, as OpenLabelAsync does in its finally block.
            return _labelOpenCoordinator.TryBegin(key);
        }

        public void EndLabelOpen(string key)
        {
            _labelOpenCoordinator.End(key);
        }

        /// <summary>
        /// 选择状态
        /// </summary>
        public ITabItemViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Runs only for a different item, so reselecting the current tab leaves
                // EditingLabel and its subscriptions untouched.
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    EditingLabel = null;//不先等于null,切换不会更新UI

                    // Resets the main window's cursor, so a cursor set while working in the
                    // previous tab is not left showing. This is skipped outside a classic desktop
                    // lifetime or before a main window exists.
                    if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
                    {
                        var window = lifetime.MainWindow;
                        if (window != null)
                        {
                            window.Cursor = Cursor.Default;
                        }
                    }
                    // Raised while EditingLabel is still null, so handlers of this change that
                    // read EditingLabel see null; the new label is assigned just after.
                    OnPropertyChanged("SelectedItem");

                    // Any tab that is not a label, the home page included, counts as home:
                    // EditingLabel stays null and IsHome becomes true.
                    if (value is LabelViewModel)
                    {
                        EditingLabel = value as LabelViewModel;
                        IsHome = false;
                    }
                    else {
                        EditingLabel = null;
                        IsHome = true;
                    }
                }
            }
        }
        /// <summary>
        /// 是否显示主页
        /// </summary>
        public bool IsHome
        {
            get
            {
                return _isHome;
            }
            set
            {
                if (_isHome != value)
                {
                    _isHome = value;
                    OnPropertyChanged("IsHome");
                }
            }
        }
        /// <summary>
        /// 获取一个值，指示当前是否选择了标签（编辑中的标签不为null）
        /// </summary>
        public bool IsLabelSelected
        {
            // Derived from EditingLabel; the EditingLabel setter raises its change notification.
            get {return EditingLabel != null; }
        }
        /// <summary>
        /// 获取当前已打开的所有标签视图模型列表
        /// 遍历TabItems集合，筛选出LabelViewModel类型的项
        /// </summary>
        /// <returns>返回包含所有已打开标签的LabelViewModel列表，若无打开的标签则返回空列表</returns>
        public List<LabelViewModel> GetOpenedLabels()
        {
            //遍历TabItems集合，获取所有的打开的标签
            List<LabelViewModel> labels = new List<LabelViewModel>();
            foreach (ITabItemViewModel item in TabItems.ToList())//使用ToList复制集合,避免在遍历时修改原集合导致异常
            {
                LabelViewModel label = item as LabelViewModel;
                if (label == null) continue;

                labels.Add(label);
            }
            // Returns a new list in tab order each call, so callers may change it freely; the list
            // is empty when only the home page is open.
            return labels;
        }

        /// <summary>
        /// 关闭所有打开的标签Tab页
        /// 遍历所有Tab项，对每个LabelViewModel进行关闭操作，关闭前会先检查是否需要保存
        /// </summary>
        /// <returns>操作结果：true表示全部关闭成功，false表示有标签未成功关闭或发生异常</returns>
        public async System.Threading.Tasks.Task<bool> CloseAllLabelTabItem()
        {
            try
            {
                // Iterates a snapshot because closed tabs are removed from TabItems inside the
                // loop. Tabs are handled in tab order, and the loop stops at the first tab the
                // user keeps, so tabs before it end up closed and disposed while tabs after it
                // stay open.
                List<ITabItemViewModel> allLabelTabItems = TabItems.ToList();
                foreach (var item in allLabelTabItems)
                {
                    if (item is LabelViewModel)
                    {
                        if (await TryClose(item))//先检查是否需要保存，必要时调用Save
                        {
                            // Only tabs that TryClose released are removed and disposed.
                            TabItems.Remove(item);
                            (item as LabelViewModel).Dispose();
                        }
                        else//如果没有完成保存，则不继续关闭
                        {
                            return false;
                        }
                    }
                }
                // Also true when no label tab was open.
                return true;
            }
            catch (System.Exception ex)
            {
                // Any exception reports false; tabs already closed before it stay closed.
                Log.Error($"Error:{ex}");
                return false;
            }
        }
        /// <summary>
        /// 尝试关闭指定的Tab标签页，若标签有未保存的更改则弹出保存确认对话框
        /// </summary>
        /// <param name="item">要关闭的Tab项，实现ITabItemViewModel接口的视图模型</param>
        /// <returns>操作结果：true表示可以关闭，false表示用户取消关闭或保存失败</returns>
        private async System.Threading.Tasks.Task<bool> TryClose(ITabItemViewModel item)
        {
            //关闭前检查是否需要保存
            if (item.IsChanged)//假如有更改，需要保存
            {
                // When Title is null, the ?. yields null and the message is only the localized tip
                // text.
                string message = item.Title?.ToString() + ResourceUtil.GetString("MainWindow.SaveFileTip");
                string caption = ResourceUtil.GetString("MainWindow.SaveFileCaption");

                // ICommand本身可能在后台线程调用，因此确保UI操作在UI线程执行
                if (!Dispatcher.UIThread.CheckAccess())
                {
                    // 打印一个警告
                    Console.WriteLine("警告：当前不在UI线程上！");
                }
                // Shown modally over the main window resolved from the service provider. Yes
                // saves, No discards, and any other result, Cancel included, keeps the tab open.
                var result = await CustomMessageBox.ShowAsync(message, caption, ButtonEnum.YesNoCancel, true, null, App.ServiceProvider.GetRequiredService<MainWindow>());
                if (result == MsBox.Avalonia.Enums.ButtonResult.Yes)
                {
                    // Saves the tab being closed. The fallback to EditingLabel applies only to
                    // items that are not labels, which neither CloseAllLabelTabItem nor Close
                    // passes here. A failed save keeps the tab open.
                    if (!(await Navigates.Commands.SaveAsync(item as LabelViewModel ?? EditingLabel)))
                    {
                        return false;
                    }
                    return true;
                }
                else if (result == MsBox.Avalonia.Enums.ButtonResult.No)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            // Unchanged tabs close without a prompt.
            return true;
        }

        /// <summary>
        /// 关闭Tab页命令
        /// </summary>
        public static ICommand CloseCommand
        {
            // A new RelayCommand is created on every read, and it works on AppViewModel.Instance
            // because the command is static.
            get { return new RelayCommand<ITabItemViewModel>(Close); }
        }
        /// <summary>
        /// 关闭选项卡
        /// </summary>
        /// <param name="tableItem"></param>
        public static async void Close(ITabItemViewModel tableItem)
        {
            // Only label tabs can be closed this way; the home page and null items are ignored.
            if (tableItem == null) return;

            if (!(tableItem is LabelViewModel)) return;
            // The tab is removed and disposed only when TryClose allows it; otherwise it stays in
            // TabItems unchanged.
            if (await AppViewModel.Instance.TryClose(tableItem))
            {
                AppViewModel.Instance.TabItems.Remove(tableItem);
                if (tableItem is IDisposable)
                {
                    (tableItem as IDisposable).Dispose();
                }
            }
            GC.Collect();
        }
        /// <summary>
        /// 切换选中标签命令
        /// </summary>
        public static ICommand ChangeSelectedLabelCommand
        {
            // A new command is created on every read; it cycles through all tabs, the home page
            // included.
            get { return new RelayCommand(ChangeSelectedLabel); }
        }
        /// <summary>
        /// 切换选中标签
        /// </summary>
        public static void ChangeSelectedLabel()
        {
            try
            {
                if (AppViewModel.Instance.TabItems.Count == 0)
                {
                    return;//没有标签
                }
                var currentTabItem = AppViewModel.Instance.SelectedItem;
                ITabItemViewModel changedTabItem = null;
                if (currentTabItem != null)
                {
                    int index = AppViewModel.Instance.TabItems.IndexOf(currentTabItem);
                    // A SelectedItem that is no longer in TabItems restarts the cycle at the first
                    // tab.
                    if (index < 0)
                    {
                        changedTabItem = AppViewModel.Instance.TabItems.FirstOrDefault();
                    }
                    else
                    {
                        // Wraps around after the last tab. With three tabs and the current tab at
                        // index 2, (2 + 1) % 3 gives 0, the home page when it is first.
                        changedTabItem = AppViewModel.Instance.TabItems[(index + 1) % AppViewModel.Instance.TabItems.Count];
                    }
                }
                else
                {
                    changedTabItem = AppViewModel.Instance.TabItems.FirstOrDefault();
                }

                if (changedTabItem != null)
                {
                    // Only IsSelected is set here; SelectedItem is not assigned, unlike in
                    // ForceSelectTabItem.
                    changedTabItem.IsSelected = true;
                }
            }
            catch (System.Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }
        /// <summary>
        /// 移除选项卡
        /// </summary>
        /// <param name="tableItem"></param>
        public static void Remove(ITabItemViewModel tableItem)
        {
            // No save prompt and no type check, unlike Close: any tab, the home page included, is
            // removed at once and disposed if it is IDisposable.
            AppViewModel.Instance.TabItems.Remove(tableItem);
         
            if (tableItem is IDisposable)
            {
                (tableItem as IDisposable).Dispose();
            }
        }
        /// <summary>
        /// 打开第一个不能修改属性（即：由其它窗口打开并已经发生修改）的已打开标签（如果标签已经打开则对应的标签并切换到对应的标签），或者创建新标签，添加到首部。
        /// </summary>
        /// <param name="newLabel"></param>
        public void OpenFirstNotCanEditProperty(LabelViewModel newLabel)
        {
            List<LabelViewModel> labels = GetOpenedLabels();
            // Prefers a label whose CanEditProperty is false. This method sets that flag itself on
            // the label it picks, so later calls keep reusing the same tab.
            LabelViewModel label = labels.Find(t => !t.CanEditProperty);
            //没有被修改过的标签，找第一个，并设置为修改过
            if (label == null)
            {
                // If no label is flagged yet, the first open label in tab order is taken over and
                // flagged.
                label = labels.FirstOrDefault();
                if (label != null)
                {
                    label.CanEditProperty = false;//是修改过的。
                }
            }
            if (label != null)//更新，方便使用现有标签。
            {
                PropertyInfo[] infos = typeof(LabelViewModel).GetProperties();//获取所有属性
                // Selects the public LabelViewModel properties that carry NeedUpdateAttribute;
                // GetCustomAttributes returns an empty array for the others, so the Length test
                // does the filtering.
                PropertyInfo[] needUpdateInfos = infos.Where(t => t.GetCustomAttributes(typeof(NeedUpdateAttribute), false) != null && t.GetCustomAttributes(typeof(NeedUpdateAttribute), false).Length > 0).ToArray();//获取带有配置属性
                foreach (PropertyInfo pInfo in needUpdateInfos)
                {
                    // Copies each such property value from newLabel onto the reused tab. In this
                    // branch, newLabel itself is not added to the tabs.
                    pInfo.SetValue(label, pInfo.GetValue(newLabel, null), null);
                }

                // The reused tab is selected 100 ms later through UIAction.DelayRun, not at once,
                // by setting both SelectedItem and IsSelected.
                UIAction.DelayRun(() => {
                    SelectedItem = label;
                    label.IsSelected = true;
                }, 100);
            }
            else
            {
                // With no label open, newLabel is added under its own name, because renaming is
                // off.
                AddLabel(newLabel,false);
            }
        }
        /// <summary>
        /// 创建标签，加入Tab中
        /// </summary>
        /// <param name="label"></param>
        /// <param name="reName"></param>
        public void AddLabel(LabelViewModel label,bool reName=true)
        {
            List<LabelViewModel> labels = GetOpenedLabels();
            // With renaming on, a blank name, or a name already used by an open label, is replaced
            // by GetNewTitle. GetNewTitle also skips names of files that exist in the default
            // directory.
            if(reName)
            {
                if (string.IsNullOrWhiteSpace(label.Model.Name)
                    || labels.FirstOrDefault(i => i.Model.Name == label.Model.Name) != null)
                {
                    label.Model.Name = GetNewTitle();
                }
            }
          
            // A new label goes right after the home page, or to the front when the first tab is
            // not the home page, so the newest label sits before older ones.
            if (TabItems.FirstOrDefault() is HomeViewModel)
            {
                TabItems.Insert(1, label);
            }
            else
            {
                TabItems.Insert(0, label);
            }
            // Setting SelectedItem makes this label the EditingLabel, and IsSelected updates the
            // tab header as well.
            SelectedItem = label;
            label.IsSelected = true;
        }
        /// <summary>
        /// 获取新标签的默认名称（新建标签(自增数字））
        /// </summary>
        /// <returns></returns>
        public string GetNewTitle()
        {
            // Uses the localized NewLabel resource, falling back to the built-in text when there
            // is no application or no such resource.
            var res = Application.Current?.FindResource("NewLabel");
            string str = res?.ToString() ?? "新建标签";
            string title = str + "(" + _newLabelIndex.ToString() + ")";
            // Example with the resource "New Label" and open tabs "New Label(1)" and "New
            // Label(2)": both are taken, the index ends at 3, and "New Label(3)" is returned. The
            // index stays 3, so the next call returns the same title until a tab or file uses it.
            while (IsTitleExist(title))
            {
                ++_newLabelIndex;
                title = str + "(" + _newLabelIndex.ToString() + ")";
            }
            return title;
        }
        /// <summary>
        /// 标题是否存在
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        private bool IsTitleExist(string title)
        {
            // Compares only label tabs, by their model name and case-sensitively.
            foreach (ITabItemViewModel item in TabItems)
            {
                if (item is LabelViewModel && (item as LabelViewModel).Model.Name == title)
                {
                    return true;
                }
            }
            // A title also counts as taken when a file with that name and LabelFileExtension
            // exists in the default directory, so a default name does not match a file already
            // there.
            string path = Path.Combine(FileManagerViewModel.Instance.GetDefaultDirectory(), title + "." + LabelFileExtension);
            return File.Exists(path);
        }
        /// <summary>
        /// 标签文件扩展名
        /// </summary>
        public string LabelFileExtension { get; protected set; }
        /// <summary>
        /// 文档名称最大长度
        /// </summary>
        public int MaxLabelFileNameLength { get { return 128; } }
        /// <summary>初始化</summary>
        public static void Initialize(string labeFileExtension)
        {
            // A static overload, separate from the private Initialize(). It writes to Instance, so
            // it works only after an AppViewModel has been constructed.
            AppViewModel.Instance.LabelFileExtension = labeFileExtension;
        }
        /// <summary>
        /// 获取当前用户名称
        /// </summary>
        /// <returns></returns>
        public String GetCurrentUserName()
        {
            return User.DisPlayName;
        }
        /// <summary>
        /// 获取当前用户ID
        /// </summary>
        /// <returns></returns>
        public String GetCurrentUserId()
        {
            // This ID is the key that PrivateLogoList and PrivateTemplateList compare with their
            // Owner to decide whether to rebuild.
            return User.DisplayUserId;
        }
        /// <summary>
        /// 当前用户ViewModel
        /// </summary>
        public UserViewModel User
        {
            get { return _user; }
            private set
            {
                // Assigning null installs a new UserViewModel with the same close-all callback, so
                // User is never null after an assignment.
                if (_user != value)
                {
                    if (value == null)
                    {
                        _user = new UserViewModel(CloseAllLabelTabItem);
                    }
                    else
                    {
                        _user = value;
                    }
                    OnPropertyChanged("User");
                }
            }
        }

        /// <summary>
        /// 初始化行业数据
        /// </summary>
        private static void InitializeIndustryDatas()
        {
            try
            {
                IndustryManager.RefreshIndustryDatas();
            }
            catch (System.Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }
       
        /// <summary>
        /// 获取字体
        /// </summary>
        public static List<FontFamily> FontFamilys
        {
            // Forwards to DocumentViewModel's shared font list.
            get { return DocumentViewModel.FontFamilys; }
        }
        /// <summary>
        /// 初始化USB打印机识别器
        /// </summary>
        private void InitializeUsbPrinterRecognizers()
        {
            // Runs on a task, so walking the printer catalog does not block the constructor. The
            // entries registered are those the catalog holds before the Refresh call at the end.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    PrinterManager printerManger = null;
                    // A plain PrinterManager is used directly, and a mixed manager supplies its
                    // USB part; any other manager gets no recognizers.
                    if (PrinterManger is PrinterManager)
                    {
                        printerManger = (PrinterManager)PrinterManger;
                    }
                    else if (PrinterManger is MixPrintersManager)
                    {
                        printerManger = (PrinterManger as MixPrintersManager).UsbPrinterManager;
                    }
                    if (printerManger == null)
                    {
                        return;
                    }
                    foreach (PrinterSeriesInfo series in PrinterSeriesInfos)
                    {
                        foreach (PrinterInfo printerInfo in series.machineList)
                        {
                            // Entries without an agreementType cannot be registered, so they are
                            // skipped.
                            if (string.IsNullOrWhiteSpace(printerInfo.agreementType))
                            {
                                continue;
                            }
                            UsbPrinterID id = GetUsbPrinterID(printerInfo);
                            // Registers the entry's model name, PID, VID and MsType as an ID that
                            // the USB manager recognizes, together with its protocol type.
                            printerManger.AddSupportedPrinter(id, printerInfo.agreementType);
                        }
                    }
                    PrinterSeriesInfos.Refresh();
                }
                catch (System.Exception ex)
                {
                    // A failure is logged and ends the task; the recognizers registered before it
                    // stay registered.
                    Log.Error($"Error:{ex}");
                }

            });
        }
        private PrinterSetting GetPrinterSetting(PrinterInfo printerInfo)
        {
            // Icon, X and Y offsets and paper gap types are taken from the catalog entry as they
            // are. MaxPrintWidth is set only when printWidth parses, so an empty or non-numeric
            // width leaves the setting's default.
            PrinterSetting printerSetting = new PrinterSetting()
            {
                Icon = printerInfo.imgUrl,
                OffsetX = double.Parse(printerInfo.xSkewing),
                OffsetY = double.Parse(printerInfo.ySkewing),
                PaperGapTypes = GetPaperGapTypes(printerInfo.paperType)
            };
            double maxPrintWidth = 0;
            if (double.TryParse(printerInfo.printWidth, out maxPrintWidth))
            {
                printerSetting.MaxPrintWidth = maxPrintWidth;
            }

            return printerSetting;
        }
        private List<PaperGapType> GetPaperGapTypes(string types)
        {
            // A null list gives null, not an empty list.
            if (types == null)
            {
                return null;
            }
            // Items are not trimmed, so in "2, 3" the second item " 3" falls to the default. "2,9"
            // gives [Black, Through].
            string[] typeArray = types.Split(',');
            List<PaperGapType> results = new List<PaperGapType>();
            foreach (string type in typeArray)
            {
                results.Add(GetPaperGapType(type));
            }
            return results;
        }
        private PaperGapType GetPaperGapType(string type)
        {
            // Any code not listed here, as well as "1", maps to Through.
            switch (type)
            {
                case "1"://空隙纸
                    return PaperGapType.Through;
                case "2":
                    return PaperGapType.Black;
                case "3":
                    return PaperGapType.Red;
                case "4":
                    return PaperGapType.Gray;
                case "5":
                    return PaperGapType.Blue;
                default:
                    return PaperGapType.Through;
            }

        }
        public PrinterSetting GetPrinterSetting(string printerName)
        {
            // Matches case-insensitively over a copy of the catalog, which
            // InitializeUsbPrinterRecognizers refreshes on a background task.
            string tmpName = printerName.ToLower();
            List<PrinterSeriesInfo> seriesList = new List<PrinterSeriesInfo>(PrinterSeriesInfos);
            // The first pass needs an exact model match in any series; the first hit in catalog
            // order wins.
            foreach (PrinterSeriesInfo series in seriesList)
            {
                foreach (PrinterInfo info in series.machineList)
                {
                    if (info.mModel.ToLower() == tmpName)
                    {
                        return GetPrinterSetting(info);
                    }
                }
            }
            // The second pass accepts either name containing the other. For example, "NT60 Pro"
            // has no exact entry but contains the model "NT60", so that entry is returned.
            foreach (PrinterSeriesInfo series in seriesList)
            {
                foreach (PrinterInfo info in series.machineList)
                {
                    if (info.mModel.ToLower().Contains(tmpName) || tmpName.Contains(info.mModel.ToLower()))
                    {
                        return GetPrinterSetting(info);
                    }
                }
            }

            // Null when neither pass finds a match.
            return null;
        }
        public List<PrinterInfo> GetSeriesPrinters(string seriesId)
        {
            // Returns null for a blank ID, an unknown series or a series without a machine list.
            // Otherwise it returns the catalog's own list, not a copy.
            if (string.IsNullOrWhiteSpace(seriesId))
            {
                return null;
            }
            List<PrinterSeriesInfo> seriesList = new List<PrinterSeriesInfo>(PrinterSeriesInfos);
            PrinterSeriesInfo series = seriesList.FirstOrDefault(s => s.id == seriesId);
            if (series == null || series.machineList == null)
            {
                return null;
            }
            return series.machineList;

        }
        /// <summary>
        /// 获取USB打印机识别器
        /// </summary>
        /// <param name="printerInfo"></param>
        /// <returns></returns>
        protected virtual UsbPrinterID GetUsbPrinterID(PrinterInfo printerInfo)
        {
            // Virtual, so a derived view model can change how catalog entries become USB IDs
            // before they are registered.
            return new UsbPrinterID()
            {
                Name = printerInfo.mModel,
                PID = printerInfo.pId,
                VID = printerInfo.vId,
                MsType = printerInfo.mSType
            };
        }

        /// <summary>
        /// 处理打印机移除事件
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="printer">被移除的打印机</param>
        private void _printerManger_PrinterRemoved(object sender, IPrinter printer)
        {
            // InvokeAsync moves the change onto the UI thread, where Printers is bound and also
            // changed by the insert handler.
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                try
                {
                    // Removes every entry with the removed printer's VPath, matching how the
                    // insert handler replaces entries.
                    Printers.Where(p => p.VPath == printer.VPath).ToList().ForEach(
                        p =>
                        {
                            Printers.Remove(p);

                        });
                    // The selection is cleared only when the removed printer has the selected
                    // printer's display name; the first remaining printer then takes its place, or
                    // null when none is left.
                    if (printer.DisplayName == SelectedPrinter?.DisplayName)
                    {
                        SelectedPrinter = null;
                    }
                    // This also fills an empty selection left over from before, not only one
                    // cleared just now.
                    if (SelectedPrinter == null)
                    {
                        IPrinter tmp_printer = Printers.FirstOrDefault();
                        if (tmp_printer != null)
                        {
                            SelectedPrinter = tmp_printer;
                        }
                        else
                        {
                            SelectedPrinter = null;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
            });
        }
        /// <summary>
        /// 打印机管理器插入打印机时的回调函数
        /// </summary>
        /// <param name="sender">事件触发者</param>
        /// <param name="printer">插入的打印机实例</param>
        private void _printerManger_PrinterInserted(object sender, IPrinter printer)
        {
            // Runs on the UI thread for the same reason as the removal handler.
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                try
                {
                    // Drops any entry with the same VPath first, so a printer plugged in again is
                    // listed once with its new object.
                    Printers.Where(p => p.VPath == printer.VPath).ToList().ForEach(
                        p =>
                        {
                            Printers.Remove(p);

                        });

                    // Inserted at its sorted position, and its series is offered for new labels if
                    // the series lists already exist.
                    OnAddPrinter(printer);
                    AddPrinterSeries(printer);

                    // A newly plugged printer becomes the selection unless a USB printer is
                    // already selected, so plugging in a second USB printer keeps the first one
                    // selected.
                    if (!(SelectedPrinter is USBPrinter))
                    {
                        SelectedPrinter = printer;
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
            });
        }

        /// <summary>
        /// The series lists are built once, at their first use; USB printers are reported in the
        /// background, often after that. A printer found later adds its series as the build takes
        /// a listed printer's (modes other than Usb, whose list is a fixed set of series), so the
        /// new-label window offers it.
        /// </summary>
        private void AddPrinterSeries(IPrinter printer)
        {
            lock (_printerSeriesListLock)
            {
                // Returns when the list is not built yet, in Usb mode, for printers without a
                // series type, and for printers not flagged IsNorlenexPrinter while those are
                // hidden.
                if (_printerSeriesList == null || PrintMode == PrintMode.Usb || !printer.SeriesType.HasValue
                    || (!ShowOtherPrintersWhenCreatingLabel && !printer.IsNorlenexPrinter))
                {
                    return;
                }
                PrinterSeries series = PrinterManger.GetPrinterSeries(printer.SeriesType.Value, printer.Name);
                // Contains relies on PrinterSeries equality, the same equality the first build's
                // Distinct uses, so a series is added once.
                if (series == null || _printerSeriesList.Contains(series))
                {
                    return;
                }
                // The flag comes from the printer that brought the series in, since the list
                // filter and sort read it.
                series.IsNorlenexPrinter = printer.IsNorlenexPrinter;
                _printerSeriesList.Add(series);
                // The view-model list grows only if it has been built already; if not, its later
                // build from PrinterSeriesList picks this series up. Series sharing a Name get one
                // view model.
                if (_printerSeriesVMList != null && !_printerSeriesVMList.Exists(p => p.Name == series.Name))
                {
                    _printerSeriesVMList.Add(new PrinterSeriesViewModel(series));
                }
            }
        }

        /// <summary>
        /// 获取或设置当前打印机管理器
        /// </summary>
        /// <value>
        /// 返回类型为 <see cref="IPrinterManager"/> 的打印机管理器实例
        /// </value>
        public IPrinterManager PrinterManger { get; set; }


        /// <summary>
        /// 获取支持的打印机型号列表
        /// </summary>
        /// <returns>打印机型号列表</returns>
        public static List<PrinterSeries> PrinterSeriesList
        {
            get
            {
                // Built once per process from the PrintMode at first access and kept in a static
                // field. Later printer plug/unplug or mode changes do not rebuild it (a printer
                // found later adds its series, AddPrinterSeries). The lock
                // only guards the first build.
                if (_printerSeriesList == null)
                {
                    // 双重检查锁定
                    lock (_printerSeriesListLock)
                    {
                        // GetSupportedPrinterSeriesList reads AppViewModel.Instance, so the first
                        // read must come after construction.
                        if (_printerSeriesList == null)
                        {
                            // 初始化内容
                            _printerSeriesList = GetSupportedPrinterSeriesList(AppViewModel.Instance.PrintMode);
                        }
                    }
                }
                return _printerSeriesList;
            }
        }
        /// <summary>
        /// 获取打印机型号列表视图模型
        /// </summary>
        /// <returns>打印机型号列表视图模型</returns>
        public static List<PrinterSeriesViewModel> PrinterSeriesVMList
        {
            get
            {
                if (_printerSeriesVMList == null)
                {
                    // 双重检查锁定
                    lock (_printerSeriesVMListLock)
                    {
                        if (_printerSeriesVMList == null)
                        {
                            // 初始化内容
                            _printerSeriesVMList = new List<PrinterSeriesViewModel>();
                            // Reading PrinterSeriesList here forces that list to build first.
                            // Series sharing a Name produce one view model, the first in list
                            // order.
                            foreach (PrinterSeries series in PrinterSeriesList)
                            {
                                PrinterSeriesViewModel vm = new PrinterSeriesViewModel(series);
                                if (!_printerSeriesVMList.Exists(p => p.Name == vm.Name))
                                {
                                    _printerSeriesVMList.Add(vm);
                                }
                            }
                        }
                    }
                }
              
                return _printerSeriesVMList;
            }
        }
        /// <summary>
        /// 获取指定打印模式下支持的打印机系列列表
        /// </summary>
        /// <param name="printMode">打印模式</param>
        /// <returns>支持的打印机系列列表</returns>
        private static List<PrinterSeries> GetSupportedPrinterSeriesList(PrintMode printMode)
        {
            List<PrinterSeries> printerSeriesList = new List<PrinterSeries>();
            // AllInPlatform merges the Native and Usb results. Each recursive call already applies
            // the hide-other filter at its end, so the filter below runs again on the merged list
            // without further effect.
            if (printMode == PrintMode.AllInPlatform)
            {
                printerSeriesList.AddRange(GetSupportedPrinterSeriesList(PrintMode.Native));
                printerSeriesList.AddRange(GetSupportedPrinterSeriesList(PrintMode.Usb));
                // Distinct relies on PrinterSeries equality. The sort then puts series with
                // IsNorlenexPrinter first and orders each group by Name. Example: other "A",
                // flagged "C", flagged "B" becomes B, C, A.
                printerSeriesList = printerSeriesList.Distinct().ToList();
                printerSeriesList.Sort((p1, p2) =>
                {
                    if (p1.IsNorlenexPrinter && p2.IsNorlenexPrinter == false)
                    {
                        return -1;
                    }
                    else if (p1.IsNorlenexPrinter == false && p2.IsNorlenexPrinter)
                    {
                        return 1;
                    }
                    return p1.Name.CompareTo(p2.Name);
                });
            }
            else if (printMode == PrintMode.Usb)
            {
                // Usb mode asks the manager for each configured series type with an empty printer
                // name. Removing before adding moves a repeated series to the end instead of
                // listing it twice.
                List<PrinterSeriesType> seriesTypes = GetSupportedPrinterSeriesTypes(printMode);
                foreach (PrinterSeriesType seriesType in seriesTypes)
                {
                    PrinterSeries series = AppViewModel.Instance.PrinterManger.GetPrinterSeries(seriesType, string.Empty);
                    if (series != null)
                    {
                        printerSeriesList.Remove(series);
                        printerSeriesList.Add(series);
                    }
                }
            }
            else
            {
                // Native, Mix and the Native half of AllInPlatform start from the listed printers,
                // and ask the manager directly only when none are listed yet.
                List<IPrinter> printers = new List<IPrinter>(Printers);
                if (printers.Count == 0)
                {
                    printers = AppViewModel.Instance.PrinterManger.GetPrinters();
                }
                // Adds printers found under the driver manager's driver names. One is skipped when
                // a listed printer has the same series type and name, or simply has the same
                // runtime type, because || binds looser than &&; so one listed printer of that
                // class skips it even when the names differ.
                List<IPrinter> dicPrinters = PrinterDriverManager.GetPrintersByNames(PrinterDriverManager.GetNorlenexPrinterDriverNames());
                if (dicPrinters == null)
                {
                    dicPrinters = new List<IPrinter>();
                }
                foreach (IPrinter printer in dicPrinters)
                {
                    if (printers.Any(p => p.SeriesType == printer.SeriesType && p.Name == printer.Name
                    || p.GetType() == printer.GetType()))
                    {
                        continue;
                    }
                    printers.Add(printer);
                }
                foreach (IPrinter printer in printers)
                {

                    PrinterSeries series = AppViewModel.Instance.PrinterManger.GetPrinterSeries(printer.SeriesType.Value, printer.Name);
                    series.IsNorlenexPrinter = printer.IsNorlenexPrinter;
                    // The flag is set before Remove and Add, so when two printers share a series,
                    // the last printer's flag is the one kept.
                    printerSeriesList.Remove(series);
                    printerSeriesList.Add(series);
                }
            }
            // This applies to every print mode after the list is built. When other printers are
            // hidden, only series with IsNorlenexPrinter set remain, which can leave the list
            // empty.
            if (AppViewModel.Instance.ShowOtherPrintersWhenCreatingLabel == false)
            {
                printerSeriesList = printerSeriesList.Where(p => p.IsNorlenexPrinter).ToList();
            }
            return printerSeriesList;
        }
        /// <summary>
        /// 获取支持的打印机类型列表如NT60
        /// </summary>
        /// <returns>打印机类型列表</returns>
        private static List<PrinterSeriesType> GetSupportedPrinterSeriesTypes(PrintMode printMode)
        {
            //如果配置文件中定义了打印机系列，为标签配制器（写标签、更改打印机等），禁用程序默认资源；
            //否则，使用程序默认资源
            if (printMode == PrintMode.Usb)
            {
                List<PrinterSeriesType> printerSeriesList = new List<PrinterSeriesType>();
                // Configured series names are parsed by exact enum name and unknown names are
                // skipped; a list with one valid type name and one misspelled name yields only the
                // valid type.
                List<string> series = AppViewModel.Instance.AppInfo.PrinterSeries;
                if (series != null)
                {
                    foreach (var serie in series)
                    {
                        PrinterSeriesType type;
                        if (Enum.TryParse(serie, out type))
                        {
                            printerSeriesList.Add(type);
                        }
                    }
                }
                // When nothing parses, or nothing is configured, the fixed default set is used.
                if (printerSeriesList.Count == 0)
                {
                    printerSeriesList = new List<PrinterSeriesType>(){
                                PrinterSeriesType.NORLENEX_NT60,PrinterSeriesType.NORLENEX_NT210,PrinterSeriesType.NORLENEX_NT240,PrinterSeriesType.NORLENEX_F360,
                                PrinterSeriesType.NORLENEX_NT30,PrinterSeriesType.NORLENEX_TP80,PrinterSeriesType.NORLENEX_TF980,PrinterSeriesType.NORLENEX_TP98};
                }
                return printerSeriesList;
            }
            if (printMode == PrintMode.Native)
            {
                // Native mode uses the distinct series types of the listed printers, with
                // Driver_UnKnow as the single entry when none has a type.
                List<PrinterSeriesType> printerSeriesList = Printers.Where(p => p.SeriesType.HasValue).Select(p => p.SeriesType.Value).Distinct().ToList();
                if (printerSeriesList.Count == 0)
                {
                    printerSeriesList.Add(PrinterSeriesType.Driver_UnKnow);
                }

                return printerSeriesList;
            }
            // The only caller passes Usb, so this null is not reached from this class.
            return null;
        }

        /// <summary>
        /// 刷新打印机列表
        /// </summary>
        public ICommand RefreshPrintersCommand
        {
            get
            {
                // A new command is created on every read; it runs RefreshPrinters on the invoking
                // thread under the refresh lock.
                return new RelayCommand(RefreshPrinters);
            }
        }
        /// <summary>
        /// 打印机列表
        /// </summary>
        public static ObservableCollection<IPrinter> Printers { get; private set; }

        /// <summary>
        /// Like Printers, these are static and replaced by each construction. Adding to
        /// NetTubeMarkingPrinters registers the series and selects the printer, through the handler
        /// hooked in Initialize.
        /// </summary>
        public static ObservableCollection<IPrinter> TubeMarkingPrinters { get; private set; }
        public static ObservableCollection<IPrinter> NetTubeMarkingPrinters { get; private set; }
        /// <summary>
        /// 刷新打印机列表
        /// </summary>
        public void RefreshPrinters()
        {
            lock (_refreshPrintersLock)
            {
                try
                {
                    // The same order as OnAddPrinter and the series sort: printers flagged
                    // IsNorlenexPrinter first, then each group by Name.
                    IComparer<IPrinter> comparer = Comparer<IPrinter>.Create((p1, p2) =>
                    {
                        if (p1.IsNorlenexPrinter && p2.IsNorlenexPrinter == false)
                        {
                            return -1;
                        }
                        else if (p1.IsNorlenexPrinter == false && p2.IsNorlenexPrinter)
                        {
                            return 1;
                        }
                        return p1.Name.CompareTo(p2.Name);
                    });
                    //删除不存在的打印机
                    List<IPrinter> tmpPrinters = new List<IPrinter>(Printers);
                    tmpPrinters.Sort(comparer);
                    // Matching is by DisplayName. A listed printer whose display name the manager
                    // no longer reports is removed, and a reported printer with a new display name
                    // is inserted at its sorted position through OnAddPrinter. Example: listed A
                    // and B, reported B and C, gives remove A and add C.
                    List<IPrinter> pInfos = PrinterManger.GetPrinters();

                    List<IPrinter> removeIPrinters = new List<IPrinter>();
                    foreach (IPrinter printer in tmpPrinters)
                    {
                        if (pInfos.Exists(p => printer.DisplayName == p.DisplayName) == false)
                        {
                            removeIPrinters.Add(printer);
                        }
                    }

                    //增加打印机
                    List<IPrinter> newIPrinters = new List<IPrinter>();
                    foreach (IPrinter printer in pInfos)
                    {
                        if (tmpPrinters.Exists(p => printer.DisplayName == p.DisplayName) == false)
                        {
                            newIPrinters.Add(printer);
                        }
                    }
                    foreach (IPrinter printer in removeIPrinters)
                    {
                        Printers.Remove(printer);
                    }
                    foreach (IPrinter printer in newIPrinters)
                    {
                        OnAddPrinter(printer);
                    }
                    // Only an empty selection is filled; an existing selection is left as it is.
                    if (SelectedPrinter == null)
                    {
                        SelectedPrinter = Printers.FirstOrDefault();
                    }

                    //管材

                    List<IPrinter> tmpMarkingPrinters = new List<IPrinter>(TubeMarkingPrinters);
                    tmpMarkingPrinters.Sort(comparer);
                    List<IPrinter> markingpInfos = PrinterManger.GetPrinters();

                    List<IPrinter> removeMarkIPrinters = new List<IPrinter>();
                    foreach (IPrinter printer in tmpMarkingPrinters)
                    {
                        if (markingpInfos.Exists(p => printer.DisplayName == p.DisplayName) == false)
                        {
                            removeMarkIPrinters.Add(printer);
                        }
                    }

                    foreach (IPrinter printer in removeMarkIPrinters)
                    {
                        TubeMarkingPrinters.Remove(printer);
                    }
                    if (SelectedTubeMarkingPrinter == null)
                    {
                        SelectedTubeMarkingPrinter = TubeMarkingPrinters.FirstOrDefault();
                    }

                    List<IPrinter> tmpMarkingNetPrinters = new List<IPrinter>(NetTubeMarkingPrinters);
                    tmpMarkingNetPrinters.Sort(comparer);
                    List<IPrinter> markingNetpInfos = PrinterManger.GetPrinters();

                    List<IPrinter> removeMarkNetIPrinters = new List<IPrinter>();
                    foreach (IPrinter printer in tmpMarkingNetPrinters)
                    {
                        if (markingNetpInfos.Exists(p => printer.DisplayName == p.DisplayName) == false)
                        {
                            removeMarkNetIPrinters.Add(printer);
                        }
                    }

                    foreach (IPrinter printer in removeMarkNetIPrinters)
                    {
                        TubeMarkingPrinters.Remove(printer);
                    }
                    // The network tube-marking selection falls back to the first entry of
                    // NetTubeMarkingPrinters only when it is empty.
                    if (SelectedTubeMarkingNetPrinter == null)
                    {
                        SelectedTubeMarkingNetPrinter = NetTubeMarkingPrinters.FirstOrDefault();
                    }
                }
                catch (System.Exception ex)
                {
                    // Any failure is logged; the lock is released when the lock block exits.
                    Log.Error($"Error:{ex}");
                }

            }
        }
        private void OnAddPrinter(IPrinter printer)
        {
            // Finds the slot by sorting a copy that includes the new printer and taking its index.
            // This is the right slot while Printers is sorted, which each insertion through here
            // keeps. Example: Printers [A flagged, C] plus B gives A, B, C, so index 1.
            List<IPrinter> tmpPrinters = new List<IPrinter>(Printers);
            tmpPrinters.Add(printer);
            tmpPrinters.Sort((p1, p2) =>
            {
                if (p1.IsNorlenexPrinter && p2.IsNorlenexPrinter == false)
                {
                    return -1;
                }
                else if (p1.IsNorlenexPrinter == false && p2.IsNorlenexPrinter)
                {
                    return 1;
                }
                return p1.Name.CompareTo(p2.Name);
            });
            int index = tmpPrinters.IndexOf(printer);
            Printers.Insert(index, printer);
        }
        /// <summary>
        /// 当前选择的打印机
        /// </summary>
        public IPrinter SelectedPrinter
        {
            get { return _printer; }
            set
            {

                // Settings receives the display name only for a non-null printer, so clearing the
                // selection keeps the last saved name. The editing paragraph, when there is one,
                // is notified after the change is raised.
                if (_printer != value)
                {
                    _printer = value;

                    if (_printer != null)
                    {
                        Settings.SelecterPrinter = _printer.DisplayName;
                    }
                    OnPropertyChanged("SelectedPrinter");
                    if (EditingParagraph != null)
                    {
                        EditingParagraph.NotifySelectedPrinterChanged();
                    }
                }
            }
        }

        public IPrinter SelectedTubeMarkingPrinter
        {
            get { return _tubeMarkingPrinter; }
            set
            {

                // Same pattern as SelectedPrinter, stored in Settings.SelectedTubeMarkingPrinter.
                if (_tubeMarkingPrinter != value)
                {
                    _tubeMarkingPrinter = value;

                    if (_tubeMarkingPrinter != null)
                    {
                        Settings.SelectedTubeMarkingPrinter = _tubeMarkingPrinter.DisplayName;
                    }
                    OnPropertyChanged("SelectedTubeMarkingPrinter");
                    if (EditingParagraph != null)
                    {
                        EditingParagraph.NotifySelectedPrinterChanged();
                    }
                }
            }
        }
        public IPrinter SelectedTubeMarkingNetPrinter
        {
            get { return _tubeMarkingNetPrinter; }
            set
            {

                // Same pattern again, stored in Settings.SelectedTubeMarkingNetPrinter.
                if (_tubeMarkingNetPrinter != value)
                {
                    _tubeMarkingNetPrinter = value;

                    if (_tubeMarkingNetPrinter != null)
                    {
                        Settings.SelectedTubeMarkingNetPrinter = _tubeMarkingNetPrinter.DisplayName;
                    }
                    OnPropertyChanged("SelectedTubeMarkingNetPrinter");

                    if (EditingParagraph != null)
                    {
                        EditingParagraph.NotifySelectedPrinterChanged();
                    }
                }
            }
        }
        /// <summary>
        /// 设置要打开的标签的打印机序列，使实际的打印机限制在打印序列可以打印的范围内
        /// 当标签打开时设置，关闭时重置为null
        /// </summary>
        public string CurrentPrinterSeries
        {
            get { return _currentPrinterSeries; }
            set
            {
                if (_currentPrinterSeries != value)
                {
                    _currentPrinterSeries = value;
                    OnPropertyChanged("CurrentPrinterSeries");
                }
            }
        }

        /// <summary>
        /// 当前选择的标签
        /// </summary>
        public LabelViewModel EditingLabel
        {
            get { return _editingLabel; }
            set
            {

                if (_editingLabel != value)
                {
                    // Every handler is detached from the old label first. On the new label each is
                    // removed before it is added, so a label selected again never receives
                    // duplicate handlers.
                    LabelViewModel oldLabel = _editingLabel;
                    if (oldLabel != null)
                    {
                        oldLabel.SelectedElements.CollectionChanged -= SelectedElements_CollectionChanged;
                        oldLabel.PropertyChanged -= _editingLabel_PropertyChanged;
                        oldLabel.Operations.CollectionChanged -= Operations_CollectionChanged;
                        oldLabel.CanceledOperations.CollectionChanged -= CanceledOperations_CollectionChanged;
                        oldLabel.SelectedParagraphChanged -= _editingLabel_SelectedParagraphChanged;
                        // For labels flagged IsTubeMarkingSeries or IsUsbNetTF980Series, the
                        // paragraph-change handler is called with the old paragraph and null. This
                        // detaches the paragraph-level subscriptions that were attached when the
                        // label was selected.
                        if (oldLabel.IsTubeMarkingSeries || oldLabel.IsUsbNetTF980Series)
                        {
                            var e = new CustomPropertyChangedEventArgs
                            {
                                OldValue = oldLabel.SelectedParagraph,
                                NewValue = null,
                                PropertyName = "SelectedParagraph"
                            };
                            _editingLabel_SelectedParagraphChanged(this, e);
                        }
                    }
                    _editingLabel = value;

                    if (_editingLabel != null)
                    {
                        _editingLabel.SelectedElements.CollectionChanged -= SelectedElements_CollectionChanged;
                        _editingLabel.SelectedElements.CollectionChanged += SelectedElements_CollectionChanged;
                        _editingLabel.PropertyChanged -= _editingLabel_PropertyChanged;
                        _editingLabel.PropertyChanged += _editingLabel_PropertyChanged;
                        _editingLabel.Operations.CollectionChanged -= Operations_CollectionChanged;
                        _editingLabel.Operations.CollectionChanged += Operations_CollectionChanged;
                        _editingLabel.CanceledOperations.CollectionChanged -= CanceledOperations_CollectionChanged;
                        _editingLabel.CanceledOperations.CollectionChanged += CanceledOperations_CollectionChanged;
                        _editingLabel.SelectedParagraphChanged -= _editingLabel_SelectedParagraphChanged;
                        _editingLabel.SelectedParagraphChanged += _editingLabel_SelectedParagraphChanged;
                        // The mirror step for the new label: it calls the handler with null and
                        // the current SelectedParagraph, so that paragraph's collections notify
                        // this object.
                        if (_editingLabel.IsTubeMarkingSeries || _editingLabel.IsUsbNetTF980Series)
                        {
                            var e = new CustomPropertyChangedEventArgs
                            {
                                OldValue = null,
                                NewValue = _editingLabel.SelectedParagraph,
                                PropertyName = "SelectedParagraph"
                            };
                            _editingLabel_SelectedParagraphChanged(this, e);
                        }
                    }
                    // All derived states are raised together, since each getter reads
                    // EditingParagraph, which depends on the new label.
                    OnPropertyChanged("EditingLabel");
                    OnPropertyChanged("IsLabelSelected");
                    OnPropertyChanged("IsTextElementSelected");
                    OnPropertyChanged("CanSeparate");
                    OnPropertyChanged("CanCombine");
                    OnPropertyChanged("CanAntiWhite");
                    OnPropertyChanged("HasElementSelected");
                    OnPropertyChanged("MoreThanOneElementSelected");
                    OnPropertyChanged("MoreThanTwoElementSelected");
                    OnPropertyChanged("CanUndo");
                    OnPropertyChanged("CanRedo");
                    OnPropertyChanged("IsMutilColorPrintEnabled");
                    OnPropertyChanged("IsElementFlipEnabled");
                    OnPropertyChanged("EditingParagraph");
                }
            }
        }

        private void _editingLabel_SelectedParagraphChanged(object sender, CustomPropertyChangedEventArgs e)
        {
            try
            {
                // The values are cast with as, so a value that is not a paragraph counts as none.
                ParagraphViewModel oldParagraph = e.OldValue as ParagraphViewModel;
                ParagraphViewModel NewParagraph = e.NewValue as ParagraphViewModel;
                // Events whose old and new paragraph are the same reference are ignored. Otherwise
                // the same four subscriptions move from the old paragraph to the new one, and the
                // full property set is raised.
                if (oldParagraph != NewParagraph)
                {
                    if (oldParagraph != null)
                    {
                        oldParagraph.SelectedElements.CollectionChanged -= SelectedElements_CollectionChanged;
                        oldParagraph.PropertyChanged -= _editingLabel_PropertyChanged;
                        oldParagraph.Operations.CollectionChanged -= Operations_CollectionChanged;
                        oldParagraph.CanceledOperations.CollectionChanged -= CanceledOperations_CollectionChanged;
                    }
                    if (NewParagraph != null)
                    {
                        NewParagraph.SelectedElements.CollectionChanged -= SelectedElements_CollectionChanged;
                        NewParagraph.SelectedElements.CollectionChanged += SelectedElements_CollectionChanged;
                        NewParagraph.PropertyChanged -= _editingLabel_PropertyChanged;
                        NewParagraph.PropertyChanged += _editingLabel_PropertyChanged;
                        NewParagraph.Operations.CollectionChanged -= Operations_CollectionChanged;
                        NewParagraph.Operations.CollectionChanged += Operations_CollectionChanged;
                        NewParagraph.CanceledOperations.CollectionChanged -= CanceledOperations_CollectionChanged;
                        NewParagraph.CanceledOperations.CollectionChanged += CanceledOperations_CollectionChanged;
                    }
                    OnPropertyChanged("EditingLabel");
                    OnPropertyChanged("IsLabelSelected");
                    OnPropertyChanged("IsTextElementSelected");
                    OnPropertyChanged("CanSeparate");
                    OnPropertyChanged("CanCombine");
                    OnPropertyChanged("CanAntiWhite");
                    OnPropertyChanged("HasElementSelected");
                    OnPropertyChanged("MoreThanOneElementSelected");
                    OnPropertyChanged("MoreThanTwoElementSelected");
                    OnPropertyChanged("CanUndo");
                    OnPropertyChanged("CanRedo");
                    OnPropertyChanged("IsMutilColorPrintEnabled");
                    OnPropertyChanged("IsElementFlipEnabled");
                    OnPropertyChanged("EditingParagraph");
                }
            }
            catch (System.Exception ex)
            {
                Log.Error($"Error:{ex}");
            }

        }

        public LabelViewModel EditingParagraph
        {
            get
            {
                // Null whenever no label is being edited; the selection and command getters below
                // check it before use.
                return EditingLabel?.EditingParagraph;
            }
        }
        /// <summary>
        /// Selection changes affect only the selection-dependent states; CanUndo and CanRedo are
        /// left alone.
        /// </summary>
        private void SelectedElements_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("IsTextElementSelected");
            OnPropertyChanged("HasElementSelected");
            OnPropertyChanged("MoreThanOneElementSelected");
            OnPropertyChanged("MoreThanTwoElementSelected");
            OnPropertyChanged("CanAntiWhite");

            OnPropertyChanged("CanSeparate");
            OnPropertyChanged("CanCombine");
            OnPropertyChanged("IsElementFlipEnabled");
        }
        private void _editingLabel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Of all property changes on the label or paragraph, only SelectedObj matters, for the
            // text and reverse-colour states.
            if (e.PropertyName == "SelectedObj")
            {
                OnPropertyChanged("IsTextElementSelected");
                OnPropertyChanged("CanAntiWhite");
            }
        }
        private void Operations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Both the undo and redo stacks feed both states, so a change to either stack raises
            // both.
            OnPropertyChanged("CanUndo");
            OnPropertyChanged("CanRedo");
        }
        private void CanceledOperations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("CanUndo");
            OnPropertyChanged("CanRedo");
        }
        /// <summary>
        /// 编辑命令
        /// </summary>
        public ICommand EditCommand
        {
            get { return new RelayCommand<string>(Edit); }
        }
        /// <summary>
        /// 编辑
        /// </summary>
        /// <param name="arg"></param>
        public void Edit(string arg)
        {
            // Forwards to the editing paragraph and does nothing when no label is being edited.
            if (EditingParagraph != null)
            {
                EditingParagraph.Edit(arg);
            }
        }

        /// <summary>
        /// 显示标签命令
        /// </summary>
        public static ICommand ShowLabelCommand
        {
            get { return new RelayCommand<ITabItemViewModel>(ShowLabel); }
        }
        private static void ShowLabel(ITabItemViewModel label)
        {
            if (label == null)
            {
                return; 
            }

            int labelIndex = AppViewModel.Instance.TabItems.IndexOf(label);
            // The target slot is 1 when the home page is first, 0 for the home page itself, and 0
            // otherwise. Example: tabs [Home, L1, L2] and showing L2 at index 2 moves it to 1,
            // giving [Home, L2, L1]; a label not in TabItems is inserted at the slot.
            int homeIndex = 0;
            if (AppViewModel.Instance.TabItems.FirstOrDefault() is HomeViewModel)
            {
                homeIndex = 1;
                if (label is HomeViewModel)
                {
                    homeIndex = 0;
                }
            }
            if (labelIndex < 0)
            {
                AppViewModel.Instance.TabItems.Insert(homeIndex, label);
            }
            else if (labelIndex != homeIndex)
            {
                AppViewModel.Instance.TabItems.Move(labelIndex, homeIndex);
            }

            // First selection pass: set tab IsSelected and AppViewModel.SelectedItem. If the header is still
            // laid out inside the same batch as Move/Insert, visuals can stay unselected until e.g. resize.
            // Second pass on UI thread after Loaded so TabControl containers have applied bindings.
            ForceSelectTabItem(label);
            Dispatcher.UIThread.Post(() => { ForceSelectTabItem(label); }, DispatcherPriority.Loaded);
        }

        private static void ForceSelectTabItem(ITabItemViewModel label)
        {
            // Returns when the tab has left TabItems by the time the posted second pass runs.
            if (label == null || !AppViewModel.Instance.TabItems.Contains(label))
            {
                return;
            }

            // Clears IsSelected on every other tab, so one tab is flagged. The target and
            // SelectedItem are then set only where they differ, which keeps the second pass from
            // raising changes again.
            foreach (ITabItemViewModel item in AppViewModel.Instance.TabItems)
            {
                if (item != label && item.IsSelected)
                {
                    item.IsSelected = false;
                }
            }

            if (label.IsSelected == false)
            {
                label.IsSelected = true;
            }

            if (AppViewModel.Instance.SelectedItem != label)
            {
                AppViewModel.Instance.SelectedItem = label;
            }
        }

        /// <summary>
        /// 画图命令
        /// </summary>
        public static ICommand DrawImageCommand
        {
            get { return new RelayCommand<string>(DrawImage); }
        }
        /// <summary>
        /// 画图
        /// </summary>
        /// <param name="filePath"></param>
        public static void DrawImage(string filePath)
        {
            // Forwards the image path to the editing paragraph and does nothing when no label is
            // being edited.
            if (AppViewModel.Instance.EditingParagraph != null)
            {
                AppViewModel.Instance.EditingParagraph.DrawImage(filePath);
            }
        }
        /// <summary>
        /// 获取或设置当前应用程序的版本号
        /// </summary>
        /// <value> 返回类型为 <see cref="string"/> 的当前版本号 </value>
        public string CurrentVersion
        {
            get
            {
                // Computed on the first read and cached. A blank result is computed again on every
                // later read.
                if (string.IsNullOrWhiteSpace(_currentVesion))
                {
                    _currentVesion = GetCurrentVersion();
                }
                return _currentVesion;
            }
            set
            {
                if (_currentVesion != value)
                {
                    _currentVesion = value;
                    OnPropertyChanged("CurrentVersion");
                }
            }
        }

        /// <summary>
        /// 检查更新命令
        /// </summary>
        public ICommand CheckUpdateCommand
        {
            get
            {
                return new RelayCommand(CheckUpdate);
            }
        }
        /// <summary>
        /// 检查更新
        /// </summary>
        private async void CheckUpdate()
        {
            try
            {
                // AppManager downloads the remote version file ({RemoteAppInfoDirectory}AppInfo.json)
                // and compares it with UpdaterV8/AppInfo.json, off the UI thread.
                var manager = new Norlenex.Update.AppManager();
                // Task.Run keeps the version check off the UI thread.
                bool isNeedUpdate = await Task.Run(manager.IsNeedUpdate);
                if (isNeedUpdate)
                {
                    // Yes starts the external updater; No does nothing more.
                    var result = await CustomMessageBox.ShowAsync(ResourceUtil.GetString("Updater.NeedUpdateTip"), ResourceUtil.GetString("MessageBox.Tip"), ButtonEnum.YesNo);
                    if (result == ButtonResult.Yes)
                    {
                        Norlenex.Update.AppManager.StartUpdater();
                    }
                }
                else
                {
                    await CustomMessageBox.ShowAsync(ResourceUtil.GetString("Updater.NoNeedUpdateTip"), ResourceUtil.GetString("MessageBox.Tip"));
                }
            }
            catch (Exception ex)
            {
                // Any failure, in the check or in the message boxes, is only logged.
                Log.Error($"Error:{ex}");
            }
        }
        /// <summary>
        /// 从本地版本信息获取当前版本号
        /// </summary>
        /// <returns>返回本地版本信息中的版本号字符串</returns>
        private string GetCurrentVersionFromLocalVersionInfo()
        {
            try
            {
                // UpdaterV8/AppInfo.json, the version the update check compares; its name reads
                // "Norlenex V 3.1.5" and the number follows the 11-character prefix, as the web
                // API's version checks read it.
                return Norlenex.Update.AppManager.GetLocalAppInfo()?.VersionName?.Substring(11) ?? string.Empty;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
                return string.Empty;
            }
        }

        /// <summary>
        /// 从程序集中获取当前版本信息
        /// </summary>
        /// <returns>返回当前程序集中的版本号字符串</returns>
        private string GetCurrentVersionFromAssembly()
        {
            try
            {
                // Tries, in order: the executable's file version, then the informational version,
                // then the assembly version.
                string processPath = Environment.ProcessPath;
                if (!string.IsNullOrEmpty(processPath) && File.Exists(processPath))
                {
                    string fileVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(processPath).FileVersion;
                    if (!string.IsNullOrWhiteSpace(fileVersion))
                    {
                        return fileVersion;
                    }
                }

                Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                var informationalVersion = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
                if (!string.IsNullOrWhiteSpace(informationalVersion))
                {
                    // Drops build metadata after '+', so "1.2.3+abc" becomes "1.2.3".
                    var plusSignIndex = informationalVersion.IndexOf('+');
                    return plusSignIndex >= 0 ? informationalVersion.Substring(0, plusSignIndex) : informationalVersion;
                }

                Version version = assembly.GetName().Version;
                // Empty when the assembly has no version, the same result as the catch gives.
                return version?.ToString() ?? string.Empty;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
                return string.Empty;
            }
        }
        /// <summary>
        /// 获取当前版本
        /// </summary>
        public string GetCurrentVersion()
        {
            // The version file shared with the updater takes priority, and the assembly is used
            // only when that file yields nothing.
            string version = GetCurrentVersionFromLocalVersionInfo();
            if (string.IsNullOrWhiteSpace(version))
            {
                return GetCurrentVersionFromAssembly();
            }
            return version;
        }

        /// <summary>
        /// 打开官网命令
        /// </summary>
        public ICommand OfficialWebCommand
        {
            get
            {
                return new RelayCommand(OfficialWeb);
            }
        }
        /// <summary>
        /// 打开官网
        /// </summary>
        private void OfficialWeb()
        {
            try
            {
                // The link depends on the current language code; a failure to open the browser is
                // only logged.
                WebUtil.OpenUrlInDefaultBrowser(LinkHelper.GetLinkOfOfficialWeb(Settings.Language.Code));
            }
            catch (System.Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }
        /// <summary>
        /// 帮助命令
        /// </summary>
        public ICommand HelpCommand
        {
            get
            {
                return new RelayCommand(Help);
            }
        }
        /// <summary>
        /// 帮助
        /// </summary>
        private void Help()
        {
            try
            {
                // Same pattern as OfficialWeb, with the help link.
                WebUtil.OpenUrlInDefaultBrowser(LinkHelper.GetLinkOfHelp(Settings.Language.Code));
            }
            catch (System.Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }
        /// <summary>
        /// 教程命令
        /// </summary>
        public ICommand TutorialCommand
        {
            get
            {
                return new RelayCommand(Tutorial);
            }
        }
        /// <summary>
        /// 教程
        /// </summary>
        private void Tutorial()
        {
            try
            {
                // Same pattern again, with the tutorial link.
                WebUtil.OpenUrlInDefaultBrowser(LinkHelper.GetLinkOfTutorial(Settings.Language.Code));
            }
            catch (System.Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }
        /// <summary>
        /// 获取设置视图模型
        /// </summary>
        public SettingsViewModel Settings { get; private set; }
        /// <summary>
        /// 语言设置命令
        /// </summary>
        public static ICommand UpdateLanguageCommand
        {
            get { return new RelayCommand<Language>(UpdateLanguage); }
        }
        /// <summary>
        /// 语言设置
        /// </summary>
        /// <param name="language"></param>
        public static void UpdateLanguage(Language language)
        {
            // The language is stored first, so handlers of the AppInfo change and of
            // LanguageChanged see the new language. The template list getters notice the new
            // language ID on their next read.
            AppViewModel.Instance.Settings.Language = language;
            try
            {
                AppViewModel.Instance.OnPropertyChanged("AppInfo");
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
            if (AppViewModel.Instance.LanguageChanged != null)
            {
                //全局使用的控件与控件的本地化字符都更新一次
                AppViewModel.Instance.LanguageChanged(AppViewModel.Instance, new EventArgs());
            }
        }
        /// <summary>
        /// 声明语言设置事件
        /// </summary>
        public event EventHandler LanguageChanged;
        /// <summary>
        /// 更新主题命令
        /// </summary>
        public static ICommand UpdateThemeCommand
        {
            get { return new RelayCommand<bool>(UpdateTheme); }
        }
        /// <summary>
        /// 更新主题
        /// </summary>
        public static void UpdateTheme(bool isNight)
        {
            // true selects the dark theme and false the light one. ThemeChanged is raised on each
            // call, whether or not the theme differed.
            AppViewModel.Instance.Settings.Theme = isNight == true ? ThemeManager.Dark : ThemeManager.Light;
            AppViewModel.Instance.RaiseThemeChanged();
        }
        /// <summary>
        /// 界面主题修改后的触发的事件
        /// </summary>
        public event EventHandler ThemeChanged;

        /// <summary>
        /// 触发主题变更事件
        /// </summary>
        public void RaiseThemeChanged() => ThemeChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// 通过文件加载标签数据
        /// </summary>
        /// <param name="filePath"></param>
        public LabelViewModel GetLabelViewModelFromFile(string filePath, bool isRename = false,bool needLatest = true)
        {
            try
            {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(filePath);

                // Reads the file content synchronously on the calling thread; blank content gives
                // null.
                string content = FileManagerViewModel.Instance.ReadFile(filePath, needLatest);
                if (string.IsNullOrWhiteSpace(content))
                {
                    return null;
                }
                Template template = JsonUtil.Deserialize<Template>(content);
                bool isOldTemplate = false;
                // An old template is upgraded in place, and the flag tells ToLabelInfo that it was
                // upgraded.
                if (TemplateUpgrade.isNeedUpgrade(template))
                {
                    isOldTemplate = true;
                    TemplateUpgrade.Upgrade(template);
                }
                template.FilePath = filePath;
                LabelInfo info = TemplateConvert.ToLabelInfo(template, isOldTemplate);
                if (info == null)
                {
                    return null;
                }
                // The name comes from the file, without its extension, and replaces the stored
                // name; for example, "Box.ext" gives "Box".
                info.Name = fileInfo.Name.Substring(0, fileInfo.Name.Length - fileInfo.Extension.Length);
                // A template that is not in the current user's private list has its id and the
                // label's Guid emptied.
                SimpleTemplateInfo dataInfo = PrivateTemplateList.TryGetInfo(template);
                bool isChanged = false;
                if (dataInfo == null)
                {
                    template.id = string.Empty;
                    info.Guid = string.Empty;
                }
                // A freshly loaded label starts unchanged, at scale 1 and editable.
                LabelViewModel labelViewModel = new LabelViewModel(info, dataInfo)
                {
                    FilePath = filePath,
                    IsChanged = isChanged,
                    LayoutScale = 1,
                    IsReadOnly = false
                };

                return labelViewModel;
            }
            catch (System.Exception ex)
            {
                Log.Error($"Error:{ex}");
                return null;
            }
        }

        /// <summary>
        /// 仅加载待打开的标签数据（不进入已打开列表），供从模板渲染生成缩略图：勿调用 <see cref="AddLabel"/>，否则会出现多个标签页。
        /// </summary>
        public LabelViewModel GetLabelViewModelForOpen(string filePath, bool isRename = false, bool needLatest = true)
        {
            try
            {
                // Always reads and converts the file first. When that exact path string is already
                // open (no normalization, unlike OpenLabelAsync), the open tab is flagged selected
                // and returned in place of the new one.
                var label = GetLabelViewModelFromFile(filePath, isRename, needLatest);
                if (label == null)
                {
                    return null;
                }

                var existLabel = GetOpenedLabels().FirstOrDefault(l => l.FilePath == filePath);
                if (existLabel != null)
                {
                    existLabel.IsSelected = true;
                    label = existLabel;
                }

                return label;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex},{filePath}");
                return null;
            }
        }

        /// <summary>
        /// 加载标签信息
        /// </summary>
        /// <param name="filePath"></param>
        public void OpenLabel(string filePath, bool isRename = false)
        {
             // The task is discarded; OpenLabelAsync catches and logs its own exceptions.
             _ = OpenLabelAsync(filePath, isRename);
        }

        private static string NormalizePath(string path)
        {
            try
            {
                // Trims whitespace, then a leading byte-order mark, then surrounding double
                // quotes, and resolves the result to an absolute path; " \"C:\\Labels\\x.ext\" "
                // becomes C:\Labels\x.ext. Any failure returns the input unchanged.
                return System.IO.Path.GetFullPath(path.Trim().TrimStart('\uFEFF').Trim('\"'));
            }
            catch
            {
                return path;
            }
        }

        /// <summary>
        /// Opens a label file on a background thread, then switches to UI to create the editor (reduces disk stall on UI).
        /// </summary>
        public async Task OpenLabelAsync(string filePath, bool isRename = false)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    return;
                }

                string fullPath;
                try
                {
                    // fullPath is used to read the file and as the label's FilePath, while the
                    // normalized form is used only for comparison and the open key.
                    fullPath = System.IO.Path.GetFullPath(filePath);
                }
                catch
                {
                    fullPath = filePath;
                }

                var normalized = NormalizePath(fullPath);
                // Compares against each open label's normalized path, ignoring case, so the same
                // file reached through a relative path or other casing selects the existing tab.
                var existing = GetOpenedLabels().FirstOrDefault(l =>
                    !string.IsNullOrEmpty(l.FilePath) && string.Equals(NormalizePath(l.FilePath), normalized, StringComparison.OrdinalIgnoreCase));
                if (existing != null)
                {
                    SelectedItem = existing;
                    existing.IsSelected = true;
                    return;
                }

                string openKey = "file:" + normalized;
                // Another open of the same file that is still in progress holds this key, so this
                // call returns without opening.
                if (!_labelOpenCoordinator.TryBegin(openKey))
                {
                    return;
                }

                try
                {
                    // Shows the loading state; the finally block clears it on every path out of
                    // this block.
                    IsOpeningLabel = true;

                    // Let the UI thread paint loading overlay + current shell before we start heavy I/O / assets.
                    await Dispatcher.UIThread.InvokeAsync(() => { }, DispatcherPriority.Loaded);

                    Template template = null;
                    bool isOldTemplate = false;
                    // The read, deserialization and upgrade run on the thread pool and report back
                    // through the captured locals. ConfigureAwait(true) resumes on the calling
                    // context for the conversion.
                    await Task.Run(() =>
                    {
                        var content = FileManagerViewModel.Instance.ReadFile(fullPath, needLatest: true);
                        if (string.IsNullOrWhiteSpace(content))
                        {
                            return;
                        }
                        template = JsonUtil.Deserialize<Template>(content);
                        if (template == null)
                        {
                            return;
                        }
                        if (TemplateUpgrade.isNeedUpgrade(template))
                        {
                            isOldTemplate = true;
                            TemplateUpgrade.Upgrade(template);
                        }
                        template.FilePath = fullPath;
                    }).ConfigureAwait(true);

                    // Blank content or a failed deserialization ends quietly; the finally block
                    // still clears the flag and releases the key.
                    if (template == null)
                    {
                        return;
                    }

                    // Give the file content pipeline one more batch before asset resolution on the UI thread.
                    await Dispatcher.UIThread.InvokeAsync(() => { }, DispatcherPriority.Render);
                    // Yield once after awaiting off-thread work so onscreen paint is not starved in tight message loops.
                    await Task.Delay(48).ConfigureAwait(true);

                    var fileInfo = new System.IO.FileInfo(fullPath);
                    LabelInfo info = TemplateConvert.ToLabelInfo(template, isOldTemplate);
                    if (info == null)
                    {
                        return;
                    }
                    // As in the synchronous loader, the file name without its extension becomes
                    // the label name, and an unknown template loses its id and Guid.
                    info.Name = fileInfo.Name.Substring(0, fileInfo.Name.Length - fileInfo.Extension.Length);
                    var dataInfo = PrivateTemplateList.TryGetInfo(template);
                    var isChanged = false;
                    if (dataInfo == null)
                    {
                        template.id = string.Empty;
                        info.Guid = string.Empty;
                    }

                    // Checked again after the awaits, because code that does not use the open key,
                    // such as AddLabel, can add a label for this file in the meantime.
                    var existingAfterRead = GetOpenedLabels().FirstOrDefault(l =>
                        !string.IsNullOrEmpty(l.FilePath) && string.Equals(NormalizePath(l.FilePath), normalized, StringComparison.OrdinalIgnoreCase));
                    if (existingAfterRead != null)
                    {
                        SelectedItem = existingAfterRead;
                        existingAfterRead.IsSelected = true;
                        return;
                    }

                    var labelViewModel = new LabelViewModel(info, dataInfo)
                    {
                        FilePath = fullPath,
                        IsChanged = isChanged,
                        LayoutScale = 1,
                        IsReadOnly = false
                    };
                    // With isRename, a blank or clashing title is replaced by a default title
                    // before the tab is inserted and selected.
                    AddLabel(labelViewModel, isRename);
                }
                finally
                {
                    IsOpeningLabel = false;
                    // Released in finally, so a failed open does not leave the key held.
                    _labelOpenCoordinator.End(openKey);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex},{filePath}");
                IsOpeningLabel = false;
            }
        }
        /// <summary>
        /// 当前是否选择了文本元素
        /// </summary>
        public bool IsTextElementSelected
        {
            get
            {
                //仅类型为字符、表格、ITextElementViewModelCollection可用
                return HasElementSelected && (EditingParagraph.SelectedElements.ContainsTextElement()
                            || EditingParagraph.SelectedObj is SelectedCellsViewModel
                            || EditingParagraph.SelectedObj is TextElementViewModel
                            || EditingParagraph.SelectedObj is ITextElementViewModelCollection);
            }
        }

        /// <summary>
        /// 是否可以反白
        /// </summary>
        public bool CanAntiWhite
        {
            get
            {
                if (HasElementSelected)
                {
                    // Walks a copy of the selection and returns true at the first element that can
                    // be reversed.
                    List<DocumentElementViewModel> list = EditingParagraph.SelectedElements.ToList();
                    foreach (DocumentElementViewModel doc in list)
                    {
                        if (doc.CanAntiWhite())
                        {
                            return true;
                        }
                    }
                    return false;
                }
                return false;
            }
        }
        /// <summary>
        /// 是否可以组合
        /// </summary>
        public bool CanCombine
        {
            get
            {
                // Needs two or more selected elements and a printer series with combination
                // enabled; a null series disables it.
                if (EditingParagraph != null && EditingParagraph.SelectedElements.Count > 1
                    && EditingParagraph.PrinterSeries != null && EditingParagraph.PrinterSeries.IsCombinationEnabled)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// 是否可以拆分
        /// </summary>
        public bool CanSeparate
        {
            get
            {
                // Needs at least one selected CombinationViewModel, under the same printer series
                // condition as CanCombine.
                if (EditingParagraph != null && EditingParagraph.SelectedElements.Count > 0
                    && EditingParagraph.PrinterSeries != null && EditingParagraph.PrinterSeries.IsCombinationEnabled)
                {

                    List<DocumentElementViewModel> list = EditingParagraph.SelectedElements.ToList();
                    foreach (DocumentElementViewModel doc in list)
                    {
                        if (doc is CombinationViewModel)
                        {
                            return true;
                        }
                    }
                    return false;
                }
                return false;
            }
        }
        /// <summary>
        /// 是否选择了一个或多个元素
        /// </summary>
        public bool HasElementSelected
        {
            // True for one or more selected elements.
            get { return EditingParagraph != null && EditingParagraph.SelectedElements.Count > 0; }
        }

        /// <summary>
        /// 是否选择了两个以上的元素
        /// </summary>
        public bool MoreThanOneElementSelected
        {
            // True from two selected elements up.
            get { return EditingParagraph != null && EditingParagraph.SelectedElements.Count > 1; }
        }

        /// <summary>
        /// 是否选择了三个以上的元素
        /// </summary>
        public bool MoreThanTwoElementSelected
        {
            // True from three selected elements up.
            get { return EditingParagraph != null && EditingParagraph.SelectedElements.Count > 2; }
        }

        /// <summary>
        /// 是否可以重做
        /// </summary>
        public bool CanRedo
        {
            // Redo is possible while the paragraph's canceled-operations list is not empty.
            get { return EditingParagraph != null && EditingParagraph.CanceledOperations.Count > 0; }
        }

        /// <summary>
        /// 是否可以撤销
        /// </summary>
        public bool CanUndo
        {
            // Undo is possible while the paragraph's operations list is not empty.
            get { return EditingParagraph != null && EditingParagraph.Operations.Count > 0; }
        }

        /// <summary>
        /// 是否支持元素翻转
        /// </summary>
        public bool IsElementFlipEnabled
        {
            get
            {
                // Needs a series that allows flipping and at least one selected element whose
                // CanFlip is true.
                if (EditingParagraph != null && EditingParagraph.PrinterSeries != null && EditingParagraph.SelectedElements.Count > 0
                    && EditingParagraph.PrinterSeries.IsElementFlipEnabled)
                {
                    List<DocumentElementViewModel> list = EditingParagraph.SelectedElements.ToList();
                    foreach (DocumentElementViewModel doc in list)
                    {
                        if (doc.CanFlip) return true;//只要有一个可翻转即为可翻转
                    }
                    return false;
                }
                return false;

            }
        }

        public bool CanPaste
        {
            // Forwards to the paragraph; this is re-raised when the clipboard's HasCopyedObjects
            // changes.
            get
            { if (EditingParagraph != null)
                    return this.EditingParagraph.CanPaste;
                else
                    return false;
                    }
        }
        /// <summary>
        /// 获取或设置私有 Logo 列表
        /// </summary>
        /// <value>私有 Logo 列表</value>
        public PrivateLogoList PrivateLogoList
        {
            get
            {
                // Rebuilt whenever the current user ID differs from the list's Owner, so signing
                // in or out switches lists on the next read.
                string userId = GetCurrentUserId();
                if (_privateLogoList == null || _privateLogoList.Owner != userId)
                {
                    _privateLogoList = new PrivateLogoList(userId);
                }
                return _privateLogoList;
            }
        }
        /// <summary>
        /// 获取或设置公共 Logo 列表
        /// </summary>
        /// <value>公共 Logo 列表</value>
        public PublicLogoList PublicLogoList
        {
            get
            {
                // Created once and shared by signed-in and signed-out views.
                if (_publicLogoList == null)
                {
                    _publicLogoList = new PublicLogoList();
                }
                return _publicLogoList;
            }
        }
        /// <summary>
        /// 所有语言的 Logo 分类列表字典
        /// </summary>
        /// <value>所有语言的 Logo 分类列表字典</value>
        public Dictionary<string, LogoClassificationList> LogoClassificationsDictionary
        {
            get
            {
                return _logoClassificationsDictionary;
            }
        }
        /// <summary>
        /// 所有语言的边框分类列表字典
        /// </summary>
        /// <value>所有语言的边框分类列表字典</value>
        public Dictionary<string, BorderClassificationList> BorderClassificationsDictionary
        {
            get
            {
                return _borderClassificationsDictionary;
            }
        }
        /// <summary>
        /// 所有语言的符号分类列表字典
        /// </summary>
        /// <value>所有语言的符号分类列表字典</value>
        public Dictionary<string, SymbolClassificationList> SymbolClassificationsDictionary
        {
            get
            {
                return _SymbolClassificationsDictionary;
            }
        }
        /// <summary>
        /// 获取当前 Logo 视图模型
        /// </summary>
        /// <returns>Logo 视图模型实例</returns>
        public LogosViewModel GetLogosViewModel()
        {
            // Signed-in users also get their private logos. Settings.Language.ID must be one of
            // the IDs that InitializeData filled, or the dictionary lookup throws
            // KeyNotFoundException.
            if (User.IsLogined)
            {
                return new LogosViewModel(PublicLogoList, PrivateLogoList, LogoClassificationsDictionary[Settings.Language.ID]);
            }
            else
            {
                return new LogosViewModel(PublicLogoList, LogoClassificationsDictionary[Settings.Language.ID]);
            }
        }
        /// <summary>
        /// 获取符号视图模型
        /// </summary>
        /// <returns>符号视图模型实例</returns>
        public SymbolsViewModel GetSymbolsViewModel()
        {
            // Same rule: the current language ID must be a key that InitializeData created.
            return new SymbolsViewModel(SymbolClassificationsDictionary[Settings.Language.ID]);
        }

        /// <summary>
        /// 获取边框视图模型
        /// </summary>
        /// <returns>边框视图模型实例</returns>
        public BordersViewModel GetBordersViewModel()
        {
            // Same rule as the symbol lookup.
            return new BordersViewModel(BorderClassificationsDictionary[Settings.Language.ID]);
        }

        /// <summary>
        /// 获取或设置私有模板列表
        /// </summary>
        /// <value>私有模板列表</value>
        public PrivateTemplateList PrivateTemplateList
        {
            get
            {
                string userId = GetCurrentUserId();
                // Double-checked by owner. The cheap test runs without the lock, and the test is
                // repeated inside it, so racing readers for one user create a single list.
                if (_privateTemplateList == null || _privateTemplateList.Owner != userId)
                {
                    lock (_getPrivateTemplateListLock)
                    {
                        if (_privateTemplateList == null || _privateTemplateList.Owner != userId)
                        {
                            // The list gets CanUploadTemplate, the storage refresh callback and
                            // the preview builder, all of which go through Instance.User.
                            _privateTemplateList = new PrivateTemplateList(userId, CanUploadTemplate, RefreshUserCloudStorageAsync);
                            _privateTemplateList.BuildPreviewImage = PrivateBuildPreviewImage;
                        }
                    }
                }

                return _privateTemplateList;
            }
        }

        private bool CanUploadTemplate()
        {
            try
            {
                // Refreshes the user's cloud storage synchronously before reading
                // CanUploadTemplate, so the answer uses fresh figures; any failure answers false.
                Instance.User.RefreshUserCloudStorage();
                return Instance.User.CanUploadTemplate;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
                return false;
            }
        }

        private void RefreshUserCloudStorageAsync()
        {
            try
            {
                // Only exceptions thrown synchronously by the call are caught and logged here.
                Instance.User.RefreshUserCloudStorageAsync();
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// 获取或设置公共模板列表（当语言改变时，则生成新的列表对象刷新显示的图片）
        /// </summary>
        /// <value>公共模板列表</value>
        public PublicTemplateList PublicTemplateList
        {
            get
            {
                // A language change replaces the list and starts a background refresh. The first
                // creation is not refreshed here; SyncDataAsync does that, on its thread, while
                // the template pages' loaders ask for the list on theirs: the first list made is
                // the one kept, so the list refreshed is the list shown.
                if (_publicTemplateList == null)
                {
                    // CompareExchange stores the new list only while the field is still null. When
                    // two threads race, both return the stored list and the other new list is
                    // discarded.
                    System.Threading.Interlocked.CompareExchange(ref _publicTemplateList, new PublicTemplateList(Settings.Language.ID), null);
                }
                else if (_publicTemplateList.Language != Settings.Language.ID)
                {
                    // A changed language ID replaces the list and refreshes it on a task; the
                    // caller gets the new list before that refresh completes.
                    _publicTemplateList = new PublicTemplateList(Settings.Language.ID);
                    Task.Factory.StartNew(() =>
                    {
                        _publicTemplateList.Refresh();
                    });
                }
                return _publicTemplateList;
            }
        }
        /// <summary>
        /// 获取或设置行业模板列表
        /// </summary>
        public IndustryTemplateList IndustryTemplateList
        {
            get
            {
                // Same language rule as PublicTemplateList, but without CompareExchange. The first
                // list is refreshed by SyncDataAsync, not here.
                if (_IndustryTemplateList == null)
                {
                    _IndustryTemplateList = new IndustryTemplateList(Settings.Language.ID);
                }
                else if (_IndustryTemplateList.Language != Settings.Language.ID)
                {
                    _IndustryTemplateList = new IndustryTemplateList(Settings.Language.ID);
                    Task.Factory.StartNew(() =>
                    {
                        _IndustryTemplateList.Refresh();
                    });
                }
                return _IndustryTemplateList;
            }
        }
        /// <summary>
        /// 所有语言的模板分类列表字典
        /// </summary>
        /// <value>所有语言的模板分类列表字典</value>
        public Dictionary<string, TemplateClassificationList> TemplateClassificationsDicionary
        {
            get
            {
                return _templateClassificationsDictionary;
            }
        }
        /// <summary>
        /// 所有语言的行业模板分类列表字典
        /// </summary>
        public Dictionary<string, IndustryTemplateClassificationList> IndustryTemplateClassificationsDicionary
        {
            get
            {
                return _industryTemplateClassificationsDictionary;
            }
        }
        /// <summary>
        /// 初始化数据
        /// </summary>
        private void InitializeData()
        {
            // Creates one empty list per language in LanguageManager.Languages. The lists are
            // filled later, when SyncDataAsync refreshes them.
            TemplateClassificationsDicionary.Clear();
            IndustryTemplateClassificationsDicionary.Clear();
            LogoClassificationsDictionary.Clear();
            foreach (norlenex.Languages.Language language in norlenex.Languages.LanguageManager.Languages)
            {
                TemplateClassificationList tcList = new TemplateClassificationList(language.ID);
                TemplateClassificationsDicionary[language.ID] = tcList;
                IndustryTemplateClassificationList itcList = new IndustryTemplateClassificationList(language.ID);
                IndustryTemplateClassificationsDicionary[language.ID] = itcList;
                LogoClassificationList lcList = new LogoClassificationList(language.ID);
                LogoClassificationsDictionary[language.ID] = lcList;
                BorderClassificationsDictionary[language.ID] = new BorderClassificationList(language.ID);
                SymbolClassificationsDictionary[language.ID] = new SymbolClassificationList(language.ID);
            }

        }
        /// <summary>
        /// 启动数据同步线程。
        /// 创建一个后台线程来同步在线数据，如果线程已存在则直接返回
        /// </summary>
        private void StartSyncData()
        {
            if (_syncDataThread != null)
            {
                return;
            }
            // A dedicated thread blocks on SyncDataAsync through GetAwaiter().GetResult().
            // IsBackground lets the process exit while a fetch is still running.
            _syncDataThread = new System.Threading.Thread(() => SyncDataAsync().GetAwaiter().GetResult());
            _syncDataThread.IsBackground = true;
            _syncDataThread.Start();
        }
        /// <summary>
        /// 异步同步数据。
        /// 依次刷新所有分类列表和各类数据列表，包括模板分类、公共模板列表、Logo分类、边框分类、符号分类、Logo列表、行业模板分类和列表，
        /// 最后释放同步数据线程资源
        /// </summary>
        /// <returns>一个表示异步操作的Task对象</returns>
        private async System.Threading.Tasks.Task SyncDataAsync()
        {
            try
            {
                // The refreshes run one after another in this fixed order, and
                // ConfigureAwait(false) keeps their continuations on pool threads. The first
                // failure stops all later refreshes and is only logged.
                foreach (TemplateClassificationList list in TemplateClassificationsDicionary.Values)
                {
                    await list.RefreshAsync().ConfigureAwait(false);
                }
                // This read of PublicTemplateList creates the first list for the current language,
                // which is then the list that the template pages show.
                await PublicTemplateList.RefreshAsync().ConfigureAwait(false);
                foreach (LogoClassificationList logoList in LogoClassificationsDictionary.Values)
                {
                    await logoList.RefreshAsync().ConfigureAwait(false);
                }
                foreach (BorderClassificationList borderList in BorderClassificationsDictionary.Values)
                {
                    await borderList.RefreshAsync().ConfigureAwait(false);
                }
                foreach (SymbolClassificationList symbolList in SymbolClassificationsDictionary.Values)
                {
                    await symbolList.RefreshAsync().ConfigureAwait(false);
                }
                await PublicLogoList.RefreshAsync().ConfigureAwait(false);
                foreach (IndustryTemplateClassificationList list in IndustryTemplateClassificationsDicionary.Values)
                {
                    await list.RefreshAsync().ConfigureAwait(false);
                }
                await IndustryTemplateList.RefreshAsync().ConfigureAwait(false);
            }
            catch (System.Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
            finally
            {
                // Cleared on success and on failure, so StartSyncData can start a new sync
                // afterwards.
                _syncDataThread = null;
            }
        }
        /// <summary>
        /// 获取或设置打印机产品列表
        /// </summary>
        /// <value> 打印机产品列表 </value>
        public PrinterSeriesList PrinterSeriesInfos
        {
            get
            {
                // Created on first read without a lock. The recognizer task and the
                // printer-setting lookups share this instance.
                if (_printerSeriesInfos == null)
                {
                    _printerSeriesInfos = new PrinterSeriesList();
                }
                return _printerSeriesInfos;
            }
        }
        public bool IsMutilColorPrintEnabled
        {
            get
            {
                if (EditingParagraph != null)
                {
                    // Forwards to the paragraph and is false when no label is being edited.
                    return EditingParagraph.IsMutilColorEnabled;
                }
                return false;
            }

        }
        public bool IsMutilColorPrintVisible
        {
            get
            {
                // A constant: the option is shown in every state.
                return true;
            }

        }
        private string PrivateBuildPreviewImage(Norlenex.Templates.Mobile.Template template)
        {
            //生成预览
            LabelInfo label = TemplateConvert.ToLabelInfo(template, false);
            // The template's cloud info comes from the private list, so the preview label is built
            // like an opened one.
            var dataInfo = Instance.PrivateTemplateList.TryGetInfo(template);
            LabelViewModel labelVM = null;
            string filePath = string.Empty;
            // The label and its image are built inside UIAction.STARun. filePath starts empty and
            // is returned as the lambda left it.
            UIAction.STARun(() =>
            {
                labelVM = new LabelViewModel(label, dataInfo);
                filePath = labelVM.BuildPreviewImage();
            });
            return filePath;
        }
    }
}
