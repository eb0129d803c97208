/*
 * Lets the user browse shared public templates by classification, filtered by printer series and
 * search text, and page through them. ReLoad reads template infos from the app's public template
 * list and groups them by template type in _infosCache. ReloadClassification then builds the root
 * and flattened classification lists from the current language's classification data, keeping only
 * entries that have matching templates. Selecting a classification builds TemplateViewModels on a
 * background task and puts them in SelectedItems. The search filter and pager then copy one page
 * into DisplaySelectedItems and start loading preview images for that page and nearby items.
 * _templatesLoadVersion drops results from loads that a newer selection has replaced, and
 * UIAction.Run moves display updates onto the UI thread.
 */
using Avalonia.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using norlenex.Print;
using norlenex.Print.Series;
using Norlenex.Templates;
using Norlenex.Templates.Cloud;
using norlenex.Util;
using Norlenex.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace norlenex.Editor.ViewModels.Options
{
    /// <summary>
    /// One entry in the home options list, exposing name, tip text and icon alongside the
    /// shared-template browser state.
    /// </summary>
    public class SharedFilesViewModel : ObservableObject, IOptionViewModel
    {
        private PublicTemplateList _publicTemplateList;
        private Norlenex.Templates.TemplateClassificationList _templateClassification;
        private bool _isSearching = false;
        private string _name;
        private string _tipText;
        private Avalonia.Media.Geometry _iconGeo;
        private bool _isSelected;
        private string _searchText;
        private bool _isInitializing = false;
        private bool _isClassLoading = false;
        private bool isRefreshing = false;
        private PrinterSeries _printerSeries;
        private ObservableCollection<Classification> _rootClassifications;
        private ObservableCollection<Classification> _classifications;
        private ObservableCollection<Classification> _allClassifications;
        private Classification _selectedRootClassification;
        private Classification _selectedClassification;
        private ObservableCollection<TemplateViewModel> _selectedItems;
        private ObservableCollection<TemplateViewModel> _displaySelectedItems;
        private int _currentPage = 1;
        /// <summary>
        /// Set by OnViewAttached and OnViewDetached, which the view calls; marked volatile because
        /// background tasks also touch this view model.
        /// </summary>
        private volatile bool _isViewAttached;
        /// <summary>
        /// True once ApplyCurrentPageToDisplay has filled DisplaySelectedItems. ShowTemplates sets
        /// it back to false so that OnViewAttached rebuilds the page instead of reusing stale
        /// items.
        /// </summary>
        private volatile bool _displayReady;
        /// <summary>
        /// Cancels the preview-image batch that is currently running. ApplyCurrentPageToDisplay
        /// replaces it, and CancelPreviewLoading cancels and clears it.
        /// </summary>
        private CancellationTokenSource _cacheImageCts;
        /// <summary>
        /// Incremented on each SelectedClassification change. A background load captures its own
        /// value and gives up if the counter has moved on, so only the newest selection reaches the
        /// display.
        /// </summary>
        private int _templatesLoadVersion;
        private RelayCommand _firstPageCommand;
        private RelayCommand _previousPageCommand;
        private RelayCommand _nextPageCommand;
        private RelayCommand _lastPageCommand;
        /// <summary>
        /// Public template infos grouped by TemplateType, filled by ReLoad. Keys are compared with
        /// classification_id values, so a template type and a child classification share the same
        /// id.
        /// </summary>
        Dictionary<int, List<SimpleTemplateInfo>> _infosCache = new Dictionary<int, List<SimpleTemplateInfo>>();
        /// <summary>
        /// Serializes replacement of SelectedItems when several background loads reach
        /// ShowTemplates at the same time.
        /// </summary>
        private readonly object _showTemplatesLock = new object();
        /// <summary>
        /// The search-filtered list that paging works on. TotalCount and each page slice are taken
        /// from it, and it is swapped only inside UIAction.Run.
        /// </summary>
        private List<TemplateViewModel> _displaySource = new List<TemplateViewModel>();

        /// <summary>
        /// The handler is removed before it is added so it is never attached twice. The first
        /// ReLoad runs on a background task so the constructor returns before any template files
        /// are read.
        /// </summary>
        public SharedFilesViewModel()
        {
            AppViewModel.Instance.LanguageChanged -= Instance_LanguageChanged;
            AppViewModel.Instance.LanguageChanged += Instance_LanguageChanged;

            Task.Factory.StartNew(() => { ReLoad(); });
        }

        #region 系统栏
        public string Name
        {
            get
            {
                // Resolved lazily from resources; Instance_LanguageChanged sets the field back to
                // null so the next read picks up the new language.
                _name ??= norlenex.Util.ResourceUtil.GetString("Home.Option.SharedFiles");
                return _name;
            }
            set
            {
                if (_name == value)
                    return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        public string TipText
        {
            get
            {
                _tipText ??= norlenex.Util.ResourceUtil.GetString("Home.Option.SharedFiles");
                return _tipText;
            }
            set
            {
                if (_tipText == value)
                    return;
                _tipText = value;
                OnPropertyChanged(nameof(TipText));
            }
        }
        public Avalonia.Media.Geometry IconGeo
        {
            get
            {
                _iconGeo ??= ResourceUtil.GetObject("Geometrys.Icons.Home.Options.SharedFiles") as Avalonia.Media.Geometry;
                return _iconGeo;
            }
            set
            {
                if (_iconGeo == value)
                    return;
                _iconGeo = value;
                OnPropertyChanged(nameof(IconGeo));
            }
        }
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
        #endregion

        #region 搜索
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
                OnPropertyChanged(nameof(SearchText));
            }
        }
        #endregion

        #region 共享企业数据
        public bool IsInitializing
        {
            get => _isInitializing;
            set
            {
                if (_isInitializing == value)
                    return;
                _isInitializing = value;
                OnPropertyChanged(nameof(IsInitializing));
                OnPropertyChanged(nameof(CanRefreshData));
            }
        }
        public bool IsClassLoading
        {
            get => _isClassLoading;
            set
            {
                if (_isClassLoading == value)
                    return;
                _isClassLoading = value;
                OnPropertyChanged(nameof(IsClassLoading));
                OnPropertyChanged(nameof(CanRefreshData));
            }
        }
        /// <summary>
        /// The IsInitializing, IsClassLoading and IsRefreshing setters each raise a change for this
        /// property, so the refresh command's state follows all three flags.
        /// </summary>
        public bool CanRefreshData => !IsInitializing && !IsClassLoading && !IsRefreshing;
        public bool IsRefreshing { get => isRefreshing; set { isRefreshing = value; OnPropertyChanged(nameof(IsRefreshing)); OnPropertyChanged(nameof(CanRefreshData)); } }
        public PrinterSeries PrinterSeries
        {
            // Resolution order: the series name saved in settings, then the series of the selected
            // printer looked up through PrinterManger, then the first entry in PrinterSeriesList.
            // For example, an empty setting plus a printer with a SeriesType takes that series'
            // name. The resolved ID is also pushed to AppViewModel.Instance.CurrentPrinterSeries.
            get
            {
                if (_printerSeries == null)
                {
                    string seriesName = AppViewModel.Instance.Settings.PrinterSeries;
                    if (string.IsNullOrWhiteSpace(seriesName))
                    {
                        IPrinter printer = AppViewModel.Instance.SelectedPrinter;
                        if (printer != null)
                        {
                            if (printer.SeriesType.HasValue)
                            {
                                var p = AppViewModel.Instance.PrinterManger.GetPrinterSeries(printer.SeriesType.Value, printer.Name);
                                if (p != null)
                                    seriesName = p.Name;
                            }
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(seriesName))
                        _printerSeries = AppViewModel.PrinterSeriesList.FirstOrDefault(p => p.Name == seriesName);
                    if (_printerSeries == null)
                        _printerSeries = AppViewModel.PrinterSeriesList.FirstOrDefault();
                    if (_printerSeries != null)
                    {
                        AppViewModel.Instance.CurrentPrinterSeries = _printerSeries.ID;
                    }
                }
                return _printerSeries;
            }
            // Saves the new series ID and name to app state and settings. It then rebuilds the
            // classification tree on a background task, because which templates match depends on
            // the series.
            set
            {
                if (_printerSeries == value)
                    return;
                _printerSeries = value;
                OnPropertyChanged(nameof(PrinterSeries));
                OnPropertyChanged(nameof(SeriesID));
                if (PrinterSeries != null)
                {
                    AppViewModel.Instance.CurrentPrinterSeries = PrinterSeries.ID;
                    AppViewModel.Instance.Settings.PrinterSeries = PrinterSeries.Name;
                }
                Task.Factory.StartNew(() =>
                {
                    ReloadClassification();
                });
            }
        }
        public string SeriesID
        {
            // Returns null when there is no series, which turns off series filtering in
            // ReloadClassification and GetClassTemplates. A series with ID "-1" is filtered as
            // "1".
            get
            {
                if (PrinterSeries == null)
                    return null;
                if (PrinterSeries.ID == (-1).ToString())
                    return 1.ToString();
                return PrinterSeries.ID;
            }
        }
        public PrinterSeriesViewModel PrinterSeriesVM
        {
            // Finds the view model that wraps the current PrinterSeries model by comparing model
            // references.
            get
            {
                if (PrinterSeries != null)
                {
                    return PrinterSeriesVMList.FirstOrDefault(p => p.Model == PrinterSeries);
                }
                return null;
            }
            set
            {
                if (PrinterSeriesVM != value)
                {
                    PrinterSeries = value.Model;
                    OnPropertyChanged(nameof(PrinterSeriesVM));
                }
            }
        }
        public List<PrinterSeriesViewModel> PrinterSeriesVMList => AppViewModel.PrinterSeriesVMList;
        public ObservableCollection<Classification> RootClassifications
        {
            get
            {
                _rootClassifications ??= new ObservableCollection<Classification>();
                return _rootClassifications;
            }
            private set
            {
                if (_rootClassifications == value)
                    return;
                _rootClassifications = value;
                OnPropertyChanged(nameof(RootClassifications));
            }
        }
        public ObservableCollection<Classification> Classifications
        {
            get
            {
                _classifications ??= new ObservableCollection<Classification>();
                return _classifications;
            }
            private set
            {
                if (_classifications == value)
                    return;
                _classifications = value;
                OnPropertyChanged(nameof(Classifications));
            }
        }
        public ObservableCollection<Classification> AllClassifications
        {
            get
            {
                _allClassifications ??= new ObservableCollection<Classification>();
                return _allClassifications;
            }
            private set
            {
                if (_allClassifications == value)
                    return;
                _allClassifications = value;
                OnPropertyChanged(nameof(AllClassifications));
            }
        }
        /// <summary>
        /// Each read builds a new "all" entry with is_all set to 1 and no children.
        /// ReloadClassification puts it at the head of AllClassifications, and GetClassTemplates
        /// handles it through its IsAll() branch.
        /// </summary>
        public static Classification AllClassificationInstance { get => new Classification { is_all = true ? 1 : 0, classification_name = ResourceUtil.GetString("Home.Option.Classifications.All.SharedFiles"), children = new List<Classification>() }; }
        public Classification SelectedRootClassification
        {
            get
            {
                return _selectedRootClassification;
            }
            // Rebuilds Classifications from the new root's children and selects the first one, and
            // that selection starts a template load. A null root or a root without children leaves
            // Classifications empty and sets SelectedClassification to null.
            set
            {
                if (_selectedRootClassification != value)
                {
                    _selectedRootClassification = value;
                    ObservableCollectionHelper.Do(Classifications, NotifyCollectionChangedAction.Reset, null);
                    if (value != null && value.children != null)
                    {
                        foreach (var m in value.children)
                        {
                            ObservableCollectionHelper.Do(Classifications, NotifyCollectionChangedAction.Add, m);
                        }
                    }
                    SelectedClassification = Classifications.FirstOrDefault();
                    OnPropertyChanged(nameof(SelectedRootClassification));
                }
            }
        }
        public Classification SelectedClassification
        {
            get
            {
                return _selectedClassification;
            }
            // The new value is captured in a local and the version is incremented before the
            // background task starts. If A is selected at version 5 and B at version 6 before A
            // finishes, A's task sees 5 != 6 and throws its templates away.
            set
            {
                if (_selectedClassification != value)
                {
                    _selectedClassification = value;
                    OnPropertyChanged(nameof(SelectedClassification));
                    var classification = value;
                    int loadVersion = Interlocked.Increment(ref _templatesLoadVersion);
                    Task.Factory.StartNew(() =>
                    {
                        List<TemplateViewModel> templates = GetClassTemplates(classification);
                        if (loadVersion != Volatile.Read(ref _templatesLoadVersion))
                            return;
                        ShowTemplates(templates, loadVersion);
                    });
                }
            }
        }
        public ObservableCollection<TemplateViewModel> SelectedItems
        {
            get
            {
                _selectedItems ??= new ObservableCollection<TemplateViewModel>();
                return _selectedItems;
            }
            private set
            {
                if (_selectedItems == value)
                    return;
                _selectedItems = value;
                OnPropertyChanged(nameof(SelectedItems));
            }
        }
        /// <summary>
        /// Holds only the items of the current page, as chosen by ApplyCurrentPageToDisplay, not
        /// the whole filtered result.
        /// </summary>
        public ObservableCollection<TemplateViewModel> DisplaySelectedItems
        {
            get
            {
                _displaySelectedItems ??= new ObservableCollection<TemplateViewModel>();
                return _displaySelectedItems;
            }
            private set
            {
                if (_displaySelectedItems == value)
                    return;
                _displaySelectedItems = value;
                OnPropertyChanged(nameof(DisplaySelectedItems));
                OnPropertyChanged(nameof(IsEmptyDisplayResult));
            }
        }
        /// <summary>
        /// Raised by the DisplaySelectedItems setter, by DisplaySelectedItems_CollectionChanged and
        /// by ApplyCurrentPageToDisplay.
        /// </summary>
        public bool IsEmptyDisplayResult => DisplaySelectedItems.Count == 0;
        #endregion

        #region 初始化数据
        /// <summary>
        /// Clears the cached localized strings so their getters read them again. It then starts
        /// ReLoad in the background, because the classification data is taken from a dictionary
        /// keyed by language ID.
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
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
            try
            {
                Task.Factory.StartNew(() => { ReLoad(); });
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }
        /// <summary>
        /// Returns at once if a load is already under way, so overlapping calls from the
        /// constructor, a language change and Refresh do not run together. The finally block clears
        /// IsInitializing even when loading fails.
        /// </summary>
        private void ReLoad()
        {
            try
            {
                if (IsInitializing)
                    return;
                IsInitializing = true;
                //加载数据
                _templateClassification = AppViewModel.Instance.TemplateClassificationsDicionary[AppViewModel.Instance.Settings.Language.ID];
                // Handlers are removed and then added again so that repeated ReLoad calls leave
                // exactly one subscription on each collection.
                SelectedItems.CollectionChanged -= SelectedItems_CollectionChanged;
                SelectedItems.CollectionChanged += SelectedItems_CollectionChanged;
                DisplaySelectedItems.CollectionChanged -= DisplaySelectedItems_CollectionChanged;
                DisplaySelectedItems.CollectionChanged += DisplaySelectedItems_CollectionChanged;
                ObservableCollectionHelper.Do(SelectedItems, NotifyCollectionChangedAction.Reset, null);
                _infosCache.Clear();
                _publicTemplateList = AppViewModel.Instance.PublicTemplateList;
                // ToList iterates over a snapshot rather than the live Infos collection.
                foreach (var info in _publicTemplateList.Infos.ToList())
                {
                    var path = _publicTemplateList.GetLocalDataFilePath(info);
                    // Infos that lack a series or client type get them from their local data file.
                    // The info objects are changed in place, so later series filtering sees these
                    // values.
                    if (string.IsNullOrEmpty(info.PrinterSeries) || info.ClientType == null)
                    {
                        var t = JsonUtil.Read<Norlenex.Templates.Mobile.Template>(path);
                        if (t != null)
                        {
                            info.PrinterSeries = t.series;
                            info.ClientType = (ClientType)t.tClientType;
                        }
                    }
                    if (!_infosCache.ContainsKey(info.TemplateType))
                    {
                        _infosCache[info.TemplateType] = [];
                    }
                    _infosCache[info.TemplateType].Add(info);
                }
                ReloadClassification();
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
            finally
            {
                IsInitializing = false;
            }
        }
        /// <summary>
        /// Keeps the infos that match the current series and collects their distinct template
        /// types. It rebuilds the root classifications with only the children whose id is among
        /// those types, drops roots left empty, and flattens the children into AllClassifications
        /// after the "all" entry.
        /// </summary>
        private void ReloadClassification()
        {
            try
            {
                IsClassLoading = true;
                ObservableCollectionHelper.Do(SelectedItems, NotifyCollectionChangedAction.Reset, null);
                List<SimpleTemplateInfo> temps = new List<SimpleTemplateInfo>();
                string seriesID = SeriesID;
                bool filterBySeries = !string.IsNullOrWhiteSpace(seriesID);
                foreach (var item in _infosCache.ToList())
                {
                    foreach (var m in item.Value)
                    {
                        // PrinterSeries is a comma-separated list compared as whole tokens. For
                        // "1,3,7", the ID "3" matches, but "13" never matches "1". An info with no
                        // PrinterSeries matches every series.
                        if (!filterBySeries
                            || m.PrinterSeries == null
                            || m.PrinterSeries.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Contains(seriesID))
                        {
                            temps.Add(m);
                        }
                    }
                }
                var templateTypes = temps.Select(x => x.TemplateType).Distinct().ToList();
                ObservableCollectionHelper.Do(RootClassifications, NotifyCollectionChangedAction.Reset, null);
                ObservableCollectionHelper.Do(Classifications, NotifyCollectionChangedAction.Reset, null);
                ObservableCollectionHelper.Do(AllClassifications, NotifyCollectionChangedAction.Reset, null);

                foreach (var info in _templateClassification.Infos.ToList())
                {
                    if (info.Detail != null && info.Detail.children != null)
                    {
                        // A new Classification holds the filtered children, so
                        // info.Detail.children itself is left untouched.
                        var temp = new Classification
                        {
                            classification_id = info.Detail.classification_id,
                            classification_name = info.Detail.classification_name,
                            parent_id = info.Detail.parent_id,
                            is_all = info.Detail.is_all,
                            children = new List<Classification>()
                        };
                        foreach (var item in info.Detail.children)
                        {
                            if (templateTypes.Contains(item.classification_id))
                            {
                                temp.children.Add(item);
                            }
                        }
                        if (temp.children.Count > 0)
                        {
                            ObservableCollectionHelper.Do(RootClassifications, NotifyCollectionChangedAction.Add, temp);
                        }
                    }
                }
                // A snapshot of the roots is flattened, so AllClassifications lists each child
                // once, in root order.
                var list = RootClassifications.ToList();
                ObservableCollectionHelper.Do(AllClassifications, NotifyCollectionChangedAction.Reset, null);
                ObservableCollectionHelper.Do(AllClassifications, NotifyCollectionChangedAction.Add, AllClassificationInstance);
                foreach (var info in list)
                {
                    foreach (var cla in info.children)
                    {
                        ObservableCollectionHelper.Do(AllClassifications, NotifyCollectionChangedAction.Add, cla);
                    }
                }
                // Selecting the first entry (the "all" entry) goes through the
                // SelectedClassification setter, which starts the template load for the new tree.
                SelectedClassification = AllClassifications.FirstOrDefault();
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
            finally
            {
                IsClassLoading = false;
            }
        }
        /// <summary>
        /// A null classification gives an empty list. The "all" entry gathers every cached group;
        /// any other entry uses the group under its classification_id. Each info that passes the
        /// series check becomes a view model, and children are then added by recursion. Any
        /// exception is logged and an empty list is returned.
        /// </summary>
        private List<TemplateViewModel> GetClassTemplates(Classification classification)
        {
            List<TemplateViewModel> templates = new List<TemplateViewModel>();
            if (classification == null)
                return templates;
            try
            {
                string seriesID = SeriesID;
                bool filterBySeries = !string.IsNullOrWhiteSpace(seriesID);
                List<SimpleTemplateInfo> infos = new List<SimpleTemplateInfo>();
                if (classification.IsAll())
                {
                    foreach (var item in _infosCache.ToList())
                    {
                        infos.AddRange(item.Value);
                    }
                }
                else
                {
                    // When the id has no cached group, the method returns here, so that
                    // classification's children are not visited either.
                    if (!_infosCache.ContainsKey(classification.classification_id))
                        return templates;
                    infos.AddRange(_infosCache[classification.classification_id]);
                }
                foreach (var info in infos)
                {
                    if (!filterBySeries
                        || info.PrinterSeries == null
                        || info.PrinterSeries.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Contains(seriesID))
                    {
                        var svm = GetTemplateViewModel(info);
                        if (svm != null)
                            templates.Add(svm);
                    }
                }
                if (classification.children != null)
                {
                    foreach (var item in classification.children)
                    {
                        templates.AddRange(GetClassTemplates(item));
                    }
                }
                return templates;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
                return new List<TemplateViewModel>();
            }
        }
        /// <summary>
        /// Returns null when the template's local data file is missing, so such templates are left
        /// out of the list instead of being shown without data.
        /// </summary>
        private TemplateViewModel GetTemplateViewModel(SimpleTemplateInfo info)
        {
            try
            {
                var filePath = _publicTemplateList.GetLocalDataFilePath(info);
                if (!File.Exists(filePath))
                    return null;
                return new TemplateViewModel(DataOwner.Public, info.Name, filePath, info.PreviewImage, info.BackgroundImage)
                {
                    Width = info.Width,
                    Height = info.Height,
                    PrinterSeries = info.PrinterSeries
                };
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
                return null;
            }
        }
        #endregion

        #region 分页
        public int CurrentPage
        {
            get => _currentPage;
            // The value is clamped against TotalCount through HomeOptionPager.ClampPage. Only a
            // real change refreshes the page items and the pager state, so stepping past either
            // end does nothing.
            set
            {
                var clamped = HomeOptionPager.ClampPage(value, TotalCount);
                if (_currentPage == clamped) return;
                _currentPage = clamped;
                OnPropertyChanged(nameof(CurrentPage));
                ApplyCurrentPageToDisplay();
                NotifyPagerProperties();
            }
        }

        public int TotalCount => _displaySource?.Count ?? 0;
        public int TotalPages => HomeOptionPager.TotalPages(TotalCount);
        /// <summary>
        /// Both checks require at least one item, so an empty result disables all four navigation
        /// commands.
        /// </summary>
        public bool CanGoPreviousPage => CurrentPage > 1 && TotalCount > 0;
        public bool CanGoNextPage => CurrentPage < TotalPages && TotalCount > 0;
        public bool IsPagerVisible => TotalCount > 0;
        public string PageInfoText => HomeOptionPager.FormatPageInfo(CurrentPage, TotalPages, TotalCount);

        /// <summary>
        /// Each command is created once and cached. NotifyPagerProperties re-queries their
        /// can-execute state after the page or the source changes.
        /// </summary>
        public RelayCommand FirstPageCommand => _firstPageCommand ??= new RelayCommand(() => CurrentPage = 1, () => CanGoPreviousPage);
        public RelayCommand PreviousPageCommand => _previousPageCommand ??= new RelayCommand(() => CurrentPage--, () => CanGoPreviousPage);
        public RelayCommand NextPageCommand => _nextPageCommand ??= new RelayCommand(() => CurrentPage++, () => CanGoNextPage);
        public RelayCommand LastPageCommand => _lastPageCommand ??= new RelayCommand(() => CurrentPage = TotalPages, () => CanGoNextPage);

        /// <summary>
        /// If a page is already displayed, it is applied again, which restarts the preview loading
        /// that OnViewDetached cancelled. Otherwise the display is rebuilt from SelectedItems, and
        /// it goes back to page 1 only when there is no display source yet.
        /// </summary>
        public void OnViewAttached()
        {
            _isViewAttached = true;
            if (_displayReady && DisplaySelectedItems.Count > 0)
            {
                ApplyCurrentPageToDisplay();
                return;
            }
            ShowPagedTemplates(SelectedItems, resetToFirstPage: _displaySource.Count == 0);
        }

        public void OnViewDetached()
        {
            // Marks the view as gone and stops any preview images still loading.
            _isViewAttached = false;
            CancelPreviewLoading();
        }

        /// <summary>
        /// Cancels, disposes and clears the field, so a second call finds null and does nothing.
        /// </summary>
        private void CancelPreviewLoading()
        {
            _cacheImageCts?.Cancel();
            _cacheImageCts?.Dispose();
            _cacheImageCts = null;
        }

        /// <summary>
        /// Raises a change for every value derived from _displaySource or the page, and refreshes
        /// the can-execute state of the four page commands.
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
        #endregion

        #region 显示模板
        /// <summary>
        /// SelectedItems is replaced under the lock with its handler detached, so the replacement
        /// does not also trigger a repage that keeps the old page. Paging then runs on the UI
        /// thread from page 1. A loadVersion of 0 skips the version check.
        /// </summary>
        private void ShowTemplates(List<TemplateViewModel> templates, int loadVersion = 0)
        {
            try
            {
                var list = templates ?? new List<TemplateViewModel>();
                lock (_showTemplatesLock)
                {
                    SelectedItems.CollectionChanged -= SelectedItems_CollectionChanged;
                    try
                    {
                        ObservableCollectionHelper.ReplaceAll(SelectedItems, list);
                    }
                    finally
                    {
                        SelectedItems.CollectionChanged += SelectedItems_CollectionChanged;
                    }
                }
                UIAction.Run(() =>
                {
                    // Checked again because this code can run on the UI thread after a newer
                    // selection has already started.
                    if (loadVersion != 0 && loadVersion != Volatile.Read(ref _templatesLoadVersion))
                        return;
                    _displayReady = false;
                    ShowPagedTemplates(list, resetToFirstPage: true);
                });
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// Applies the search filter on the calling thread. It then, on the UI thread, stops old
        /// previews, swaps in the new source, resets or clamps the page and updates the display.
        /// </summary>
        private void ShowPagedTemplates(IEnumerable<TemplateViewModel> templates, bool resetToFirstPage)
        {
            var source = FilterForDisplay(templates?.ToList());
            UIAction.Run(() =>
            {
                CancelPreviewLoading();
                _displaySource = source;
                if (resetToFirstPage || _currentPage < 1)
                    _currentPage = 1;
                // Clamping after a possible reset keeps a page kept from an earlier, longer list
                // within the new item count.
                _currentPage = HomeOptionPager.ClampPage(_currentPage, TotalCount);
                NotifyPagerProperties();
                ApplyCurrentPageToDisplay();
            });
        }

        /// <summary>
        /// Takes the current page slice and a wider set of cached items through the list extensions
        /// with an argument of 3. It shows the page and releases preview images outside the cached
        /// set, then loads previews with the visible page first.
        /// </summary>
        private void ApplyCurrentPageToDisplay()
        {
            var pageItems = _displaySource.GetPageItems(CurrentPage);
            var cacheItems = _displaySource.GetCachedPageItems(CurrentPage, 3);

            ObservableCollectionHelper.ReplaceAll(DisplaySelectedItems, pageItems);
            _displayReady = true;
            OnPropertyChanged(nameof(IsEmptyDisplayResult));

            // Loads still in flight are cancelled before images are released, and a new token
            // source is stored for the next batch.
            CancelPreviewLoading();
            ReleasePreviewImagesOutside(cacheItems);

            var cts = new CancellationTokenSource();
            _cacheImageCts = cts;
            StartGetItemsImage(OrderPreviewLoad(pageItems, cacheItems), cts.Token);
        }

        /// <summary>
        /// Releases the preview image of every item in _displaySource that is not in keep. A null
        /// or empty keep releases them all. keep is reused as is when it is already a HashSet.
        /// </summary>
        private void ReleasePreviewImagesOutside(ICollection<TemplateViewModel> keep)
        {
            if (_displaySource == null || _displaySource.Count == 0)
                return;
            HashSet<TemplateViewModel> keepSet = keep is { Count: > 0 }
                ? (keep as HashSet<TemplateViewModel> ?? new HashSet<TemplateViewModel>(keep))
                : null;

            foreach (var x in _displaySource)
            {
                if (x == null)
                    continue;
                if (keepSet != null && keepSet.Contains(x))
                    continue;
                x.ReleasePreviewImage();
            }
        }

        /// <summary>
        /// Visible page items come first and cached neighbours after them, with nulls and
        /// duplicates skipped. For a page [A,B] and cache items [Z,A,B,C], the result is [A,B,Z,C].
        /// </summary>
        private static List<TemplateViewModel> OrderPreviewLoad(List<TemplateViewModel> pageItems, List<TemplateViewModel> cacheItems)
        {
            var ordered = new List<TemplateViewModel>(cacheItems?.Count ?? pageItems.Count);
            var seen = new HashSet<TemplateViewModel>();

            if (pageItems != null)
            {
                foreach (var x in pageItems)
                {
                    if (x != null && seen.Add(x))
                        ordered.Add(x);
                }
            }

            if (cacheItems != null)
            {
                foreach (var x in cacheItems)
                {
                    if (x != null && seen.Add(x))
                        ordered.Add(x);
                }
            }

            return ordered;
        }

        /// <summary>
        /// An empty SearchText keeps every item, and items without a name are always kept. Other
        /// names must contain the text as an ordinal, case-sensitive substring, so "Box" keeps "Box
        /// label" but drops "box label".
        /// </summary>
        private List<TemplateViewModel> FilterForDisplay(List<TemplateViewModel> infos)
        {
            var result = new List<TemplateViewModel>();
            if (infos == null)
                return result;

            foreach (var info in infos)
            {
                if (string.IsNullOrEmpty(SearchText))
                {
                    result.Add(info);
                    continue;
                }
                if (string.IsNullOrEmpty(info.Name))
                {
                    result.Add(info);
                    continue;
                }
                if (info.Name.Contains(SearchText))
                {
                    result.Add(info);
                }
            }
            return result;
        }

        /// <summary>
        /// Starts the image batch without awaiting it. A List is passed through as is; any other
        /// IList is copied first.
        /// </summary>
        private void StartGetItemsImage(IList<TemplateViewModel> items, CancellationToken token)
        {
            if (items == null || items.Count == 0)
                return;
            _ = CacheImagesBatch(items as List<TemplateViewModel> ?? new List<TemplateViewModel>(items), token);
        }

        /// <summary>
        /// Loads images one at a time and checks for cancellation before each item. A failing item
        /// is logged and the loop moves on; ConfigureAwait(false) lets the loop continue off the UI
        /// thread.
        /// </summary>
        private static async Task CacheImagesBatch(IList<TemplateViewModel> items, CancellationToken token)
        {
            foreach (var t in items)
            {
                if (token.IsCancellationRequested)
                    break;
                try
                {
                    await t.CacheImage(token).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
            }
        }
        /// <summary>
        /// Reset notifications are ignored. Other changes repage the display while keeping the
        /// current page where the new item count allows it.
        /// </summary>
        private void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
                return;
            UIAction.Run(() =>
            {
                try
                {
                    ShowPagedTemplates(SelectedItems, resetToFirstPage: false);
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
            });
        }
        /// <summary>
        /// Keeps the empty-result flag in step with adds and removes on the displayed page.
        /// </summary>
        private void DisplaySelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                OnPropertyChanged(nameof(IsEmptyDisplayResult));
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }
        #endregion

        #region 搜索
        public System.Windows.Input.ICommand SearchCommand
        {
            // A new command is built on each read, and its can-execute reflects _isSearching at
            // the time it is queried.
            get { return new RelayCommand(Search, () => { return !_isSearching; }); }
        }
        /// <summary>
        /// 搜索
        /// </summary>
        public void Search()
        {
            // Repages SelectedItems with the current SearchText starting from page 1. The call
            // runs synchronously, so _isSearching is true only while it is executing.
            try
            {
                _isSearching = true;
                ShowPagedTemplates(SelectedItems, resetToFirstPage: true);
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
            finally
            {
                _isSearching = false;
            }
        }
        #endregion

        #region 刷新
        public System.Windows.Input.ICommand RefreshCommand
        {
            // Can execute only while no initialization, classification load or refresh is running.
            get { return new RelayCommand(Refresh, () => CanRefreshData); }
        }
        /// <summary>
        /// 刷新
        /// </summary>
        public void Refresh()
        {
            // On a background task: shows the wait cursor, refreshes the printers, then runs
            // ReLoad. If a ReLoad is already running, it returns early, so only the printers are
            // refreshed. IsRefreshing and the cursor are reset in finally.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    IsRefreshing = true;
                    MouseUtil.SetCursor(new Cursor(StandardCursorType.Wait));
                    //刷新打印机数据
                    AppViewModel.Instance.RefreshPrinters();
                    //加载数据
                    ReLoad();
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
                finally
                {
                    IsRefreshing = false;
                    MouseUtil.SetCursor(new Cursor(StandardCursorType.Arrow));
                }
            });
        }
        #endregion
    }
}
