/*
 * Shows industry templates grouped into a two-level classification tree and filtered by the
 * current printer series. ReLoad runs on a background task at construction, on a language change
 * and on Refresh. It groups the shared template infos by TemplateType into _infosCache, then
 * ReloadClassification rebuilds RootClassifications so that only classifications with matching
 * templates appear. Selecting a root fills Classifications and selects its first entry, whose
 * setter collects TemplateViewModels off the UI thread into SelectedItems. A handler mirrors
 * SelectedItems into DisplaySelectedItems on the UI thread, and Search rebuilds
 * DisplaySelectedItems from SelectedItems by name or size.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Utils;
using Utils.MVVM;
using Norlenex.Templates;
using Norlenex.WebApi.Model;
using Print.Series;
using Norlenex.Cloud;

namespace Norlenex.ViewModels
{
    /// <summary>
    /// Most setters raise each change twice, once by string name and once through the expression
    /// overload, and also notify dependent properties such as the command properties so bindings
    /// fetch them again.
    /// </summary>
    public class IndustryTemplatDialogViewModel : ObservableObject
    {
        /// <summary>
        /// Set in ReLoad from AppViewModel.Instance.IndustryTemplateList, and also used by
        /// GetTemplateViewModel to resolve each template's local data file path.
        /// </summary>
        private IndustryTemplateList _publicTemplateList;
        /// <summary>
        /// Classification tree for the current language, looked up in ReLoad by
        /// Settings.Language.ID.
        /// </summary>
        private IndustryTemplateClassificationList _templateClassification;
        /// <summary>
        /// Maps a TemplateType to its template infos, and the key is matched against child
        /// classification_id values. For example, an info with TemplateType 12 is listed under the
        /// child classification whose classification_id is 12.
        /// </summary>
        private Dictionary<int, List<SimpleTemplateInfo>> _infosCache = new Dictionary<int, List<SimpleTemplateInfo>>();
        /// <summary>
        /// True while Search runs, and read by the CanExecute delegate of SearchCommand.
        /// </summary>
        private bool _isSearching;
        /// <summary>
        /// 模板页签文本名称
        /// </summary>
        private string _name;
        /// <summary>
        /// 模板页签文本工具提示
        /// </summary>
        private string _tipText;
        /// <summary>
        /// 模板页签文本图标
        /// </summary>
        private Geometry _iconGeo;

        #region 显示逻辑界面属性

        /// <summary>
        /// 界面选择状态
        /// </summary>
        private bool _isSelected;
        /// <summary>
        /// The handler is removed before it is added, so this instance holds at most one
        /// subscription to LanguageChanged.
        /// </summary>
        public IndustryTemplatDialogViewModel()
        {
            AppViewModel.Instance.LanguageChanged -= Instance_LanguageChanged;
            AppViewModel.Instance.LanguageChanged += Instance_LanguageChanged;

            // The load runs on a thread-pool task so the constructor returns before any template
            // file is read, and the property changes that ReLoad raises come from that thread.
            Task.Factory.StartNew(() =>
            {
                ReLoad();
            });
        }

        /// <summary>
        /// 模板页签文本名称
        /// </summary>
        public string Name
        {
            get
            {
                // The text is resolved lazily from resources. Instance_LanguageChanged sets the
                // field back to null, so the next read picks up the text for the new language.
                if (_name == null)
                {

                    _name = ResourceUtil.GetString("Home.Option.IndustryFiles");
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

                this.OnPropertyChanged(() => this.Name);
            }
        }

        /// <summary>
        /// 模板页签文本工具提示
        /// </summary>
        public string TipText
        {
            get
            {
                if (_tipText == null)
                {

                    // Uses the same resource key as Name, so the tooltip and the tab text are the
                    // same string.
                    _tipText = ResourceUtil.GetString("Home.Option.IndustryFiles");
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
                this.OnPropertyChanged(() => this.TipText);
            }
        }

        /// <summary>
        /// 模板页签文本图标
        /// </summary>
        public Geometry IconGeo
        {
            get
            {
                if (_iconGeo == null)
                {
                    // When the resource is not a Geometry, the cast yields null and the lookup
                    // runs again on every read.
                    _iconGeo = ResourceUtil.GetObject("Geometrys.Icons.Home.Options.SharedFiles") as Geometry;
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
                this.OnPropertyChanged(() => this.IconGeo);
            }
        }
        /// <summary>
        /// 界面选择状态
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
                this.OnPropertyChanged(() => this.IsSelected);
            }
        }
        /// <summary>
        /// 搜索框文本信息
        /// </summary>
        private string _searchText;

        /// <summary>
        /// 搜索框文本信息
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (_searchText == value)
                {
                    return;
                }
                _searchText = value;
                // Only SearchCommand is notified so its binding is refreshed. Setting the text
                // does not filter anything until Search runs.
                OnPropertyChanged("SearchCommand");
                OnPropertyChanged("SearchText");
                this.OnPropertyChanged(() => this.SearchText);
            }
        }
        /// <summary>
        /// 界面是否处于加载状态
        /// </summary>
        private bool _isInitializing;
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
                // RefreshCommand is notified because its getter builds a new RelayCommand, so
                // fetching it again re-evaluates CanRefreshData. IsEmptyDisplayResult also depends
                // on this flag.
                OnPropertyChanged("CanRefreshData");
                OnPropertyChanged("RefreshCommand");
                OnPropertyChanged("IsEmptyDisplayResult");
                OnPropertyChanged("IsInitializing");
                this.OnPropertyChanged(() => this.IsInitializing);
                this.OnPropertyChanged(() => CanRefreshData);
            }
        }
        /// <summary>
        /// 界面是否处于加载-模板分类状态
        /// </summary>
        private bool _isClassLoading;
        public bool IsClassLoading
        {
            get { return _isClassLoading; }
            set
            {
                if (_isClassLoading == value)
                {
                    return;
                }
                _isClassLoading = value;
                OnPropertyChanged("CanRefreshData");
                OnPropertyChanged("RefreshCommand");
                OnPropertyChanged("IsEmptyDisplayResult");
                OnPropertyChanged("IsClassLoading");
                this.OnPropertyChanged(() => this.IsClassLoading);
                this.OnPropertyChanged(() => CanRefreshData);
            }
        }
        /// <summary>
        /// 是否可以刷新数据
        /// </summary>
        public bool CanRefreshData
        {
            // Refresh is blocked while any of the three flags is set. During Refresh, IsRefreshing
            // is set first and ReLoad then sets IsInitializing, so the command stays disabled
            // through both.
            get { return !(this.IsInitializing || this.IsClassLoading || IsRefreshing); }
        }
        /// <summary>
        /// Backing field of IsRefreshing, set only around the Refresh task.
        /// </summary>
        private bool isRefreshing;
        /// <summary>
        /// 是否正在刷新数据
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is refreshing; otherwise, <c>false</c>.
        /// </value>
        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set
            {
                if (isRefreshing == value)
                {
                    return;
                }
                isRefreshing = value;
                OnPropertyChanged("CanRefreshData");
                OnPropertyChanged("RefreshCommand");
                OnPropertyChanged("IsEmptyDisplayResult");
                OnPropertyChanged("IsRefreshing");
                this.OnPropertyChanged(() => this.IsRefreshing);
                this.OnPropertyChanged(() => this.CanRefreshData);
            }
        }




        private PrinterSeries _printerSeries;
        /// <summary>
        /// 打印机系列
        /// </summary>
        public PrinterSeries PrinterSeries
        {
            get
            {
                if (_printerSeries == null)
                {
                    // The series is resolved in order. The saved Settings.PrinterSeries name is
                    // tried first. If that is blank, the name comes from PrinterManger for the
                    // selected printer's SeriesType. If neither matches, the first entry of
                    // PrinterSeriesList is used. The getter raises no notifications and starts no
                    // reload.
                    var printerSeries = AppViewModel.Instance.Settings.PrinterSeries;

                    if (string.IsNullOrWhiteSpace(printerSeries))
                    {
                        var c = AppViewModel.Instance.SelectedPrinter;
                        if (c != null)
                        {
                            if (c.SeriesType != null)
                            {
                                var selectedPrinterSeriesModel = AppViewModel.Instance.PrinterManger.GetPrinterSeries(c.SeriesType.Value, c.Name);
                                if (selectedPrinterSeriesModel != null)
                                {
                                    printerSeries = selectedPrinterSeriesModel.Name;
                                }
                            }
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(printerSeries))
                    {
                        // Matching is by exact Name. A saved name that is not in the list falls
                        // through to the first entry.
                        _printerSeries = AppViewModel.PrinterSeriesList.FirstOrDefault(p => p.Name == printerSeries);
                    }
                    if (_printerSeries == null)
                    {
                        _printerSeries = AppViewModel.PrinterSeriesList.FirstOrDefault();
                    }
                    if (_printerSeries != null)
                    {
                        // The resolved ID is pushed to AppViewModel.Instance.CurrentPrinterSeries
                        // even on a plain read, keeping the shared value in step with this view.
                        AppViewModel.Instance.CurrentPrinterSeries = (_printerSeries.ID);
                    }
                }
                return _printerSeries;
            }
            set
            {
                if (_printerSeries == value)
                {
                    return;
                }
                // After notifying, the new series ID and name are stored in the shared
                // AppViewModel and Settings, and the classifications are rebuilt on a background
                // task because both filters read SeriesID.
                _printerSeries = value;
                OnPropertyChanged("SeriesID");
                OnPropertyChanged("RefreshCommand");
                OnPropertyChanged("PrinterSeriesVM");
                OnPropertyChanged("PrinterSeries");
                this.OnPropertyChanged(() => this.PrinterSeries);
                this.OnPropertyChanged(() => this.SeriesID);

                if (this.PrinterSeries != null)
                {
                    AppViewModel.Instance.CurrentPrinterSeries = PrinterSeries.ID;
                    AppViewModel.Instance.Settings.PrinterSeries = PrinterSeries.Name;
                }
                Task.Factory.StartNew(() =>
                {
                    this.ReloadClassification();
                });

            }
        }
        /// <summary>
        /// 打印机设备系列ID
        /// </summary>
        public string SeriesID
        {
            get
            {
                if (PrinterSeries == null)
                {
                    return null;
                }
                // A series whose ID is the string "-1" is reported as "1". Any other ID passes
                // through unchanged, and null comes back when no series is resolved.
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
                // Finds the view model whose Model equals the current PrinterSeries under ==, or
                // returns null.
                var model = PrinterSeries;
                if (model != null)
                {
                    return PrinterSeriesVMList.FirstOrDefault(p => p.Model == model);
                }
                return null;
            }
            set
            {
                // Assignment goes through PrinterSeries, so saving the settings and reloading the
                // classifications happen there. The string notification is raised even when the
                // value is unchanged.
                if (PrinterSeriesVM != value)
                {
                    PrinterSeries = value.Model;

                    this.OnPropertyChanged(() => this.PrinterSeriesVM);
                }
                OnPropertyChanged("PrinterSeriesVM");
            }
        }
        public List<PrinterSeriesViewModel> PrinterSeriesVMList
        {
            get
            {
                // Returns the static list held by AppViewModel rather than a copy kept by this
                // class.
                return AppViewModel.PrinterSeriesVMList;
            }
        }
        private ObservableCollection<Classification> _rootClassifications;
        public ObservableCollection<Classification> RootClassifications
        {
            get
            {
                if (_rootClassifications == null)
                {
                    // Created lazily, so bindings and ReloadClassification always get a collection
                    // to reset and fill.
                    _rootClassifications = new ObservableCollection<Classification>();
                }

                return _rootClassifications;
            }
            private set
            {
                if (_rootClassifications == value)
                {
                    return;
                }
                _rootClassifications = value;
                OnPropertyChanged("RefreshCommand");
                OnPropertyChanged("RootClassifications");

                this.OnPropertyChanged(() => this.RootClassifications);
            }
        }

        private ObservableCollection<Classification> _classifications;
        public ObservableCollection<Classification> Classifications
        {
            get
            {
                if (_classifications == null)
                {
                    // Created lazily, like RootClassifications, and filled by the
                    // SelectedRootClassification setter.
                    _classifications = new ObservableCollection<Classification>();
                }

                return _classifications;
            }
            private set
            {
                if (_classifications == value)
                {
                    return;
                }
                _classifications = value;
                OnPropertyChanged("RefreshCommand");
                OnPropertyChanged("Classifications");
                this.OnPropertyChanged(() => this.Classifications);
            }
        }

        /// <summary>
        /// Each read builds a new object with is_all set to 1 and an empty children list. Two reads
        /// are therefore different instances, so a newly built "all" root never equals the
        /// previously selected one.
        /// </summary>
        public static Classification AllClassificationInstance
        {
            get
            {
                return new Classification
                {
                    is_all = 1,
                    classification_name = ResourceUtil.GetString("Home.Option.Classifications.All.SharedFiles"),
                    children = new List<Classification>()
                };
            }
        }


        private Classification _selectedRootClassification;
        public Classification SelectedRootClassification
        {
            get { return _selectedRootClassification; }
            set
            {
                if (_selectedRootClassification != value)
                {
                    _selectedRootClassification = value;
                    OnPropertyChanged("SelectedRootClassification");

                    // Classifications is rebuilt on each root change. Do is called with Reset,
                    // then with Add for a fresh "all" entry at index 0, then with Add for the
                    // children that belong to the root.
                    Classifications.Do(NotifyCollectionChangedAction.Reset);
                    Classifications.Do(NotifyCollectionChangedAction.Add, AllClassificationInstance);

                    if (value != null)
                    {
                        if (value.IsAll())
                        {
                            // For the "all" root, the children of every root in
                            // RootClassifications are listed. This includes the "all" root itself,
                            // which contributes nothing because its children list is empty.
                            if (value.children != null)
                            {
                                foreach (var r in RootClassifications)
                                {
                                    if (r.children != null)
                                    {
                                        foreach (var c in r.children)
                                        {
                                            Classifications.Do(NotifyCollectionChangedAction.Add, c);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (value.children != null)
                            {
                                foreach (var c in value.children)
                                {
                                    Classifications.Do(NotifyCollectionChangedAction.Add, c);
                                }
                            }
                        }
                    }

                    // This is the "all" entry added above. Assigning it starts the template load
                    // through the SelectedClassification setter.
                    SelectedClassification = Classifications.FirstOrDefault();

                    this.OnPropertyChanged(() => this.SelectedRootClassification);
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
                    _selectedClassification = value;
                    OnPropertyChanged("SelectedClassification");
                    this.OnPropertyChanged(() => this.SelectedClassification);

                    // The templates are collected off the UI thread. ShowTemplates serialises
                    // overlapping loads with a lock, and a load whose classification is no longer
                    // selected is not shown.
                    if (SelectedClassification != null)
                    {
                        // Captured so the background task loads the classification that was
                        // selected at this moment, and the later check can compare it with the
                        // current selection.
                        var classification = SelectedClassification;
                        Task.Factory.StartNew(() =>
                        {
                            var templates = GetClassTemplates(classification);
                            lock (_showTemplatesLock)
                            {
                                if (classification == SelectedClassification)
                                {
                                    ShowTemplates(templates);
                                }
                            }
                        });
                    }
                }
            }
        }
        /// <summary>
        /// Shared by the SelectedClassification task and ShowTemplates. Monitor locks are
        /// reentrant, so ShowTemplates can take this lock again while the task already holds it on
        /// the same thread.
        /// </summary>
        private readonly object _showTemplatesLock = new object();

        /// <summary>
        /// Drops the call when IsInitializing is already set. Otherwise it loads the classification
        /// tree for the language, rebuilds _infosCache from the shared template list and calls
        /// ReloadClassification on the same thread. Errors are logged, and the finally block clears
        /// IsInitializing either way.
        /// </summary>
        private void ReLoad()
        {
            try
            {
                if (IsInitializing)
                {
                    return;
                }
                IsInitializing = true;
                _templateClassification = AppViewModel.Instance.IndustryTemplateClassificationsDicionary[AppViewModel.Instance.Settings.Language.ID];

                // Removing each handler before adding it means repeated reloads after a language
                // change or a refresh never attach a handler twice.
                SelectedItems.CollectionChanged -= SelectedItems_CollectionChanged;
                SelectedItems.CollectionChanged += SelectedItems_CollectionChanged;
                DisplaySelectedItems.CollectionChanged -= DisplaySelectedItems_CollectionChanged;
                DisplaySelectedItems.CollectionChanged += DisplaySelectedItems_CollectionChanged;

                // The cache is rebuilt from scratch, so templates removed from the shared list
                // disappear after a reload.
                _infosCache.Clear();
                _publicTemplateList = AppViewModel.Instance.IndustryTemplateList;
                foreach (var item in _publicTemplateList.Infos.ToList())
                {
                    var filePathName = _publicTemplateList.GetLocalDataFilePath(item as SimpleTemplateInfo);
                    // When an info lacks PrinterSeries or ClientType, the values are read from its
                    // local template JSON and written back onto the shared info object, so later
                    // reloads skip the read. A null result from the read leaves the info
                    // unchanged.
                    if (string.IsNullOrEmpty(item.PrinterSeries) || item.ClientType == null)
                    {
                        var templateDetail = Utils.JsonUtil.Read<Norlenex.Templates.Mobile.Template>(filePathName);
                        if (templateDetail != null)
                        {
                            item.PrinterSeries = templateDetail.series;
                            item.ClientType = (ClientType)templateDetail.tClientType;
                        }
                    }
                    // Groups infos by TemplateType, creating the bucket on first sight of a type.
                    if (!_infosCache.ContainsKey(item.TemplateType))
                    {
                        _infosCache[item.TemplateType] = new List<SimpleTemplateInfo>();

                    }
                    _infosCache[item.TemplateType].Add(item);
                }


                // Runs on the thread that called ReLoad, while IsInitializing is still set.
                ReloadClassification();
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
            finally
            {
                IsInitializing = false;
            }
        }

        /// <summary>
        /// Clears SelectedItems, then gathers the cached infos that pass the series filter and
        /// takes their distinct TemplateTypes. Each root from the classification tree is copied
        /// with only the children whose id is in that set, and roots left with no children are
        /// omitted. For example, a root with children 3, 5 and 8, against types {5, 9}, becomes a
        /// copy with child 5 only.
        /// </summary>
        private void ReloadClassification()
        {
            try
            {
                IsClassLoading = true;
                SelectedItems.Do(NotifyCollectionChangedAction.Reset);

                List<SimpleTemplateInfo> infos = new List<SimpleTemplateInfo>();
                var seriesID = SeriesID;
                var hasSeriesID = !string.IsNullOrWhiteSpace(seriesID);
                foreach (var x in _infosCache.ToList())
                {
                    foreach (var item in x.Value)
                    {
                        // An info passes when no series ID is set, when it has no series list, or
                        // when its comma-separated list contains the exact ID. For example, "1,4,"
                        // split with empty entries removed gives ["1","4"] and matches "4", while
                        // "14" does not match "4".
                        if (!hasSeriesID || item.PrinterSeries == null || item.PrinterSeries.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Contains(seriesID))
                        {
                            infos.Add(item);
                        }
                    }
                }
                var sIds = infos.Select(x => x.TemplateType).Distinct().ToList();

                RootClassifications.Do(NotifyCollectionChangedAction.Reset);
                Classifications.Do(NotifyCollectionChangedAction.Reset);
                // The "all" root goes first, so it sits at index 0 and is selected below.
                RootClassifications.Do(NotifyCollectionChangedAction.Add, AllClassificationInstance);
                foreach (var x in _templateClassification.Infos.ToList())
                {
                    if (x.Detail != null)
                    {
                        if (x.Detail.children != null)
                        {
                            // A new root is built so that the filtering never changes the shared
                            // Detail.children list. The child objects themselves are shared
                            // references.
                            Classification root = new Classification
                            {
                                classification_id = x.Detail.classification_id,
                                classification_name = x.Detail.classification_name,
                                parent_id = x.Detail.parent_id,
                                is_all = x.Detail.is_all,
                                children = new List<Classification>()
                            };
                            foreach (var c in x.Detail.children)
                            {
                                if (sIds.Contains(c.classification_id))
                                {
                                    root.children.Add(c);
                                }
                            }
                            if (root.children.Count > 0)
                            {
                                RootClassifications.Do(NotifyCollectionChangedAction.Add, root);
                            }
                        }
                    }
                }
                // Selecting the first root, the "all" entry, cascades into Classifications and
                // then into a template load.
                SelectedRootClassification = RootClassifications.FirstOrDefault();
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
            finally
            {
                IsClassLoading = false;
            }

        }
        /// <summary>
        /// Collects the template view models for a classification, recursing into its children. The
        /// "all" entry takes every cache bucket whose key matches the classification_id of an entry
        /// in the current Classifications collection. Any other entry takes its own bucket. An
        /// exception discards partial results and returns an empty list.
        /// </summary>
        private List<TemplateViewModel> GetClassTemplates(Classification classification)
        {
            List<TemplateViewModel> templates = new List<TemplateViewModel>();
            if (classification == null)
            {
                return templates;
            }
            try
            {
                var seriesID = SeriesID;
                var hasSeriesID = !string.IsNullOrWhiteSpace(seriesID);
                List<SimpleTemplateInfo> infos = new List<SimpleTemplateInfo>();
                if (classification.IsAll())
                {
                    foreach(var x in _infosCache.Where(x => Classifications.Any(y => y.classification_id == x.Key)).ToList())
                    {
                        infos.AddRange(x.Value);
                    }
                }
                else
                {
                    // An id with no cache bucket returns at once, so its children are not visited
                    // either.
                    if (!_infosCache.ContainsKey(classification.classification_id))
                        return templates;
                    infos.AddRange(_infosCache[classification.classification_id]);

                }
                foreach (var info in infos)
                {
                    // Uses the same series rule as ReloadClassification, so only templates counted
                    // there are turned into view models.
                    if (!hasSeriesID || info.PrinterSeries == null || info.PrinterSeries.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Contains(seriesID))
                    {
                        var model = GetTemplateViewModel(info);
                        if (model != null)
                        {
                            templates.Add(model);
                        }
                    }
                }
                // Child results are appended after the parent's own templates, so a parent comes
                // before its descendants in the list.
                if (classification.children != null)
                {
                    foreach (Classification subClass in classification.children)
                    {
                        templates.AddRange(GetClassTemplates(subClass));
                    }
                }
                return templates;
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
                return new List<TemplateViewModel>();
            }

        }

        /// <summary>
        /// Returns null when the template's local data file does not exist, which leaves that
        /// template out of the list. The view model is marked DataOwner.Public and copies the size
        /// and series from the info.
        /// </summary>
        private TemplateViewModel GetTemplateViewModel(SimpleTemplateInfo info)
        {
            try
            {
                var filePath = _publicTemplateList.GetLocalDataFilePath(info);
                if (!File.Exists(filePath))
                {
                    return null;
                }
                return new TemplateViewModel(DataOwner.Public, info.Name, filePath, info.PreviewImage, info.BackgroundImage)
                {
                    Width = info.Width,
                    Height = info.Height,
                    PrinterSeries = info.PrinterSeries
                };
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
                return null;
            }
        }

        /// <summary>
        /// A non-empty list replaces the contents by clearing and then adding each item, while an
        /// empty or null list resets the collection. Image caching then starts for whatever
        /// SelectedItems holds.
        /// </summary>
        private void ShowTemplates(List<TemplateViewModel> templates)
        {
            lock (_showTemplatesLock)
            {
                try
                {
                    if (templates != null && templates.Any())
                    {
                        // Clear raises a Reset, which the mirror handler turns into clearing
                        // DisplaySelectedItems before the adds are inserted.
                        SelectedItems.Clear();
                        foreach (var item in templates)
                        {
                            SelectedItems.Do(NotifyCollectionChangedAction.Add, item);
                        }
                    }
                    else
                    {
                        SelectedItems.Do(NotifyCollectionChangedAction.Reset);
                    }

                    StartGetItemsImage();
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex, "");
                }
            }
        }

        /// <summary>
        /// Works on a snapshot taken by ToList, so later changes to SelectedItems do not disturb
        /// the loop. A failure on one item is logged and the loop moves on to the next.
        /// </summary>
        private void StartGetItemsImage()
        {
            Task.Factory.StartNew(() =>
            {
                foreach (var item in SelectedItems.ToList())
                {
                    try
                    {
                        item.CacheImage();
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Log(ex, "");
                    }
                }
            });
        }
        private ObservableCollection<TemplateViewModel> _selectedItems;
        /// <summary>
        /// Holds the full result for the selected classification. DisplaySelectedItems is the
        /// filtered copy that the view shows.
        /// </summary>
        public ObservableCollection<TemplateViewModel> SelectedItems
        {
            get
            {
                if (_selectedItems == null)
                {
                    _selectedItems = new ObservableCollection<TemplateViewModel>();
                }
                return _selectedItems;
            }
            private set
            {
                if (_selectedItems == value)
                {
                    return;
                }
                _selectedItems = value;
                OnPropertyChanged("SearchCommand");
                OnPropertyChanged("RefreshCommand");
                OnPropertyChanged("SelectedItems");
                this.OnPropertyChanged(() => this.SelectedItems);
            }
        }

        private ObservableCollection<TemplateViewModel> _displaySelectedItems;
        /// <summary>
        /// Filled only by the mirror handler and by Search. Its changes drive IsDisplayResult and
        /// IsEmptyDisplayResult.
        /// </summary>
        public ObservableCollection<TemplateViewModel> DisplaySelectedItems
        {
            get
            {
                if (_displaySelectedItems == null)
                {
                    _displaySelectedItems = new ObservableCollection<TemplateViewModel>();
                }
                return _displaySelectedItems;
            }
            private set
            {
                if (_displaySelectedItems == value)
                {
                    return;
                }
                _displaySelectedItems = value;
                OnPropertyChanged("IsDisplayResult");
                OnPropertyChanged("IsEmptyDisplayResult");
                OnPropertyChanged("SearchCommand");
                OnPropertyChanged("RefreshCommand");
                OnPropertyChanged("DisplaySelectedItems");
                this.OnPropertyChanged(() => this.DisplaySelectedItems);
                this.OnPropertyChanged(() => this.IsEmptyDisplayResult);
                this.OnPropertyChanged(() => this.IsDisplayResult);
            }
        }


        public bool IsDisplayResult
        {
            get
            {
                // True when at least one template is shown.
                return DisplaySelectedItems.Any();
            }
        }
        public bool IsEmptyDisplayResult
        {
            get
            {
                // True only when nothing is loading and no template is shown, so an empty result
                // is reported only after loading has finished.
                return !IsInitializing && !IsClassLoading && !IsRefreshing && DisplaySelectedItems.Count == 0;
            }
        }
        #endregion

        #region 事件处理
        /// <summary>
        /// Clears the cached Name and TipText so their getters read the new language. A background
        /// ReLoad then picks up the classification tree for that language. The icon is not cleared.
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

            try
            {
                Task.Factory.StartNew(() =>
                {
                    ReLoad();
                });
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }

        }
        private void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The mirroring is marshalled through UIAction.Run because SelectedItems is changed
            // from background tasks.
            UIAction.Run(() =>
            {
                try
                {
                    if (e.NewItems != null)
                    {
                        foreach (var item in e.NewItems)
                        {
                            var _newItem = item as TemplateViewModel;

                            var index = SelectedItems.IndexOf(_newItem);
                            // A new item is inserted at its index in SelectedItems when that index
                            // fits the display list. An index of -1 puts it at the front, and an
                            // index past the end appends it. For example, with 5 source items and
                            // 2 shown after a search, a new item at index 4 is appended.
                            if (index >= 0 && index <= DisplaySelectedItems.Count)
                            {
                                DisplaySelectedItems.Insert(index, _newItem);
                            }
                            else
                            {
                                if (index < 0)
                                {
                                    DisplaySelectedItems.Insert(0, _newItem);
                                }
                                if (index > DisplaySelectedItems.Count)
                                {
                                    DisplaySelectedItems.Add(_newItem);
                                }
                            }
                        }
                    }
                    if (e.OldItems != null)
                    {
                        foreach (var item in e.OldItems)
                        {
                            var oldItem = item as TemplateViewModel;
                            DisplaySelectedItems.Remove(oldItem);
                        }
                    }
                    // A Reset carries no OldItems, so it is handled here by clearing the whole
                    // display list.
                    if (e.Action == NotifyCollectionChangedAction.Reset)
                    {
                        DisplaySelectedItems.Clear();
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex, "");
                }
            });
        }


        /// <summary>
        /// Raised on every display change so the empty and non-empty flags update with the list.
        /// </summary>
        private void DisplaySelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                this.OnPropertyChanged(() => this.IsEmptyDisplayResult);
                this.OnPropertyChanged(() => this.IsDisplayResult);
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }

        }
        #endregion

        #region 按钮操作



        public ICommand SearchCommand
        {
            get
            {
                // A new RelayCommand is built on each read. CanExecute is false while _isSearching
                // is set.
                return new RelayCommand(Search, () => { return !_isSearching; });
            }
        }

        /// <summary>
        /// Rebuilds DisplaySelectedItems from a snapshot of SelectedItems. An empty search text
        /// shows everything, and items with an empty name are always kept. Other items match on a
        /// case-sensitive ordinal substring of the name or on exact equality of Width or Height
        /// text. For example, "50" matches the name "Label 50x30" or a width of 50, but the size
        /// check rejects a width of 500.
        /// </summary>
        public void Search()
        {
            try
            {
                _isSearching = true;
                var pList = SelectedItems.ToList();
                DisplaySelectedItems.Clear();
                foreach (var item in pList)
                {
                    if (string.IsNullOrEmpty(SearchText))
                    {
                        DisplaySelectedItems.Add(item);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(item.Name))
                        {
                            DisplaySelectedItems.Add(item);
                        }
                        else
                        {
                            if (item.Name.Contains(SearchText))
                            {
                                DisplaySelectedItems.Add(item);
                            }
                            else
                            {
                                if (item.Width.ToString().Equals(SearchText) ||
                                    item.Height.ToString().Equals(SearchText)
                                    )
                                {
                                    DisplaySelectedItems.Add(item);
                                }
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
                // Cleared in finally so the command becomes executable again even when the filter
                // throws.
                _isSearching = false;
            }
        }


        /// <summary>
        /// 刷新数据
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                // A new command is built on each read, enabled through CanRefreshData.
                return new RelayCommand(Refresh, () => { return CanRefreshData; });
            }

        }
        /// <summary>
        /// Runs on a background task. It sets IsRefreshing and shows the wait cursor, refreshes the
        /// printers, then calls ReLoad. The finally block restores the flag and the arrow cursor
        /// even when the reload throws.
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
                    ReLoad();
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
        #endregion
    }
}
