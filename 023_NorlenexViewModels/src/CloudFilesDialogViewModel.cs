/*
 * Lists the signed-in user's private cloud templates for a dialog, through one shared instance
 * created on first use. Reload runs at construction, one second after each login or logout, and
 * from Refresh. It takes the shared PrivateTemplateList from AppViewModel and refreshes it when
 * logged in. It builds one TemplateViewModel per template info in a cache keyed by Guid, then lays
 * the cache out in sorted order in Templates, whose changes are copied onto DisplayTemplates on
 * the UI thread and which Search filters by name. Later changes to the list's Infos are queued in
 * order and applied under _reloadLock, the same lock Reload and a printer series change take,
 * while five busy flags combine into CanRefreshData to gate RefreshCommand.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

using Utils.MVVM;

using Norlenex.Templates;
using Norlenex.Templates.Mobile;
using Norlenex.Cloud;
using Norlenex.WebApi.Model;
using Print;
using Print.Series;
using Norlenex.Models;
using Norlenex.ViewModels.Templates;
using Norlenex.ViewModels.Users;
using Norlenex.ViewModels.Navigates;
using Norlenex.ViewModels.Models;
using Utils;


namespace Norlenex.ViewModels
{
    public class CloudFilesDialogViewModel : ObservableObject
    {

        #region Fields

            /// <summary>
            /// Lazy&lt;T&gt; built from a factory alone is thread-safe, so only one instance is
            /// created even if Instance is first read on several threads at once. Because of this,
            /// the constructor's event subscriptions and its first reload happen once per process.
            /// </summary>
            private static readonly Lazy<CloudFilesDialogViewModel> _lazyInstance =
                                new Lazy<CloudFilesDialogViewModel>(() => { return new CloudFilesDialogViewModel(); });

            /// <summary>
            /// These three values are loaded from resources on first read; the language change
            /// handler nulls _name and _tipText so the next read fetches them in the new language.
            /// </summary>
            private string _name;
            private string _tipText;
            private Geometry _iconGeo;

            /// <summary>
            /// Five of these flags feed CanRefreshData; _isSearching only gates SearchCommand and
            /// raises no notification of its own.
            /// </summary>
            private bool _isSelected;
            private bool _isSearching;
            private bool _isInitializing;
            private bool _isRefreshing;
            private bool _isClearing;
            private bool _isUploading;
            private bool _isTemplateLoading;

            private PrivateTemplateList _privateTemplateList;
            /// <summary>
            /// Keyed by SimpleTemplateInfo.Guid and holding the view models that ReloadTemplates
            /// sorts into Templates; Reload and ClearItems empty it, and RemoveItem drops single
            /// entries.
            /// </summary>
            private Dictionary<string, TemplateViewModel> _templatesCache = new Dictionary<string, TemplateViewModel>();

            private string _searchText;
            private PrinterSeries _printerSeries;
            private ThreadSafeObservableCollection<TemplateViewModel> _templates;
            /// <summary>
            /// What the dialog shows: either a copy of Templates kept by
            /// Templates_CollectionChanged, or the subset that Search left after a filter.
            /// </summary>
            private ThreadSafeObservableCollection<TemplateViewModel> _displayTemplates;
            private ThreadSafeObservableCollection<FolderModel> _displayFiles;

            /// <summary>
            /// Taken by Reload, by the template reload started from the PrinterSeries setter, and
            /// by each queued Infos change, so only one of them touches the cache and Templates at
            /// a time.
            /// </summary>
            private readonly object _reloadLock = new object();
            /// <summary>
            /// Tail of the chain of queued Infos changes; it starts completed so the first change
            /// runs at once, and each later change continues from the one before it, which keeps
            /// them in the order they were raised.
            /// </summary>
            private Task _infosChanges = Task.CompletedTask;

        #endregion Fields

        #region Constructors

            /// <summary>
            /// Each handler is removed before it is added so it is never attached twice; the first
            /// Reload runs on a pool thread, so the first reader of Instance does not wait for the
            /// cloud refresh.
            /// </summary>
            private CloudFilesDialogViewModel()
            {
              
                AppViewModel.Instance.LanguageChanged -= Instance_LanguageChanged;
                AppViewModel.Instance.LanguageChanged += Instance_LanguageChanged;

                AppViewModel.Instance.User.Logined -= User_Logined;
                AppViewModel.Instance.User.Logined += User_Logined;

                AppViewModel.Instance.User.LoginOuted -= User_LoginOuted;
                AppViewModel.Instance.User.LoginOuted += User_LoginOuted;

                Task.Factory.StartNew(() => { Reload(); });
                
            }

            ~CloudFilesDialogViewModel()
            {
                this.Dispose();
            }

        #endregion Constructors

        #region Properties

            public static CloudFilesDialogViewModel Instance
            {
                get { return _lazyInstance.Value; }
            }

            /// <summary>
            /// The same user object whose Logined and LoginOuted events the constructor subscribes
            /// to.
            /// </summary>
            public Norlenex.ViewModels.Users.UserViewModel User
            {
                get
                {
                    return AppViewModel.Instance.User;
                }
            }

        /// <summary>
        /// Read from the resource key "Home.Option.CloudFiles" until set; TipText below reads the
        /// same key, so both show the same text unless one is set.
        /// </summary>
        public string Name
        {
            get
            {
                if (_name == null)
                {
                    _name = ResourceUtil.GetString("Home.Option.CloudFiles");
                }

                return _name;
            }
            set
            {
                if (_name == value)
                    return;

                _name = value;

                this.OnPropertyChanged("Name");
                this.OnPropertyChanged(() => this.Name);
            }
        }

        public string TipText
        {
            get
            {
                if (_tipText == null)
                {
                    _tipText = ResourceUtil.GetString("Home.Option.CloudFiles");
                }

                return _tipText;
            }
            set
            {
                if (_tipText == value)
                    return;

                _tipText = value;

                this.OnPropertyChanged("TipText");
                this.OnPropertyChanged(() => this.TipText);
            }
        }

        public Geometry IconGeo
        {
            get
            {
                if (_iconGeo == null)
                {
                    _iconGeo = ResourceUtil.GetObject("Geometrys.Icons.Home.Options.CloudFiles") as Geometry;
                }
                return _iconGeo;
            }
            set
            {
                if (_iconGeo == value)
                    return;

                _iconGeo = value;

                this.OnPropertyChanged("IconGeo");
                this.OnPropertyChanged(() => this.IconGeo);
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected == value)
                    return;

                _isSelected = value;

                this.OnPropertyChanged("IsSelected");
                this.OnPropertyChanged(() => this.IsSelected);
            }
        }

        /// <summary>
        /// Besides itself, this also notifies CanRefreshData and RefreshCommand, because
        /// RefreshCommand's can-execute reads CanRefreshData and a binding must re-read it to see
        /// the new state.
        /// </summary>
        public bool IsInitializing
        {
            get { return _isInitializing; }
            set
            {
                if (_isInitializing == value)
                    return;

                _isInitializing = value;

                this.OnPropertyChanged("CanRefreshData");
                this.OnPropertyChanged("RefreshCommand");

                this.OnPropertyChanged("IsInitializing");
                this.OnPropertyChanged(() => this.IsInitializing);
                this.OnPropertyChanged(() => this.CanRefreshData);
            }
        }

        /// <summary>
        /// Also notifies IsEmptyDisplayResult, which is forced to false while a refresh runs so
        /// that an empty result is not reported in the middle of a reload.
        /// </summary>
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                if (_isRefreshing == value)
                    return;

                _isRefreshing = value;

                this.OnPropertyChanged("CanRefreshData");
                this.OnPropertyChanged("RefreshCommand");

                this.OnPropertyChanged("IsEmptyDisplayResult");
                this.OnPropertyChanged("IsRefreshing");
                this.OnPropertyChanged(() => this.IsRefreshing);
                this.OnPropertyChanged(() => this.CanRefreshData);
            }
        }

        /// <summary>
        /// Also notifies ClearCommand, whose can-execute is the inverse of this flag.
        /// </summary>
        public bool IsClearing
        {
            get { return _isClearing; }
            set
            {
                if (_isClearing == value)
                    return;

                _isClearing = value;

                this.OnPropertyChanged("CanRefreshData");
                this.OnPropertyChanged("RefreshCommand");
                this.OnPropertyChanged("ClearCommand");

                this.OnPropertyChanged("IsClearing");
                this.OnPropertyChanged(() => this.IsClearing);
                this.OnPropertyChanged(() => this.CanRefreshData);
            }
        }

        /// <summary>
        /// Also notifies UploadCommand, whose can-execute is the inverse of this flag.
        /// </summary>
        public bool IsUploading
        {
            get { return _isUploading; }
            set
            {
                if (_isUploading == value)
                    return;

                _isUploading = value;

                this.OnPropertyChanged("CanRefreshData");
                this.OnPropertyChanged("RefreshCommand");
                this.OnPropertyChanged("UploadCommand");

                this.OnPropertyChanged("IsUploading");
                this.OnPropertyChanged(() => this.IsUploading);
                this.OnPropertyChanged(() => this.CanRefreshData);
            }
        }

        public bool IsTemplateLoading
        {
            get { return _isTemplateLoading; }
            set
            {
                if (_isTemplateLoading == value)
                    return;

                _isTemplateLoading = value;

                this.OnPropertyChanged("CanRefreshData");
                this.OnPropertyChanged("RefreshCommand");

                this.OnPropertyChanged("IsTemplateLoading");
                this.OnPropertyChanged(() => this.IsTemplateLoading);
                this.OnPropertyChanged(() => this.CanRefreshData);
            }
        }

        /// <summary>
        /// True only when none of the five busy flags is set; for example, while an upload runs
        /// IsUploading is true, so this is false and Refresh cannot run.
        /// </summary>
        public bool CanRefreshData
        {
            get { return !IsInitializing && !IsRefreshing && !IsClearing && !IsTemplateLoading && !IsUploading; }
        }

        /// <summary>
        /// Set by Reload from AppViewModel.Instance.PrivateTemplateList; Object.Equals skips the
        /// notifications when the same list is assigned again.
        /// </summary>
        public PrivateTemplateList PrivateTemplateList
        {
            get { return _privateTemplateList; }
            private set
            {
                if (Object.Equals(_privateTemplateList, value))
                    return;

                _privateTemplateList = value;

                this.OnPropertyChanged("RefreshCommand");

                this.OnPropertyChanged("PrivateTemplateList");
                this.OnPropertyChanged(() => this.PrivateTemplateList);
            }
        }

        /// <summary>
        /// Setting the text does not filter anything; Search, run through SearchCommand, applies it
        /// to DisplayTemplates.
        /// </summary>
        public string SearchText
        {
            get
            {
                return _searchText;
            }

            set
            {
                if (_searchText == value)
                    return;

                _searchText = value;

                this.OnPropertyChanged("SearchCommand");

                this.OnPropertyChanged("SearchText");
                this.OnPropertyChanged(() => this.SearchText);
            }
        }

        public PrinterSeries PrinterSeries
        {
            // The series is resolved on first read: the name saved in Settings; if that is blank,
            // the series of the selected printer; then a match by name in PrinterSeriesList; and
            // if no match, the first entry of that list. For example, with no saved name and a
            // selected printer whose SeriesType is set, the name comes from GetPrinterSeries and
            // is then looked up in the list. If the list is empty, _printerSeries stays null and
            // the lookup runs again on the next read.
            get
            {
                if(_printerSeries==null)
                {
                    string printerSeriesName = AppViewModel.Instance.Settings.PrinterSeries;

                    if (string.IsNullOrWhiteSpace(printerSeriesName))
                    {
                        IPrinter selectedPrinter = AppViewModel.Instance.SelectedPrinter;

                        if (selectedPrinter != null)
                        {
                            if (selectedPrinter.SeriesType != null)
                            {
                                var printerSeries = AppViewModel.Instance.PrinterManger.GetPrinterSeries(selectedPrinter.SeriesType.Value, selectedPrinter.Name);

                                if(printerSeries != null)
                                {
                                    printerSeriesName = printerSeries.Name;
                                }
                            }
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(printerSeriesName))
                    {
                        _printerSeries = AppViewModel.PrinterSeriesList.FirstOrDefault((p) => { return p.Name == printerSeriesName; });
                    }

                    if (_printerSeries == null)
                    {
                        _printerSeries = AppViewModel.PrinterSeriesList.FirstOrDefault();
                    }

                    if (_printerSeries != null)
                    {
                        // Reading the property also publishes the resolved series ID to
                        // AppViewModel as a side effect.
                        AppViewModel.Instance.CurrentPrinterSeries = _printerSeries.ID;
                    }
                }


                return _printerSeries;
            }
            set
            {
                // Reference comparison, so only assigning a different object triggers the reload
                // below.
                if(_printerSeries==value)
                    return;

                _printerSeries = value;

                this.OnPropertyChanged("SeriesID");
                this.OnPropertyChanged("RefreshCommand");

                this.OnPropertyChanged("PrinterSeriesVM");

                this.OnPropertyChanged("PrinterSeries");
                this.OnPropertyChanged(() => this.PrinterSeries);
                this.OnPropertyChanged(() => this.SeriesID);

                // Saving the name in Settings lets the getter's first step find this series by
                // name the next time the value is resolved.
                if (PrinterSeries!=null)
                {
                    AppViewModel.Instance.CurrentPrinterSeries = PrinterSeries.ID;
                    AppViewModel.Instance.Settings.PrinterSeries = PrinterSeries.Name;
                }

                // The templates are reloaded on a pool thread under _reloadLock, so the thread
                // that set the series does not wait on a running Reload.
                Task.Factory.StartNew(() =>
                {
                    lock (_reloadLock)
                    {
                        ReloadTemplates();
                    }
                });
            }
        }

        /// <summary>
        /// Null when no series is resolved; the ID of the unknown series is mapped to the desktop
        /// client type, so templates are matched against ((int)ClientType.DESKTOP).ToString()
        /// instead, and any other ID is passed through unchanged.
        /// </summary>
        public string SeriesID
        {
            get
            {
                if (PrinterSeries == null)
                    return null;

                if (PrinterSeries.ID == ((int)ClientType.UknownSeries).ToString())
                    return ((int)ClientType.DESKTOP).ToString();
                else
                    return PrinterSeries.ID;
            }

        }

        /// <summary>
        /// Finds the view model in PrinterSeriesVMList whose Model is the current series, compared
        /// with ==; null when no series is resolved.
        /// </summary>
        public PrinterSeriesViewModel PrinterSeriesVM
        {
            get
            {
                var printerSeries = this.PrinterSeries;

                if (printerSeries != null)
                {
                    return PrinterSeriesVMList.FirstOrDefault((p) => { return p.Model == printerSeries; });
                }

                return null;
            }
            set
            {
               // A different value is forwarded to PrinterSeries, whose setter saves it and
               // reloads templates; the final notification is raised even when nothing changed, so
               // a binding that set this property reads back the current value.
               if( PrinterSeriesVM!=value)
               {
                   this.PrinterSeries = value.Model;
                   this.OnPropertyChanged(() => this.PrinterSeriesVM);
               }

               this.OnPropertyChanged("PrinterSeriesVM");
            }
        }

        public List<PrinterSeriesViewModel> PrinterSeriesVMList
        {
            get { return AppViewModel.PrinterSeriesVMList; }
        }

        /// <summary>
        /// Created empty on first read; holds every template view model from the cache in sorted
        /// order and is the source that DisplayTemplates copies and Search filters.
        /// </summary>
        public ThreadSafeObservableCollection<TemplateViewModel> Templates
        {
            get { return _templates ?? (_templates = new ThreadSafeObservableCollection<TemplateViewModel>()); }
            private set
            {
                if (_templates == value)
                    return;

                _templates = value;

                this.OnPropertyChanged("SearchCommand");
                this.OnPropertyChanged("RefreshCommand");

                this.OnPropertyChanged("Templates");
                this.OnPropertyChanged(() => this.Templates);
            }
        }

        public ThreadSafeObservableCollection<TemplateViewModel> DisplayTemplates
        {
            get { return _displayTemplates ?? (_displayTemplates = new ThreadSafeObservableCollection<TemplateViewModel>()); }
            private set
            {
                if (_displayTemplates == value)
                    return;

                _displayTemplates = value;

                this.OnPropertyChanged("IsEmptyDisplayResult");
                this.OnPropertyChanged("SearchCommand");
                this.OnPropertyChanged("RefreshCommand");

                this.OnPropertyChanged("DisplayTemplates");
                this.OnPropertyChanged(() => this.DisplayTemplates);
                this.OnPropertyChanged(() => this.IsEmptyDisplayResult);
            }
        }

        public ThreadSafeObservableCollection<FolderModel> DisplayFiles
        {
            get { return _displayFiles ?? (_displayFiles = new ThreadSafeObservableCollection<FolderModel>()); }
            private set
            {
                if (_displayFiles == value)
                    return;

                _displayFiles = value;

                this.OnPropertyChanged("IsEmptyFilesDisplayResult");
                this.OnPropertyChanged("RefreshCommand");

                this.OnPropertyChanged("DisplayFiles");
                this.OnPropertyChanged(() => this._displayFiles);
            }
        }

        /// <summary>
        /// Reading this creates DisplayFiles if it does not exist yet, so it never throws for a
        /// missing collection.
        /// </summary>
        public bool IsEmptyFilesDisplayResult
        {
            get
            {
                return DisplayFiles.Count == 0;
            }
        }

        /// <summary>
        /// False while IsRefreshing is set even if nothing is shown;
        /// DisplayTemplates_CollectionChanged and the IsRefreshing setter re-raise it.
        /// </summary>
        public bool IsEmptyDisplayResult
        {
            get { return !IsRefreshing && DisplayTemplates.Count == 0; }
        }

        #endregion properties

        #region Event Handlers

        /// <summary>
        /// Clearing the cached strings makes the getters reload them from resources in the new
        /// language; PrinterSeriesVMList is re-raised so bound series names are read again. IconGeo
        /// is not reset here.
        /// </summary>
        private void Instance_LanguageChanged(object sender, EventArgs e)
        {
            try
            {
                _name = null;
                this.OnPropertyChanged(() => this.Name);

                _tipText = null;
                this.OnPropertyChanged(() => this.TipText);

                this.OnPropertyChanged(() => this.PrinterSeriesVMList);
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }

        /// <summary>
        /// The reload runs on a pool thread after a one-second pause; if another reload holds
        /// _reloadLock it waits for it and then reloads again. This catch covers only starting the
        /// task, since Reload logs its own errors.
        /// </summary>
        private void User_Logined()
        {
            try
            {
                Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(1000);
                    Reload();
                });
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }

        /// <summary>
        /// Same delayed reload as on login, so the list is rebuilt for the signed-out state.
        /// </summary>
        private void User_LoginOuted()
        {
            try
            {
                Task.Factory.StartNew(() =>
                    {
                        Thread.Sleep(1000);
                        Reload();
                    });
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }

        #endregion Event Handlers

        #region Methods

        /// <summary>
        /// Rebuilds the cache and Templates from the shared template list, and ends by laying the
        /// cache out through ReloadTemplates. The whole run holds _reloadLock, so queued Infos
        /// changes and series-change reloads wait until it finishes.
        /// </summary>
        private void Reload()
        {
            lock (_reloadLock)
            {
                try
                {
                    // A further guard inside the lock: a call that finds IsInitializing already
                    // set returns without touching the cache.
                    if (IsInitializing)
                        return;

                    IsInitializing = true;

                    this.PrivateTemplateList = AppViewModel.Instance.PrivateTemplateList;

                    // The cache is emptied so that every view model is rebuilt from the current
                    // infos rather than reused from an earlier reload.
                    _templatesCache.Clear();

                    // Remove-then-add keeps one subscription per collection however many times
                    // Reload runs.
                    this.Templates.CollectionChanged -= Templates_CollectionChanged;
                    this.Templates.CollectionChanged += Templates_CollectionChanged;

                    this.DisplayTemplates.CollectionChanged -= DisplayTemplates_CollectionChanged;
                    this.DisplayTemplates.CollectionChanged += DisplayTemplates_CollectionChanged;

                    // Clearing raises a Reset, which Templates_CollectionChanged turns into
                    // clearing DisplayTemplates.
                    this.Templates.Clear();

                    // The Infos handler is detached while the list refreshes, so entries the
                    // refresh adds or removes are not also queued as single changes; the snapshot
                    // loop below picks them up instead.
                    this.PrivateTemplateList.Infos.CollectionChanged -= Infos_CollectionChanged;

                    // Only a signed-in user gets a cloud refresh; otherwise whatever Infos already
                    // holds is used.
                    if (AppViewModel.Instance.User.IsLogined)
                    {
                        this.PrivateTemplateList.Refresh();
                    }

                    this.PrivateTemplateList.Infos.CollectionChanged += Infos_CollectionChanged;

                    // A snapshot is enumerated so that changes to Infos during the loop cannot
                    // break it; the returned view models are not needed here because
                    // ReloadTemplates reads the cache.
                    foreach (var ti in this.PrivateTemplateList.Infos.ToList())
                    {
                        CacheAndGetTemplate(ti);
                    }

                    ReloadTemplates();//Add to this.Templates

                    InitFolderList();
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex, "");
                }
                finally
                {
                    // Reset in finally so that a failed reload does not leave Refresh disabled.
                    IsInitializing = false;
                }
            }
        }

        public void InitFolderList()
        {
            _displayFiles = new ThreadSafeObservableCollection<FolderModel>();
            _displayFiles.Add(
                new FolderModel() { Name = "test1", FilePath = "ddd", IsNewFile = true, PreviewImage = new BitmapImage(new Uri("pack://application:,,,/Norlenex.Views;component/Themes/Images/Icons/File.png", UriKind.Absolute)) });
            _displayFiles.Add(
                new FolderModel() { Name = "test2", FilePath = "ddd", IsNewFile = true, PreviewImage = new BitmapImage(new Uri("pack://application:,,,/Norlenex.Views;component/Themes/Images/Icons/File.png", UriKind.Absolute)) });
        }

        /// <summary>
        /// Returns the cached view model for the info's Guid, or builds, caches and returns a new
        /// one. Missing series or client type are filled in from the local template file and
        /// written back onto the info, so later calls skip the read. On any exception it logs and
        /// returns null, which AddItem checks for.
        /// </summary>
        private TemplateViewModel CacheAndGetTemplate(SimpleTemplateInfo dataInfo)
        {
            TemplateViewModel ptVM = null;

            try
            {
                if (_templatesCache.ContainsKey(dataInfo.Guid))
                {
                    ptVM = _templatesCache[dataInfo.Guid];
                    return ptVM;
                }

                string filePath = PrivateTemplateList.GetLocalDataFilePath(dataInfo);

                // Either value missing triggers one read of the local JSON; if the file yields no
                // template, the info keeps its missing values and the view model is built without
                // them.
                if (string.IsNullOrEmpty(dataInfo.PrinterSeries) || dataInfo.ClientType == null)
                {
                    var template = JsonUtil.Read<Template>(filePath);
                    if (template != null)
                    {
                        dataInfo.PrinterSeries = template.series;
                        dataInfo.ClientType = (ClientType)template.tClientType;
                    }
                }

                var ptVMNew = new TemplateViewModel(this.PrivateTemplateList.Owner, dataInfo, filePath)
                {
                    PrinterSeries = dataInfo.PrinterSeries
                };
                ptVMNew.Width = dataInfo.Width;
                ptVMNew.Height = dataInfo.Height;
                ptVMNew.LocalGuid = dataInfo.Guid;
                ptVMNew.FilePath = dataInfo.FilePath;
                // The client type is only copied when known; otherwise the view model keeps its
                // own default.
                if (dataInfo.ClientType != null) ptVMNew.ClientType = (ClientType)dataInfo.ClientType;

                _templatesCache[dataInfo.Guid] = ptVMNew;

                ptVM = ptVMNew;
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
                ptVM = null;
            }

            return ptVM;
        }

        /// <summary>
        /// Empties Templates and refills it with every cached view model sorted by
        /// TemplateViewModelCompare; each add is copied onto DisplayTemplates at the same index. A
        /// template whose add fails is logged and skipped, and the rest are still added.
        /// IsTemplateLoading is set meanwhile, which disables Refresh.
        /// </summary>
        public void ReloadTemplates()
        {
            try
            {
                this.IsTemplateLoading = true;

                this.Templates.Clear();

                var templateVMList = new List<TemplateViewModel>();

                // A snapshot of the cache values, so the sort and adds do not enumerate the
                // dictionary itself.
                foreach (var t in _templatesCache.Values.ToList())
                {
                    templateVMList.Add(t);
                }

                templateVMList.Sort(new TemplateViewModelCompare());

                foreach (var ti in templateVMList)
                {
                    try
                    {
                        AddTemplateWithFilter(ti);
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Log(ex, "");
                    }
                }

                // Images are fetched only after the list is filled, on a separate task, so the
                // list appears before its previews.
                StartGetItemsImage();
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
            finally
            {
                this.IsTemplateLoading = false;
            }
        }

        /// <summary>
        /// Loads each template's image on a pool thread from a snapshot of Templates; a failure on
        /// one item is logged and the loop goes on with the next.
        /// </summary>
        private void StartGetItemsImage()
        {
            Task.Factory.StartNew(() =>
            {
                foreach(var itemVM in this.Templates.ToList())
                {
                    try
                    {
                        itemVM.CacheImage();
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Log(ex, "");
                    }
                }
            });
        }

        /// <summary>
        /// This appends the template or inserts it at insertIdx. seriesID is parsed into a nullable
        /// int, so an ID that is not numeric leaves tSeriesType null.
        /// </summary>
        private void AddTemplateWithFilter(TemplateViewModel template,bool isInsert=false,int insertIdx=0)
        {
            string seriesID = this.SeriesID;
            int? tSeriesType = null;
            int seriesVal = 0;
            if(int.TryParse(seriesID,out seriesVal))
            {
                tSeriesType = seriesVal;
            }

            var fs = 0;
            var seriesTypes = template.GetSeriesTypes();
            if (fs != 0 && seriesTypes != null && !seriesTypes.Contains(tSeriesType.Value))
            {
                return;
            }

            // The insert path is used by AddItem, which computes insertIdx from a sorted copy of
            // Templates; other callers append.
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
        /// Gets or builds the view model for an info and adds it to Templates, then loads its image
        /// on a pool thread. With sort set, the position is found by adding it to a copy of
        /// Templates, sorting the copy and taking its index: for Templates [A, C] and a new B that
        /// sorts between them, the copy is [A, B, C], the index is 1, and B is inserted at 1.
        /// </summary>
        private void AddItem(SimpleTemplateInfo dataInfo,bool sort=false)
        {
            try
            {
                var itemVM = CacheAndGetTemplate(dataInfo);

                // A null view model means building it failed and was already logged, so nothing is
                // added.
                if (itemVM == null)
                    return;

                if (sort)
                {
                    var templates = this.Templates.ToList();
                    templates.Add(itemVM);
                    templates.Sort(new TemplateViewModelCompare());
                    var idx = templates.IndexOf(itemVM);
                    AddTemplateWithFilter(itemVM, true, idx);
                }
                else
                {
                    AddTemplateWithFilter(itemVM);
                }

                Task.Factory.StartNew(() =>
                    {
                        itemVM.CacheImage();
                    });
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }

        /// <summary>
        /// Removes the info's view model from both the cache and Templates, and the Templates
        /// removal is copied onto DisplayTemplates; an info whose Guid is not cached is ignored.
        /// </summary>
        private void RemoveItem(SimpleTemplateInfo objectInfo)
        {
            try
            {
                if (_templatesCache.ContainsKey(objectInfo.Guid))
                {
                    var itemVM = _templatesCache[objectInfo.Guid];
                    _templatesCache.Remove(objectInfo.Guid);
                    this.Templates.Remove(itemVM);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }

        /// <summary>
        /// Used for a Reset of Infos: empties the cache and Templates, and the Templates Reset
        /// clears DisplayTemplates too.
        /// </summary>
        private void ClearItems()
        {
            try
            {
                _templatesCache.Clear();
                this.Templates.Clear();
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }

        private void Infos_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The changes are applied in order on a worker thread under the reload lock. Most are
            // raised on the UI thread, which must not wait for the lock while its holder waits for
            // the UI thread to change Templates.
            _infosChanges = _infosChanges.ContinueWith(_ =>
            {
                lock (_reloadLock)
                {
                    try
                    {
                        // Old items are handled before new ones, so a replace that carries both
                        // removes the old view model and then adds the new one at its sorted
                        // place.
                        if (e.OldItems != null)
                        {
                            foreach (SimpleTemplateInfo ti in e.OldItems)
                            {
                                RemoveItem(ti);
                            }
                        }

                        if (e.NewItems != null)
                        {
                            foreach (SimpleTemplateInfo ti in e.NewItems)
                            {
                                AddItem(ti,true);
                            }
                        }

                        // A Reset carries no item lists, so the only way to follow it is to drop
                        // everything.
                        if (e.Action == NotifyCollectionChangedAction.Reset)
                        {
                            ClearItems();
                        }
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Log(ex, "");
                    }
                }
            }, TaskScheduler.Default);
        }

        /// <summary>
        /// Copies each change to Templates onto DisplayTemplates on the UI thread, aiming for the
        /// same index. If the item is no longer in Templates when this runs, IndexOf gives -1 and
        /// it goes first; if DisplayTemplates is shorter, for instance after a search, it is
        /// appended. Example: with 5 templates and 3 shown, a new item at index 4 is appended,
        /// while one at index 3 is inserted at 3.
        /// </summary>
        private void Templates_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UIAction.Run(() =>
            {
                try
                {
                    if (e.NewItems != null)
                    {
                        foreach (TemplateViewModel t in e.NewItems)
                        {
                            var idx = Templates.IndexOf(t);

                            if ( idx >= 0 && idx <= DisplayTemplates.Count)
                            {
                                DisplayTemplates.Insert(idx, t);
                            }
                            else if (idx < 0)
                            {
                                this.DisplayTemplates.Insert(0, t);
                            }
                            else if( idx>DisplayTemplates.Count)
                            {
                                this.DisplayTemplates.Add(t);
                            }
                        }
                    }

                    // Removal is by item, not by index, so it works whatever position the item
                    // holds in the filtered list.
                    if (e.OldItems != null)
                    {
                        foreach (TemplateViewModel t in e.OldItems)
                        {
                            this.DisplayTemplates.Remove(t);
                        }
                    }

                    // Templates.Clear raises a Reset without item lists, which is followed here by
                    // clearing the display.
                    if (e.Action == NotifyCollectionChangedAction.Reset)
                    {
                        this.DisplayTemplates.Clear();
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex, "");
                }
            });
        }

        /// <summary>
        /// Any change to what is shown may change whether the empty-result indicator applies, so it
        /// is re-raised.
        /// </summary>
        private void DisplayTemplates_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                OnPropertyChanged(() => IsEmptyDisplayResult);
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }

        /// <summary>
        /// Disposes each view model currently in Templates, taken from a snapshot; it does not
        /// empty the collections or detach any handlers.
        /// </summary>
        public virtual void Dispose()
        {
            if (Templates != null)
            {
                foreach (var t in Templates.ToList())
                {
                    t.Dispose();
                }
            }
        }

        #endregion Methods

        #region Search Command

        /// <summary>
        /// A new RelayCommand is returned on every read; setters raise "SearchCommand" so bindings
        /// re-read it, and it cannot run while a search is in progress.
        /// </summary>
        public ICommand SearchCommand
        {
            get
            {
                return new RelayCommand(
                    this.Search,
                    () =>
                    {
                        return !_isSearching;
                    });
            }
        }

        /// <summary>
        /// Rebuilds DisplayTemplates from a snapshot of Templates. An empty search text shows every
        /// template, and a template with no name is always kept. Otherwise string.Contains is
        /// ordinal and case-sensitive: "Lab" matches "Label1" but not "label1". Later changes to
        /// Templates are still copied in by Templates_CollectionChanged, whatever the filter.
        /// </summary>
        public void Search()
        {
            try
            {
                _isSearching = true;

                var templateVMList = this.Templates.ToList();

                DisplayTemplates.Clear();

                foreach (var templateVM in templateVMList)
                {
                    if (string.IsNullOrEmpty(SearchText))
                    {
                        DisplayTemplates.Add(templateVM);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(templateVM.Name))
                        {
                            DisplayTemplates.Add(templateVM);
                        }
                        else
                        {
                            if (templateVM.Name.Contains(SearchText))
                            {
                                DisplayTemplates.Add(templateVM);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
            finally
            {
                _isSearching = false;
            }
        }

        #endregion Search Command

        #region Clear Command

        public ICommand ClearCommand
        {
            get
            {
                return new RelayCommand(
                    this.Clear,
                    () =>
                    {
                        return !IsClearing;
                    });
            }
        }

        /// <summary>
        /// Asks for confirmation with a dialog whose check box decides whether local files are
        /// deleted too; on OK each template is deleted on a pool thread. IsClearing stays set until
        /// that work ends, so Refresh stays disabled meanwhile. Cancelling clears the flag at once.
        /// </summary>
        public void Clear()
        {
            try
            {
                IsClearing = true;

                var messageBox = new WPF.Views.DeleteLocalFileDialogView(ResourceUtil.GetString("Home.Option.Toolbar.Clear.CloudFiles.MsgTip"));

                if (messageBox.ShowDialog() == MessageBoxResult.OK)
                {
                    bool isDeleteFile = (messageBox.IsCheckedOption ?? false);

                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            MouseUtil.SetCursor(Cursors.Wait);

                            // A snapshot, so the loop is not affected if Templates changes while
                            // templates are being deleted.
                            var templateVMList = this.Templates.ToList();
                            var privateList = this.PrivateTemplateList;

                            foreach (var templateVM in templateVMList)
                            {
                                templateVM.Delete(isDeleteFile, privateList);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogUtil.Log(ex, "");
                        }
                        finally
                        {
                            // The flag is held for a further second after the deletions, then
                            // cloud storage usage is refreshed so the quota shown matches the
                            // removed files.
                            Thread.Sleep(1000);
                            IsClearing = false;
                            MouseUtil.SetCursor(Cursors.Arrow);

                            AppViewModel.Instance.User.RefreshUserCloudStorageAsync();
                        }
                    });
                }
                else
                {
                    IsClearing = false;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
                IsClearing = false;
            }
        }

        #endregion ClearCommand

        #region Refresh Command

        /// <summary>
        /// Can run only when CanRefreshData is true, that is, when none of the busy flags is set.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return new RelayCommand(
                    this.Refresh,
                    () =>
                    {
                        return this.CanRefreshData;
                    });
            }
        }

        /// <summary>
        /// Runs on a pool thread: refreshes the printers and then reloads templates. IsRefreshing
        /// is set for the whole run, alongside the IsInitializing that Reload sets, and the cursor
        /// shows a wait state until the finally block.
        /// </summary>
        public void Refresh()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    IsRefreshing = true;

                    MouseUtil.SetCursor(Cursors.Wait);

                    AppViewModel.Instance.RefreshPrinters();

                    Reload();
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex, "");
                }
                finally
                {
                    IsRefreshing = false;

                    MouseUtil.SetCursor(Cursors.Arrow);
                }
            });

        }

        #endregion RefreshCommand

        #region UploadCommand


        public ICommand UploadCommand
        {
            get
            {
                return new RelayCommand(
                    Upload,
                    () =>
                    {
                        return !IsUploading;
                    });
            }
        }


        /// <summary>
        /// Uploads one local label file. The flow: refuse to start while busy, ask the user to log
        /// in if needed, check storage on an STA task, then on the UI thread pick a file and save
        /// it with the cloud save type. The file dialog shows only the label extension: for an
        /// extension value ext, DefaultExt is ".ext" and Filter is "*.ext|*.ext".
        /// </summary>
        public void Upload()
        {
            try
            {
                if (IsUploading)
                    return;

                IsUploading = true;

                // If the user is still not logged in after the login prompt, the upload is dropped
                // and the flag is cleared before returning.
                if (!this.User.IsLogined)
                {
                    Commands.Login();

                    if (!this.User.IsLogined)
                    {
                        IsUploading = false;
                        return;
                    }
                }

                UIAction.STAAsync(() =>
                {
                    try
                    {
                        // Storage usage is refreshed first so that CanUploadTemplate reflects the
                        // current quota.
                        AppViewModel.Instance.User.RefreshUserCloudStorage();

                        if (!AppViewModel.Instance.User.CanUploadTemplate)
                        {
                            UIAction.Run(() =>
                            {
                                WPF.Windows.CustomMessageBox.Show(ResourceUtil.GetString("Home.Option.CloudFiles.Limit.NoSpace"));
                            });

                            // The return is inside the try, so the finally below still clears
                            // IsUploading.
                            return;
                        }

                        UIAction.Run(() =>
                        {
                            try
                            {
                                var dlg = new OpenFileDialog();
                                dlg.Multiselect = false;

                                var exten = "." + AppViewModel.Instance.LabelFileExtension;

                                dlg.DefaultExt = exten;
                                dlg.Filter = string.Format("*.{0}|*.{0}", AppViewModel.Instance.LabelFileExtension);
                                dlg.Title = ResourceUtil.GetString("Home.Option.Toolbar.Upload.CloudFiles.MsgTip");

                                bool? isOk = dlg.ShowDialog();

                                // ShowDialog returns null or false when the user cancels, and then
                                // nothing is saved.
                                if (isOk != null && isOk.Value)
                                {
                                    string file = dlg.FileName;
                                    if (File.Exists(file))
                                    {
                                        LabelViewModel vm = AppViewModel.Instance.GetLabelViewModelForOpen(file);

                                        // A null view model means the file could not be opened as
                                        // a label, and the user is told so.
                                        if (vm == null)
                                        {
                                            WPF.Windows.CustomMessageBox.Show(ResourceUtil.GetString("Home.Option.Toolbar.Upload.CloudFiles.OpenFail"));
                                            return;
                                        }

                                        // Saving with CloudRefreshSave is what sends the opened
                                        // label to cloud storage.
                                        vm.Save(Documents.ViewModels.LabelSaveType.CloudRefreshSave);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LogUtil.Log(ex, "");
                            }

                        });

                    }
                    catch (Exception ex)
                    {
                        LogUtil.Log(ex, "");
                    }
                    finally
                    {
                        IsUploading = false;
                    }

                });
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
                IsUploading = false;
            }
        }

        #endregion UploadCommand
    }
}
