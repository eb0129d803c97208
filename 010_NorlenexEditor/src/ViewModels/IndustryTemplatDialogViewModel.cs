/*
 * Backs a dialog that lists industry templates from AppViewModel's template list, filtered by the
 * chosen printer series, grouped under a two-level classification tree, narrowed by search text
 * and shown one page at a time. Construction, language changes, opening and refresh run ReLoad on
 * a worker thread, which groups template infos by TemplateType into _infosCache and rebuilds the
 * root classifications. Selecting a root fills the secondary list, and selecting a secondary
 * gathers matching infos in the background. ShowPagedFromInfos then filters and pages them, and
 * ApplyCurrentPageToDisplay builds or reuses TemplateViewModels and loads their previews. The
 * _templatesLoadVersion counter drops results from superseded selections, and _reloadLock
 * serialises full reloads against classification rebuilds.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Media;
using Microsoft.Extensions.DependencyInjection;
using norlenex.Editor.ViewModels.Options;
using norlenex.Print.Series;
using Norlenex.Templates;
using Norlenex.Templates.Cloud;
using Norlenex.WebApi.Model;
using norlenex.Util;
using System.Windows.Input;

namespace norlenex.Editor.ViewModels
{
    /// <summary>
    /// Used as a single shared instance through Instance. State is written both from worker tasks
    /// and from UIAction.Run callbacks, so the caches are guarded by locks and the load version.
    /// </summary>
    public class IndustryTemplatDialogViewModel : ObservableObject
    {
        private IndustryTemplateList _publicTemplateList;
        private IndustryTemplateClassificationList _templateClassification;
        /// <summary>
        /// Template infos for every series, keyed by TemplateType. ReLoad rebuilds it, and readers
        /// apply the series filter on each lookup.
        /// </summary>
        private Dictionary<int, List<SimpleTemplateInfo>> _infosCache = new Dictionary<int, List<SimpleTemplateInfo>>();
        /// <summary>
        /// Infos for the current classification before the search filter is applied; Search
        /// re-filters this list without reloading.
        /// </summary>
        private List<SimpleTemplateInfo> _classInfos = new List<SimpleTemplateInfo>();
        /// <summary>
        /// Infos left after the search filter. Paging slices this list, and TotalCount is its
        /// count.
        /// </summary>
        private List<SimpleTemplateInfo> _displaySource = new List<SimpleTemplateInfo>();
        /// <summary>
        /// View models keyed by template Guid. Every access is under lock(_vmCache) because it is
        /// cleared from worker threads and filled on the UI path. Infos without a Guid are never
        /// cached.
        /// </summary>
        private readonly Dictionary<string, TemplateViewModel> _vmCache = new Dictionary<string, TemplateViewModel>();
        private int _currentPage = 1;
        /// <summary>
        /// Cancels the background preview-image loop of the previous page;
        /// ApplyCurrentPageToDisplay replaces it for each new page.
        /// </summary>
        private CancellationTokenSource _cacheImageCts;
        /// <summary>
        /// Raised by every new classification load and every search. A result whose captured value
        /// no longer matches is dropped.
        /// </summary>
        private int _templatesLoadVersion;
        /// <summary>
        /// Taken by ReLoad and by the classification rebuild started from the PrinterSeries setter,
        /// so the two never run at the same time.
        /// </summary>
        private readonly object _reloadLock = new object();
        /// <summary>
        /// Ids of the secondary classifications currently listed, without the "all" entry. They are
        /// passed to TemplateClassificationSelection when a load is started.
        /// </summary>
        private int[] _visibleSecondaryTypeIds = Array.Empty<int>();
        private readonly object _showTemplatesLock = new object();
        public IndustryTemplatDialogViewModel()
        {
            // Removing the handler before adding it keeps this instance subscribed at most once.
            AppViewModel.Instance.LanguageChanged -= Instance_LanguageChanged;
            AppViewModel.Instance.LanguageChanged += Instance_LanguageChanged;

            // The first load runs off the constructing thread, so the dialog can appear before
            // data arrives; IsInitializing is true while ReLoad runs.
            Task.Factory.StartNew(() =>
            {
                ReLoad();
            });
        }

        /// <summary>
        /// Resolved from App.ServiceProvider when the class's static fields are initialised, so
        /// Instance is whatever the container returns for this type.
        /// </summary>
        private static readonly IndustryTemplatDialogViewModel _lazyInstance = App.ServiceProvider.GetRequiredService<IndustryTemplatDialogViewModel>();
        public static IndustryTemplatDialogViewModel Instance => _lazyInstance;

        private string _name;
        public string Name
        {
            get
            {
                // Looked up only when the field is null. Instance_LanguageChanged sets it back to
                // null, so the next read picks up the new language.
                if (_name == null)
                    _name = ResourceUtil.GetString("Home.Option.IndustryFiles");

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
        private string _tipText;
        public string TipText
        {
            get
            {
                // Resolved lazily in the same way as Name and cleared on language change.
                if (_tipText == null)
                    _tipText = ResourceUtil.GetString("Home.Option.IndustryFiles");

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

        private Geometry _iconGeo;
        public Geometry IconGeo
        {
            get
            {
                // The as-cast leaves the field null if the resource is not a Geometry, and the
                // lookup then repeats on every read.
                if (_iconGeo == null)
                    _iconGeo = ResourceUtil.GetObject("Geometrys.Icons.Home.Options.SharedFiles") as Geometry;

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
        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        private string _searchText;
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (_searchText == value)
                    return;
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
            }
        }
        /// <summary>
        /// Read by SearchCommand's CanExecute; true only while Search runs.
        /// </summary>
        private bool _isSearching;
        private bool _isInitializing;
        public bool IsInitializing
        {
            get => _isInitializing;
            set
            {
                if (_isInitializing == value)
                    return;
                _isInitializing = value;
                OnPropertyChanged(nameof(IsInitializing));
                // CanRefreshData is derived from this flag, so bindings on it are told to re-read
                // as well.
                OnPropertyChanged(nameof(CanRefreshData));
            }
        }
        private bool _isClassLoading;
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
        /// Refresh is allowed only when no initial load, classification rebuild or refresh is in
        /// progress.
        /// </summary>
        public bool CanRefreshData => !IsInitializing && !IsClassLoading && !IsRefreshing;
        private bool isRefreshing;
        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                // There is no equality check, so every assignment raises all three notifications.
                isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
                OnPropertyChanged(nameof(CanRefreshData));
            }
        }

        private PrinterSeries _printerSeries;
        public PrinterSeries PrinterSeries
        {
            get
            {
                // On the first read, the default series is resolved and its ID is pushed to
                // AppViewModel. Unlike the setter, this path does not write the name into
                // Settings.
                if (_printerSeries == null)
                {
                    _printerSeries = ResolveDefaultPrinterSeries();
                    if (_printerSeries != null)
                        AppViewModel.Instance.CurrentPrinterSeries = _printerSeries.ID;
                }

                return _printerSeries;
            }
            set
            {
                if (_printerSeries == value)
                    return;
                _printerSeries = value;
                OnPropertyChanged(nameof(PrinterSeries));
                OnPropertyChanged(nameof(SeriesID));
                // The new series is published to AppViewModel and saved by name in Settings before
                // the rebuild starts.
                if (PrinterSeries != null)
                {
                    AppViewModel.Instance.CurrentPrinterSeries = PrinterSeries.ID;
                    AppViewModel.Instance.Settings.PrinterSeries = PrinterSeries.Name;
                }

                // The classification rebuild runs on a worker thread under _reloadLock, so it
                // waits for any running ReLoad instead of interleaving with it.
                Task.Factory.StartNew(() =>
                {
                    lock (_reloadLock)
                    {
                        ReloadClassification();
                    }
                });
            }
        }
        /// <summary>
        /// The series id used for filtering: null when no series is resolved, and "1" in place of
        /// "-1". For example, a series whose ID is "-1" filters templates as series "1".
        /// </summary>
        public string SeriesID
        {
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
            get
            {
                // Read once, because the first read of PrinterSeries may resolve and publish the
                // default series.
                var printerSeries = PrinterSeries;
                return printerSeries != null
                    ? PrinterSeriesVMList.FirstOrDefault(p => p.Model == printerSeries)
                    : null;
            }
            set
            {
                // The comparison goes through the getter, so picking the view model that already
                // wraps the current series changes nothing.
                if (PrinterSeriesVM != value)
                {
                    PrinterSeries = value.Model;
                    OnPropertyChanged(nameof(PrinterSeriesVM));
                }
            }
        }
        public List<PrinterSeriesViewModel> PrinterSeriesVMList => AppViewModel.PrinterSeriesVMList;
        private ObservableCollection<Classification> _rootClassifications;
        public ObservableCollection<Classification> RootClassifications
        {
            get
            {
                // Created on first access, so bindings and ReplaceAll callers never see null.
                _rootClassifications ??= new ObservableCollection<Classification>();
                return _rootClassifications;
            }
            private set
            {
                if (_rootClassifications == value) return;
                _rootClassifications = value;
                OnPropertyChanged(nameof(RootClassifications));
            }
        }
        private ObservableCollection<Classification> _classifications;
        public ObservableCollection<Classification> Classifications
        {
            get
            {
                _classifications ??= new ObservableCollection<Classification>();
                return _classifications;
            }
            private set
            {
                if (_classifications == value) return;
                _classifications = value;
                OnPropertyChanged(nameof(Classifications));
            }
        }

        /// <summary>
        /// Returns a new object on every read, so two reads are never the same reference. The code
        /// recognises this entry through IsAll(), which is set via is_all = 1.
        /// </summary>
        public static Classification AllClassificationInstance => new Classification() { is_all = 1, classification_name = ResourceUtil.GetString("Home.Option.Classifications.All.SharedFiles"), children = new List<Classification>() };
        private Classification _selectedRootClassification;
        public Classification SelectedRootClassification
        {
            get { return _selectedRootClassification; }
            set
            {
                if (_selectedRootClassification != value)
                {
                    _selectedRootClassification = value;
                    // The secondary list for the new root always starts with a fresh "all" entry.
                    var items = BuildSecondaryClassifications(value);
                    // Only real sub-classifications are recorded. For example, a root with
                    // children 11 and 12 gives [11, 12].
                    _visibleSecondaryTypeIds = items
                        .Where(c => c != null && !c.IsAll())
                        .Select(c => c.classification_id)
                        .ToArray();
                    Classifications.ReplaceAll(items);
                    var first = items.FirstOrDefault();
                    // The SelectedClassification setter returns early when the value is unchanged,
                    // so in that case templates are loaded directly; otherwise the setter triggers
                    // the load.
                    if (ReferenceEquals(_selectedClassification, first))
                    {
                        LoadTemplatesForClassification(first);
                    }
                    else
                    {
                        SelectedClassification = first;
                    }
                    // Raised only after the secondary list is rebuilt and a template load has
                    // started.
                    OnPropertyChanged(nameof(SelectedRootClassification));
                }
            }
        }
        private Classification _selectedClassification;
        public Classification SelectedClassification
        {
            get { return _selectedClassification; }
            set
            {
                if (_selectedClassification != value)
                {
                    // Each change starts a new versioned load. A null selection ends in an empty
                    // result, because GetClassTemplateInfos returns an empty list for null.
                    _selectedClassification = value;
                    OnPropertyChanged(nameof(SelectedClassification));
                    LoadTemplatesForClassification(value);
                }
            }
        }

        private ObservableCollection<TemplateViewModel> _selectedItems;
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
        private ObservableCollection<TemplateViewModel> _displaySelectedItems;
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
                OnPropertyChanged(nameof(IsDisplayResult));
            }
        }
        public bool IsDisplayResult => TotalCount > 0;
        /// <summary>
        /// Shows the empty-state only when nothing is loading and the filtered list is empty, so an
        /// empty list during a reload does not flash the message.
        /// </summary>
        public bool IsEmptyDisplayResult => !IsInitializing && !IsClassLoading && !IsRefreshing && TotalCount == 0;

        public int CurrentPage
        {
            get => _currentPage;
            set
            {
                // The requested page is clamped against TotalCount before the comparison. Commands
                // that step past either end therefore land on a valid page, and setting an
                // unchanged page does nothing.
                int next = HomeOptionPager.ClampPage(value, TotalCount);
                if (_currentPage == next)
                    return;
                _currentPage = next;
                OnPropertyChanged(nameof(CurrentPage));
                // A page change re-slices _displaySource without filtering again or reloading.
                ApplyCurrentPageToDisplay();
                NotifyPagerProperties();
            }
        }

        /// <summary>
        /// Counts all filtered templates, not just those on the current page.
        /// </summary>
        public int TotalCount => _displaySource?.Count ?? 0;

        public int TotalPages => HomeOptionPager.TotalPages(TotalCount);

        public bool CanGoPreviousPage => CurrentPage > 1 && TotalCount > 0;

        public bool CanGoNextPage => CurrentPage < TotalPages && TotalCount > 0;

        public bool IsPagerVisible => TotalCount > 0;

        public string PageInfoText => HomeOptionPager.FormatPageInfo(CurrentPage, TotalPages, TotalCount);

        private RelayCommand _firstPageCommand;
        /// <summary>
        /// Commands are kept in fields so NotifyPagerProperties can refresh their CanExecute state.
        /// </summary>
        public RelayCommand FirstPageCommand => _firstPageCommand ??= new RelayCommand(() => CurrentPage = 1, () => CanGoPreviousPage);

        private RelayCommand _previousPageCommand;
        /// <summary>
        /// The decrement goes through the CurrentPage setter, so it is clamped and rebuilds the
        /// page.
        /// </summary>
        public RelayCommand PreviousPageCommand => _previousPageCommand ??= new RelayCommand(() => CurrentPage--, () => CanGoPreviousPage);

        private RelayCommand _nextPageCommand;
        public RelayCommand NextPageCommand => _nextPageCommand ??= new RelayCommand(() => CurrentPage++, () => CanGoNextPage);

        private RelayCommand _lastPageCommand;
        public RelayCommand LastPageCommand => _lastPageCommand ??= new RelayCommand(() => CurrentPage = TotalPages, () => CanGoNextPage);

        /// <summary>
        /// Clears the lazily resolved strings so they re-read in the new language, then runs a full
        /// reload, because the classification set is looked up by language ID.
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
                // A failure in notification is logged and does not stop the reload below.
                Log.Error($"Error:{ex}");
            }
            try
            {
                Task.Factory.StartNew(() =>
                {
                    ReLoad();
                });
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// Holds _reloadLock for the whole run. If the dictionary has no classification set for the
        /// current language ID, the lookup throws; the exception is logged, and IsInitializing is
        /// still reset in finally.
        /// </summary>
        private void ReLoad()
        {
            lock (_reloadLock)
            {
                try
                {
                    IsInitializing = true;
                    _templateClassification = AppViewModel.Instance.IndustryTemplateClassificationsDicionary[AppViewModel.Instance.Settings.Language.ID];
                    // Removing the handler before adding it keeps a single subscription across
                    // repeated reloads.
                    DisplaySelectedItems.CollectionChanged -= DisplaySelectedItems_CollectionChanged;
                    DisplaySelectedItems.CollectionChanged += DisplaySelectedItems_CollectionChanged;

                    // The grouping and the view-model cache are rebuilt from scratch, so templates
                    // removed from the list do not linger.
                    _infosCache.Clear();
                    ClearVmCache();

                    _publicTemplateList = AppViewModel.Instance.IndustryTemplateList;

                    // The loop runs over a snapshot copy of Infos.
                    foreach (var info in _publicTemplateList.Infos.ToList())
                    {
                        var filePath = _publicTemplateList.GetLocalDataFilePath(info);
                        // Infos missing a series or client type take them from their local
                        // template file. Because the info objects themselves are modified, later
                        // reloads skip the file read for them.
                        if (string.IsNullOrEmpty(info.PrinterSeries) || !info.ClientType.HasValue)
                        {
                            var template = JsonUtil.Read<Norlenex.Templates.Mobile.Template>(filePath);
                            if (template != null)
                            {
                                info.PrinterSeries = template.series;
                                info.ClientType = (ClientType)template.tClientType;
                            }
                        }
                        // Groups by TemplateType. For example, infos a and b with type 3 and c
                        // with type 7 give {3: [a, b], 7: [c]}.
                        if (!_infosCache.ContainsKey(info.TemplateType))
                        {
                            _infosCache[info.TemplateType] = new List<SimpleTemplateInfo>();
                        }
                        _infosCache[info.TemplateType].Add(info);
                    }

                    // Called while _reloadLock is still held; ReloadClassification does not lock
                    // itself and relies on its callers.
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
        }

        /// <summary>
        /// Starts a reload on a worker thread, re-resolving the default printer series first.
        /// </summary>
        public void ReloadOnOpen()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // 打开面板 = 重新探测默认打印机系列并重建分类/结果
                    _printerSeries = null;
                    // With the field set to null, the SeriesID read inside ReLoad goes through the
                    // PrinterSeries getter, which resolves the default series again.
                    ReLoad();

                    // The ID and the name are both published, as the setter would do, because the
                    // getter alone does not save the name to Settings.
                    if (_printerSeries != null)
                    {
                        AppViewModel.Instance.CurrentPrinterSeries = _printerSeries.ID;
                        AppViewModel.Instance.Settings.PrinterSeries = _printerSeries.Name;
                    }

                    // The field was changed without going through the setter, so the dependent
                    // bindings are notified here on the UI thread.
                    UIAction.Run(() =>
                    {
                        OnPropertyChanged(nameof(PrinterSeries));
                        OnPropertyChanged(nameof(SeriesID));
                        OnPropertyChanged(nameof(PrinterSeriesVM));
                    });
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
            });
        }

        /// <summary>
        /// The connected printer's series name is used only when that printer has a SeriesType.
        /// TemplateDialogSeriesResolver weighs it against the saved setting and the known series
        /// names. If no series matches the resolved name, the first series is used, or null when
        /// the list is null or empty.
        /// </summary>
        private PrinterSeries ResolveDefaultPrinterSeries()
        {
            var connectedSeriesName = AppViewModel.Instance.SelectedPrinter is { } printer && printer.SeriesType.HasValue
                ? AppViewModel.Instance.PrinterManger.GetPrinterSeries(printer.SeriesType.Value, printer.Name)?.Name
                : null;
            var resolvedName = TemplateDialogSeriesResolver.ResolveDefaultSeriesName(
                connectedSeriesName,
                AppViewModel.Instance.Settings.PrinterSeries,
                AppViewModel.PrinterSeriesList?.Select(p => p.Name).ToList());

            if (!string.IsNullOrWhiteSpace(resolvedName) && AppViewModel.PrinterSeriesList != null)
            {
                var match = AppViewModel.PrinterSeriesList.FirstOrDefault(p => p.Name == resolvedName);
                if (match != null)
                    return match;
            }

            return AppViewModel.PrinterSeriesList?.FirstOrDefault();
        }

        /// <summary>
        /// Filters the cached infos by the current series, then rebuilds the root classifications
        /// so that only roots with matching templates remain.
        /// </summary>
        private void ReloadClassification()
        {
            try
            {
                IsClassLoading = true;

                // The view models, display lists and page from the previous series are dropped
                // before the rebuild.
                ClearVmCache();
                DisplaySelectedItems.ReplaceAll(Array.Empty<TemplateViewModel>());

                var currentSeries = SeriesID;

                var all = new List<SimpleTemplateInfo>();
                // A null or blank SeriesID turns the series filter off, so every cached template
                // counts.
                bool hasSeriesFilter = !string.IsNullOrWhiteSpace(currentSeries);
                foreach (var kvp in _infosCache.ToList())
                {
                    foreach (var x in kvp.Value)
                    {
                        if (!hasSeriesFilter || TemplateDialogSeriesResolver.TemplateSupportsSeries(x.PrinterSeries, currentSeries))
                            all.Add(x);
                    }
                }

                // TemplateType values that have at least one template for this series.
                List<int> validClassifications = all.Select(x => x.TemplateType).Distinct().ToList();


                RootClassifications.Do(NotifyCollectionChangedAction.Reset, null);
                Classifications.Do(NotifyCollectionChangedAction.Reset, null);
                // The "all" root is added first, so the FirstOrDefault selection below picks it.
                RootClassifications.Do(NotifyCollectionChangedAction.Add, AllClassificationInstance);

                // Each root is copied with only the children that have matching templates, and
                // roots left with no children are dropped. For example, a root with children 11,
                // 12 and 13 where only 12 has templates is added with child 12 alone. Entries
                // without Detail or children are skipped.
                foreach (var info in _templateClassification.Infos.ToList())
                {
                    if (info.Detail != null && info.Detail.children != null)
                    {
                        var c = new Classification()
                        {
                            classification_id = info.Detail.classification_id,
                            classification_name = info.Detail.classification_name,
                            parent_id = info.Detail.parent_id,
                            is_all = info.Detail.is_all,
                            children = new List<Classification>()
                        };
                        foreach (var subItem in info.Detail.children)
                        {
                            if (validClassifications.Contains(subItem.classification_id))
                            {
                                c.children.Add(subItem);
                            }
                        }
                        if (c.children.Count > 0)
                        {
                            RootClassifications.Do(NotifyCollectionChangedAction.Add, c);
                        }
                    }
                }

                // Going through the setter builds the secondary list and starts the template load.
                SelectedRootClassification = RootClassifications.FirstOrDefault();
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
        /// Starts with a fresh "all" entry. A null root returns only that entry. For the "all"
        /// root, the children of every current root are appended in order; the "all" root
        /// contributes none, because its children list is empty. Any other root appends its own
        /// children.
        /// </summary>
        private List<Classification> BuildSecondaryClassifications(Classification root)
        {
            var items = new List<Classification> { AllClassificationInstance };
            if (root == null)
                return items;

            if (root.IsAll())
            {
                foreach (Classification r in RootClassifications.ToList())
                {
                    if (r?.children != null)
                    {
                        foreach (Classification c in r.children)
                        {
                            items.Add(c);
                        }
                    }
                }
            }
            else if (root.children != null)
            {
                items.AddRange(root.children);
            }

            return items;
        }

        /// <summary>
        /// Raises the version and computes the type ids on the calling thread, so the background
        /// task works with the ids visible at selection time.
        /// </summary>
        private void LoadTemplatesForClassification(Classification classification)
        {
            int loadVersion = Interlocked.Increment(ref _templatesLoadVersion);
            // TemplateClassificationSelection chooses the ids from whether this is an "all" entry,
            // its id (0 for null) and the visible secondary ids.
            var typeIds = TemplateClassificationSelection.GetTemplateTypeIdsForSelection(
                classification != null && classification.IsAll(),
                classification?.classification_id ?? 0,
                _visibleSecondaryTypeIds);

            Task.Factory.StartNew(() =>
            {
                var infos = GetClassTemplateInfos(classification, typeIds);
                // Example: two quick selections take versions 5 and 6. If the task for 5 finishes
                // after 6 was taken, its result is dropped here.
                if (loadVersion != Volatile.Read(ref _templatesLoadVersion))
                    return;
                ShowPagedFromInfos(infos, true, loadVersion);
            });
        }

        /// <summary>
        /// Gathers series-matching infos for the given type ids, or for ids worked out from the
        /// classification when none are given. Returns an empty list for null or on any exception.
        /// </summary>
        private List<SimpleTemplateInfo> GetClassTemplateInfos(Classification classification, IReadOnlyList<int> typeIds = null)
        {
            var infos = new List<SimpleTemplateInfo>();
            if (classification == null)
                return infos;

            try
            {
                var currentSeries = SeriesID;
                bool hasSeriesFilter = !string.IsNullOrWhiteSpace(currentSeries);
                foreach (var classificationId in typeIds ?? TemplateClassificationSelection.GetTemplateTypeIdsForSelection(
                             classification.IsAll(),
                             classification.classification_id,
                             _visibleSecondaryTypeIds))
                {
                    // Ids that have no bucket, or a null bucket, add nothing.
                    if (_infosCache.TryGetValue(classificationId, out var list) && list != null)
                    {
                        foreach (var x in list)
                        {
                            if (!hasSeriesFilter || TemplateDialogSeriesResolver.TemplateSupportsSeries(x.PrinterSeries, currentSeries))
                                infos.Add(x);
                        }
                    }
                }

                // A non-"all" classification also includes its children. The recursion passes no
                // ids, so each child works out its own.
                if (!classification.IsAll() && classification.children != null)
                {
                    foreach (var subClassification in classification.children)
                    {
                        infos.AddRange(GetClassTemplateInfos(subClassification));
                    }
                }

                return infos;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
                return new List<SimpleTemplateInfo>();
            }
        }

        /// <summary>
        /// Returns the cached view model for the info's Guid when there is one. Otherwise it builds
        /// a public TemplateViewModel from the local data file. It returns null for a null info, a
        /// missing file or any exception.
        /// </summary>
        private TemplateViewModel GetTemplateViewModel(SimpleTemplateInfo info)
        {
            try
            {
                if (info == null)
                    return null;

                TemplateViewModel vm;
                lock (_vmCache)
                {
                    if (!string.IsNullOrEmpty(info.Guid) && _vmCache.TryGetValue(info.Guid, out vm))
                        return vm;
                }

                var filePath = _publicTemplateList.GetLocalDataFilePath(info);
                // A template whose local file is missing is left off the page, because callers
                // skip null results.
                if (!File.Exists(filePath))
                    return null;

                vm = new TemplateViewModel(DataOwner.Public, info.Name, filePath, info.PreviewImage, info.BackgroundImage)
                {
                    Width = info.Width,
                    Height = info.Height,
                    PrinterSeries = info.PrinterSeries
                };

                if (!string.IsNullOrEmpty(info.Guid))
                {
                    lock (_vmCache)
                    {
                        _vmCache[info.Guid] = vm;
                    }
                }

                return vm;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
                return null;
            }
        }

        /// <summary>
        /// A loadVersion of 0 means "always apply". The version is checked both before storing
        /// _classInfos and again on the UI thread, because a newer load can start while the update
        /// is being marshalled.
        /// </summary>
        private void ShowPagedFromInfos(List<SimpleTemplateInfo> infos, bool resetToFirstPage, int loadVersion = 0)
        {
            lock (_showTemplatesLock)
            {
                if (loadVersion != 0 && loadVersion != Volatile.Read(ref _templatesLoadVersion))
                    return;
                _classInfos = infos ?? new List<SimpleTemplateInfo>();
            }

            UIAction.Run(() =>
            {
                if (loadVersion != 0 && loadVersion != Volatile.Read(ref _templatesLoadVersion))
                    return;

                // The previous page's preview loading is stopped before the data it works on is
                // replaced.
                CancelPreviewLoading();
                // The search filter is applied here, using the SearchText in effect when this UI
                // action runs.
                _displaySource = FilterInfosForDisplay(_classInfos);
                if (resetToFirstPage || _currentPage < 1)
                    _currentPage = 1;

                // The field is written directly rather than through the setter, so the page is
                // rebuilt exactly once, below.
                _currentPage = HomeOptionPager.ClampPage(_currentPage, TotalCount);
                NotifyPagerProperties();
                ApplyCurrentPageToDisplay();
            });
        }

        private void ApplyCurrentPageToDisplay()
        {
            // items is the visible page. cacheItems is the wider set from HomeOptionPager whose
            // view models stay cached and have their previews loaded.
            var items = HomeOptionPager.GetPageItems(_displaySource, CurrentPage);
            var cacheItems = HomeOptionPager.GetCachedPageItems(_displaySource, CurrentPage);
            var pageVms = new List<TemplateViewModel>();
            // Both lists go through the Guid cache, so an info present in both maps to the same
            // view model.
            foreach (var info in cacheItems)
            {
                var vm = GetTemplateViewModel(info);
                if (vm != null)
                    pageVms.Add(vm);
            }

            var displayVms = new List<TemplateViewModel>();
            foreach (var info in items)
            {
                var vm = GetTemplateViewModel(info);
                if (vm != null)
                    displayVms.Add(vm);
            }

            // Runs after both lists are built; cached view models whose Guid is not in cacheItems
            // are released and disposed.
            EvictVmsOutside(cacheItems);
            DisplaySelectedItems.ReplaceAll(displayVms);
            OnPropertyChanged(nameof(IsEmptyDisplayResult));
            OnPropertyChanged(nameof(IsDisplayResult));

            // The previous preview loop is cancelled and its token source disposed before a new
            // one takes its place.
            _cacheImageCts?.Cancel();
            _cacheImageCts?.Dispose();
            var cts = new CancellationTokenSource();
            _cacheImageCts = cts;
            // Previews for the visible page are loaded first, then the rest of the cached set.
            StartGetItemsImage(OrderPreviewLoad(displayVms, pageVms), cts.Token);
        }

        /// <summary>
        /// Disposes and removes every cached view model whose Guid is not in keepInfos; a null
        /// keepInfos evicts all of them. A failure while disposing one is logged, and its key is
        /// still removed.
        /// </summary>
        private void EvictVmsOutside(IList<SimpleTemplateInfo> keepInfos)
        {
            var keep = new HashSet<string>();
            if (keepInfos != null)
            {
                foreach (var info in keepInfos)
                {
                    if (info != null && !string.IsNullOrEmpty(info.Guid))
                        keep.Add(info.Guid);
                }
            }

            lock (_vmCache)
            {
                // The keys are copied first, because removing entries while enumerating the
                // dictionary would throw.
                foreach (var key in _vmCache.Keys.Where(k => !keep.Contains(k)).ToList())
                {
                    try
                    {
                        var vm = _vmCache[key];
                        vm?.ReleasePreviewImage();
                        vm?.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Error:{ex}");
                    }

                    _vmCache.Remove(key);
                }
            }
        }

        /// <summary>
        /// Cancels preview loading, disposes every cached view model and resets the lists and page
        /// without raising notifications; the later display update raises them.
        /// </summary>
        private void ClearVmCache()
        {
            CancelPreviewLoading();
            lock (_vmCache)
            {
                foreach (var vm in _vmCache.Values.ToList())
                {
                    try
                    {
                        vm?.ReleasePreviewImage();
                        vm?.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Error:{ex}");
                    }
                }
                _vmCache.Clear();
            }
            _classInfos = new List<SimpleTemplateInfo>();
            _displaySource = new List<SimpleTemplateInfo>();
            _currentPage = 1;
        }

        private void CancelPreviewLoading()
        {
            _cacheImageCts?.Cancel();
            _cacheImageCts?.Dispose();
            _cacheImageCts = null;
        }

        /// <summary>
        /// Re-raises every derived pager property and refreshes CanExecute on the page commands;
        /// commands not yet created are skipped.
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
            OnPropertyChanged(nameof(IsEmptyDisplayResult));
            OnPropertyChanged(nameof(IsDisplayResult));

            _firstPageCommand?.NotifyCanExecuteChanged();
            _previousPageCommand?.NotifyCanExecuteChanged();
            _nextPageCommand?.NotifyCanExecuteChanged();
            _lastPageCommand?.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Merges the lists with the page items first and drops nulls and repeats. For example,
        /// page [A, B] and cache [X, A, B, Y] give [A, B, X, Y].
        /// </summary>
        private static List<TemplateViewModel> OrderPreviewLoad(List<TemplateViewModel> pageItems, List<TemplateViewModel> cacheItems)
        {
            var ordered = new List<TemplateViewModel>(cacheItems?.Count ?? pageItems.Count);
            var seen = new HashSet<TemplateViewModel>();
            if (pageItems != null)
            {
                foreach (var vm in pageItems)
                {
                    if (vm != null && seen.Add(vm))
                        ordered.Add(vm);
                }
            }

            if (cacheItems != null)
            {
                foreach (var vm in cacheItems)
                {
                    if (vm != null && seen.Add(vm))
                        ordered.Add(vm);
                }
            }

            return ordered;
        }

        /// <summary>
        /// Drops null items. An empty SearchText keeps everything, and unnamed items are always
        /// kept. Otherwise an item is kept when its name contains the text (ordinal,
        /// case-sensitive) or its width or height equals it exactly. For example, "50" keeps "Label
        /// 50x30" and a 50-wide item, but not a 500-wide one.
        /// </summary>
        private List<SimpleTemplateInfo> FilterInfosForDisplay(IEnumerable<SimpleTemplateInfo> infos)
        {
            var result = new List<SimpleTemplateInfo>();
            if (infos == null)
                return result;

            foreach (var item in infos)
            {
                if (item == null)
                    continue;

                if (string.IsNullOrEmpty(SearchText))
                {
                    result.Add(item);
                    continue;
                }

                if (string.IsNullOrEmpty(item.Name))
                {
                    result.Add(item);
                    continue;
                }

                if (item.Name.Contains(SearchText))
                {
                    result.Add(item);
                    continue;
                }

                if (item.Width.ToString().Equals(SearchText) || item.Height.ToString().Equals(SearchText))
                    result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Loads previews one at a time in order, checking the token before each one. A failure is
        /// logged and the loop moves on. The token is also passed to Task.Run, so a token cancelled
        /// before the task starts stops it from running.
        /// </summary>
        private void StartGetItemsImage(IList<TemplateViewModel> items, CancellationToken token)
        {
            if (items == null || items.Count == 0)
                return;

            // A List argument is used as is; any other collection is copied first.
            var snapshot = items as List<TemplateViewModel> ?? new List<TemplateViewModel>(items);
            Task.Run(async () =>
            {
                foreach (var vm in snapshot)
                {
                    if (token.IsCancellationRequested)
                        break;

                    try
                    {
                        await vm.CacheImage(token).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Error:{ex}");
                    }
                }
            }, token);
        }

        private void DisplaySelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                OnPropertyChanged(nameof(IsEmptyDisplayResult));
                OnPropertyChanged(nameof(IsDisplayResult));
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }
        /// <summary>
        /// A new command is created on each read; its CanExecute reads _isSearching.
        /// </summary>
        public ICommand SearchCommand => new RelayCommand(Search, () => !_isSearching);
        /// <summary>
        /// Re-filters the current _classInfos with SearchText and returns to page 1. Raising the
        /// version makes any classification load still in flight discard its result.
        /// </summary>
        public void Search()
        {
            try
            {
                _isSearching = true;
                int loadVersion = Interlocked.Increment(ref _templatesLoadVersion);
                ShowPagedFromInfos(_classInfos, true, loadVersion);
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

        public ICommand RefreshCommand => new RelayCommand(Refresh, () => CanRefreshData);
        /// <summary>
        /// On a worker thread, shows the wait cursor, re-enumerates printers and reloads
        /// everything; the cursor and IsRefreshing are restored in finally even if the reload
        /// fails.
        /// </summary>
        public void Refresh()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    IsRefreshing = true;
                    MouseUtil.SetCursor(new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Wait));
                    // 刷新 = 重新枚举打印机 + 重建系列/分类/结果
                    AppViewModel.Instance.RefreshPrinters();
                    ReLoad();
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
                finally
                {
                    IsRefreshing = false;
                    MouseUtil.SetCursor(new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Arrow));
                }
            });
        }
    }
}
