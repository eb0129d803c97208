/*
 * Drives the window for creating a new label. On construction it sets the document direction,
 * stamps the label with the current version, and on a worker task loads the public template list
 * into a cache grouped by template type, then builds the classification lists for the current
 * printer series. Choosing a classification gathers its templates, and its children's, into
 * SelectedItems. The search text filters that list into _displaySource, and the current page of it
 * is copied into DisplaySelectedItems. Preview images are then loaded in page-first order under
 * one shared cancellation source, and images outside the kept window are released. Changing the
 * printer series fits the label size to the series' limits and rebuilds the classifications. The
 * collection-changed handlers keep the paged view in step when SelectedItems is reset or edited.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Input;
using norlenex.Print;
using norlenex.Print.Series;
using norlenex.Util;
using Norlenex.Templates;
using Norlenex.Templates.Cloud;
using Norlenex.Templates.Mobile;
using Norlenex.WebApi.Model;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Template = Norlenex.Templates.Mobile.Template;

namespace norlenex.Editor.ViewModels
{
    /// <summary>
    /// 创建标签界面的ViewModel类
    /// </summary>
    public class CreateLabelViewModel : LabelViewModel
    {
        /// <summary>
        /// 标签示例系列ID,可为空
        /// </summary>        
        public string SeriesID => PrinterSeries == null ? null : (PrinterSeries.ID == (-1).ToString() ? 1.ToString() : PrinterSeries.ID);

        /// <summary>
        /// Set in ReLoad from the application's public template list. GetTemplateViewModel and
        /// ReLoad use it to resolve each template's local file path.
        /// </summary>
        PublicTemplateList _publicTemplateList;
        /// <summary>
        /// Picked in ReLoad by the current language ID. ReloadClassification reads its Infos to
        /// build the root classifications.
        /// </summary>
        TemplateClassificationList _templateClassification;
        /// <summary>
        /// 字典缓存正在搜索状态，防止重复搜索
        /// </summary>
        bool _isSearching = false;

        /// <summary>
        /// 提取信息缓存 (分类ID，List<T> T=SimpleTemplateInfo 简单模板信息)
        /// 缓存模板信息，减少从服务器加载数量,用于后期进行搜索本地目录
        /// 以类型分类进行缓存
        /// 
        /// [KEY]      TemplateType
        /// [VALUE]    SimpleTemplateInfo
        /// 
        /// </summary>
        Dictionary<int, List<SimpleTemplateInfo>> _infosCache = new Dictionary<int, List<SimpleTemplateInfo>>();

        /// <summary>
        /// 所有搜索结果集合
        /// </summary>
        private ObservableCollection<TemplateViewModel> _selectedItems;

        /// <summary>
        /// 搜索分页缓存锁
        /// </summary>
        private readonly object _showTemplatesLock = new object();

        /// <summary>
        /// 搜索文本
        /// </summary>
        private string _searchText;

        /// <summary>
        /// 所有搜索结果的全量缓存（搜索后一次性计算），用于分页切片
        /// </summary>
        private List<TemplateViewModel> _displaySource = new List<TemplateViewModel>();

        /// <summary>
        /// 当前页面的数据集合
        /// </summary>
        private ObservableCollection<TemplateViewModel> _displaySelectedItems;

        /// <summary>
        /// 所有根分类集合
        /// </summary>
        private ObservableCollection<Classification> _rootClassifications;

        /// <summary>
        /// 展示在列表项上的分类集合【当前界面选中的模板集，不是全局的】
        /// </summary>
        private ObservableCollection<Classification> _classifications;

        /// <summary>
        /// 当前选中的分类
        /// </summary>
        private Classification _selectedClassification;

        /// <summary>
        /// 所有分类及其子颇类
        /// </summary>
        private ObservableCollection<Classification> _allClassifications;

        /// <summary>
        /// 预览缩略图加载取消令牌
        /// </summary>
        private CancellationTokenSource _cacheImageCts;        

        /// <summary>
        /// 当前页码（从 1 开始）
        /// </summary>
        private int _currentPage = 1;

        /// <summary>
        /// 分页命令缓存
        /// </summary>
        private RelayCommand _firstPageCommand;
        /// <summary>
        /// Each command is built lazily by its property. NotifyPagerProperties uses
        /// null-conditional calls so that commands not yet created are skipped.
        /// </summary>
        private RelayCommand _previousPageCommand;
        private RelayCommand _nextPageCommand;
        private RelayCommand _lastPageCommand;

        /// <summary>
        /// ReLoad runs on a thread-pool task, so the constructor returns before the template cache
        /// and classification lists are filled. Until then, the bound collections stay empty.
        /// </summary>
        public CreateLabelViewModel(LabelInfo labelInfo,SimpleTemplateInfo info = null)
            : base(labelInfo,info)
        {
            //PC320、套管标记及TF980系列使用横向方向
            if(PrinterSeriesType == norlenex.Print.Series.PrinterSeriesType.PC320|| IsTubeMarkingSeries||IsUsbNetTF980Series)
            {
                // The direction is only an initial value: OnPrinterSeriesChanged sets it to
                // vertical on every series change.
                DocumentDirection = Norlenex.Documents.DocumentDirection.Horizontal;
            }
            else
            {
                DocumentDirection = Norlenex.Documents.DocumentDirection.Vertical;
            }
            

            //使用最新版本
            labelInfo.Version = AppViewModel.CurrentLabelVersion;
            // This is fire-and-forget. ReLoad catches and logs its own exceptions, so a failure
            // leaves empty lists rather than surfacing.
            Task.Factory.StartNew(() => 
            {
                ReLoad();
            });           
        }

        /// <summary>
        /// 标签尺寸示例系列
        /// </summary>
        public override PrinterSeriesViewModel PrinterSeriesVM
        {
            // Finds the wrapper whose Model is the current series. It returns null when no series
            // is set or when no wrapper in the app-wide list matches.
            get
            {
                var series = this.PrinterSeries;
                if (series == null)
                {
                    return null;
                }
                return AppViewModel.PrinterSeriesVMList.FirstOrDefault(p => p.Model == series);
            }
            set
            {
                // Only an actual change reassigns PrinterSeries and raises the notification.
                // Setting the same wrapper again skips this step but still runs the code below.
                if(this.PrinterSeriesVM != value)
                {
                    PrinterSeries = value.Model;                    
                    this.OnPropertyChanged(nameof(PrinterSeriesVM));
                }

                // The chosen series ID and name are written to app state and settings each time
                // the setter runs, so the next label starts with the same series.
                if (PrinterSeries != null)
                {
                    AppViewModel.Instance.CurrentPrinterSeries = PrinterSeries.ID;  
                    AppViewModel.Instance.Settings.PrinterSeries = PrinterSeries.Name;
                }

                // The classifications are rebuilt on a worker task so that they are filtered by
                // the new SeriesID. This runs even when the selection did not change.
                Task.Factory.StartNew(() =>
                {
                    ReloadClassification();
                });

            }
        }

        /// <summary>
        /// An empty auto-sized label has its series' default size, the size the window shows (the
        /// document's own default, 50 mm, made a PT3100 label 50 mm wide where the window said 100).
        /// </summary>
        public override double DefaultAutoWidth => PrinterSeries?.DefaultWidth ?? base.DefaultAutoWidth;
        /// <summary>
        /// Mirrors DefaultAutoWidth: it uses the series' default height, or the base default when
        /// no series is set.
        /// </summary>
        public override double DefaultAutoHeight => PrinterSeries?.DefaultHeight ?? base.DefaultAutoHeight;

        /// <summary>
        /// 当打印机类型改变时的操作，由于其中有位图类型
        /// 但还没有加载之前，系列类型不明确，则会出错，故对各打印系列明确
        /// </summary>
        protected override void OnPrinterSeriesChanged(PrinterSeries oldSeries,PrinterSeries newSeries)
        {
            // The base handling runs first. The size and margin adjustments below then only apply
            // when a series is set.
            base.OnPrinterSeriesChanged(oldSeries, newSeries);

            if (PrinterSeries != null)
            {
                // For tube marking, a label with no explicit CreateWidth takes the series' default
                // width. If auto width is allowed it is switched on. Otherwise CreateWidth is
                // pinned to the default, so the width block below keeps it.
                if(this.IsTubeMarkingSeries)
                {
                    if (!CreateWidth.HasValue)
                    {
                        this.Width = PrinterSeries.DefaultWidth;

                        if (this.IsAutoWidthEnabled)
                        {
                            this.IsAutoWidth = true;
                        }
                        else
                        {
                            CreateWidth = PrinterSeries.DefaultWidth;
                        }                        
                    }
                    // A margin outside the series' min/max range is reset to the series default.
                    // For example, with a range of 1 to 5, a margin of 8 becomes the default.
                    if (IsContentMarginEnabled)
                    {
                        if(this.PageMargin > PrinterSeries.MaxPageMargin || this.PageMargin < PrinterSeries.MinPageMargin)
                        {
                            this.PageMargin = PrinterSeries.DefaultMargin;
                        }
                    }
                }
                else if (this.IsUsbNetTF980Series)
                {
                    if (!CreateWidth.HasValue)
                    {
                        this.Width = PrinterSeries.DefaultWidth;

                        if (this.IsAutoWidthEnabled)
                        {
                            this.IsAutoWidth = true;
                        }
                        else
                        {
                            CreateWidth = PrinterSeries.DefaultWidth;
                        }
                    }
                    if (IsContentMarginEnabled)
                    {
                        // Unlike the tube-marking branch, a zero margin is also treated as unset
                        // here and replaced by the series default.
                        if (this.PageMargin == 0|| this.PageMargin > PrinterSeries.MaxPageMargin || this.PageMargin < PrinterSeries.MinPageMargin)
                        {
                            this.PageMargin = PrinterSeries.DefaultMargin;
                        }
                    }
                }
                else
                {
                    // TP76I labels are switched to hole-type paper gaps.
                    if (PrinterSeries.PrinterSeriesType == PrinterSeriesType.TP76I)
                    {
                        PaperGapType = PaperGapType.Hole;
                    }
                    

                    // For all other series, auto width simply follows whether it is enabled. It is
                    // forced off when it is not enabled.
                    if (this.IsAutoWidthEnabled)
                    {
                        this.IsAutoWidth = true;
                    }
                    else
                    {
                        this.IsAutoWidth = false;                        
                    }
                }

                //宽度
                if (CreateWidth.HasValue)
                {
                    // An out-of-range CreateWidth is discarded. For example, with a maximum of
                    // 100, a CreateWidth of 120 is cleared and Width falls back to the default.
                    // With a CreateWidth of 60 inside the range and a Width of 50, Width becomes
                    // 60.
                    if (CreateWidth.Value > PrinterSeries.MaxLabelWidth ||
                        CreateWidth.Value < PrinterSeries.MinLabelWidth)
                    {
                        CreateWidth = null;
                        this.Width = PrinterSeries.DefaultWidth;
                    }
                    else if (CreateWidth.Value != this.Width)
                    {
                        this.Width = CreateWidth.Value;
                    }
                }
                else
                {
                    this.Width = PrinterSeries.DefaultWidth;
                }

                //高度
                if (CreateHeight.HasValue)
                {
                    // Same rule for height: an out-of-range CreateHeight is cleared in favour of
                    // the series default height, while an in-range one overrides Height.
                    if (CreateHeight.Value > PrinterSeries.MaxLabelHeight ||
                        CreateHeight.Value < PrinterSeries.MinLabelHeight)
                    {
                        CreateHeight = null;
                        Height = PrinterSeries.DefaultHeight;
                    }
                    else if (CreateHeight.Value != Height)
                    {
                        Height = CreateHeight.Value;
                    }
                }
                else
                {
                    Height = PrinterSeries.DefaultHeight;
                }
            }

            //创建时垂直正常打印
            DocumentDirection = Norlenex.Documents.DocumentDirection.Vertical;

            // Width and Height may have changed above, so the derived display sizes are
            // re-announced. The direction set just before applies to every series change,
            // including a change to null.
            OnPropertyChanged(nameof(DisplayHeight));
            OnPropertyChanged(nameof(DisplayWidth));
        }

        /// <summary>
        /// 选中的分类
        /// </summary>
        public Classification SelectedClassification
        {
            get
            {
                return _selectedClassification;
            }
            set
            {
                // A real change starts a worker task that collects the classification's templates
                // and hands them to ShowTemplates. Assigning the same object does nothing.
                if(_selectedClassification != value)
                {
                    _selectedClassification = value;
                    OnPropertyChanged(nameof(SelectedClassification));
                    Task.Factory.StartNew(() =>
                    {
                        ShowTemplates(GetClassTemplates(SelectedClassification));
                    });
                }
            }
        }

        /// <summary>
        /// 选中的模板集合，与打开文件时的列表无关
        /// </summary>
        public ObservableCollection<TemplateViewModel> SelectedItems
        {
            get
            {
                // Created on first read, so the getter never returns null. ReLoad and
                // ShowTemplates attach the change handler to the instance returned here.
                if(_selectedItems == null)
                {
                    _selectedItems = new ObservableCollection<TemplateViewModel>();
                }
                return _selectedItems;
            }
            private set
            {
                if(_selectedItems == value)
                {
                    return;
                }
                _selectedItems = value;
                OnPropertyChanged(nameof(SelectedItems));
            }
        }

        /// <summary>
        /// 搜索文本
        /// </summary>
        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                // Setting the text does not refilter anything. The filter is only applied when
                // Search runs or the results are re-paged.
                if(_searchText == value)
                {
                    return;
                }
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
            }
        }

        /// <summary>
        /// 当前展示结果集合
        /// </summary>
        public ObservableCollection<TemplateViewModel> DisplaySelectedItems
        {
            get
            {
                if(_displaySelectedItems == null)
                {
                    _displaySelectedItems = new ObservableCollection<TemplateViewModel>();
                }
                return _displaySelectedItems;
            }
            private set
            {
                if(_displaySelectedItems == value)
                {
                    return;
                }
                _displaySelectedItems = value;
                OnPropertyChanged(nameof(DisplaySelectedItems));
                // The empty flag depends on which collection instance is current, so it is raised
                // alongside the collection itself.
                OnPropertyChanged(nameof(IsEmptyDisplayResult));
            }
        }

        public System.Windows.Input.ICommand SearchCommand
        {
            get 
            {
                // A new command is built on each read. Its CanExecute reads _isSearching at the
                // moment it is queried.
                return new RelayCommand(Search, () => !_isSearching);
            }
        }

        /// <summary>
        /// 执行搜索
        /// </summary>
        public void Search()
        {
            try
            {
                // The flag makes SearchCommand report it cannot execute while a search is running.
                // The finally block clears the flag even when the search throws.
                _isSearching = true;
                // Re-filters the current classification's results with the current SearchText and
                // jumps back to page 1.
                ShowPagedTemplates(SelectedItems, resetToFirstPage: true);
            }
            catch(Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
            finally
            {
                _isSearching = false;   
            }
        }

        /// <summary>
        /// 判断搜索的结果是否为空
        /// </summary>
        public bool IsEmptyDisplayResult
        {
            get
            {
                // True when the current page holds no items, either because nothing matched or
                // because the results were just reset.
                return DisplaySelectedItems.Count == 0;
            }
        }

        /// <summary>
        /// 根分类集合
        /// </summary>
        public ObservableCollection<Classification> RootClassifications
        {
            get
            { 
                if (_rootClassifications == null)
                {
                    _rootClassifications = new ObservableCollection<Classification>();
                }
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

        /// <summary>
        /// 当前分类以及其子分类（每次随着根目录的切换，也会切换分类）
        /// </summary>
        public ObservableCollection<Classification> Classifications
        {
            get
            {
                if (_classifications == null)
                {
                    _classifications = new ObservableCollection<Classification>();
                }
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

        /// <summary>
        /// 所有分类【没有根分类项，线性排布】、
        /// </summary>
        public ObservableCollection<Classification> AllClassifications
        {
            get
            {
                if (_allClassifications == null)
                {
                    _allClassifications = new ObservableCollection<Classification>();
                }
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
        /// Builds a new "all" classification on each read, with is_all set, a localized name and an
        /// empty children list. ReloadClassification puts it first in AllClassifications.
        /// </summary>
        public static Classification AllClassificationInstance
        {
            get
            {
                Classification classification = new Classification()
                {
                    is_all = 1,
                    classification_name = ResourceUtil.GetString("Home.Option.Classifications.All.SharedFiles"),
                    children = new List<Classification>(),
                };

                return classification;
            }
        }

        /// <summary>
        /// 当前页码（从 1 开始），命令按钮与此联动
        /// </summary>
        public int CurrentPage
        {
            get => _currentPage;
            set
            {
                // The requested page is passed through the pager helper's ClampPage with the
                // filtered count. If the result equals the current page, nothing is refreshed.
                var clamped = Options.HomeOptionPager.ClampPage(value, TotalCount);
                if (_currentPage == clamped)
                {
                    return;
                }

                _currentPage = clamped;
                OnPropertyChanged(nameof(CurrentPage));
                // The new page is sliced into the display before the pager properties and command
                // states are re-announced.
                ApplyCurrentPageToDisplay();
                NotifyPagerProperties();
            }
        }

        /// <summary>
        /// Counts the filtered results in _displaySource, not the unfiltered SelectedItems.
        /// </summary>
        public int TotalCount => _displaySource?.Count ?? 0;

        public int TotalPages => Options.HomeOptionPager.TotalPages(TotalCount);

        /// <summary>
        /// Both navigation flags are false when there are no results, which disables all four page
        /// commands.
        /// </summary>
        public bool CanGoPreviousPage => CurrentPage > 1 && TotalCount > 0;

        public bool CanGoNextPage => CurrentPage < TotalPages && TotalCount > 0;

        public bool IsPagerVisible => TotalCount > 0;

        public string PageInfoText => Options.HomeOptionPager.FormatPageInfo(CurrentPage, TotalPages, TotalCount);

        /// <summary>
        /// First and Previous share the CanGoPreviousPage check. Next and Last share CanGoNextPage,
        /// so they enable and disable together.
        /// </summary>
        public RelayCommand FirstPageCommand => _firstPageCommand ??= new RelayCommand(
            () =>
            {
                CurrentPage = 1;                
            },
            () => CanGoPreviousPage);

        public RelayCommand PreviousPageCommand => _previousPageCommand ??= new RelayCommand(
            () =>
            {
                CurrentPage = CurrentPage - 1;
            },
            () => CanGoPreviousPage);

        public RelayCommand NextPageCommand => _nextPageCommand ??= new RelayCommand(
            () => {
                CurrentPage = CurrentPage + 1;
            },
            () => CanGoNextPage);

        public RelayCommand LastPageCommand => _lastPageCommand ??= new RelayCommand(
            () =>
            {
                CurrentPage = TotalPages;
            },
            () => CanGoNextPage);


        /// <summary>
        /// 展示模板集合
        /// </summary>
        /// <param name="templates">模板集合</param>
        void ShowTemplates(List<TemplateViewModel> templates)
        {
            // The lock serializes the worker tasks started by classification changes, so that two
            // result sets are never swapped in at the same time.
            lock (_showTemplatesLock)
            {
                try
                {
                    var newItems = templates ?? new List<TemplateViewModel>();
                    // The old items are captured before the swap so that they can be disposed once
                    // the UI has let go of them.
                    var oldItems = SelectedItems.ToList();

                    // The handler is detached so that ReplaceAll does not fire its Reset or
                    // re-page path on top of the paging done below. The finally block reattaches
                    // it even if ReplaceAll throws.
                    SelectedItems.CollectionChanged -= SelectedItems_CollectionChanged;
                    try
                    {
                        ObservableCollectionHelper.ReplaceAll(SelectedItems, newItems);
                    }
                    finally
                    {
                        SelectedItems.CollectionChanged += SelectedItems_CollectionChanged;
                    }

                    // On the UI thread, pending preview loads are stopped and the page is emptied
                    // before the old view models are disposed. This means no visible item is
                    // disposed while still bound.
                    Util.UIAction.Run(() =>
                    {
                        CancelPreviewLoading();

                        // 释放当前持有的所有预览图（搜索前后各自只有一次全量计算）
                        var oldDisplay = DisplaySelectedItems.ToList();
                        DisplaySelectedItems.Clear();
                        // Distinct ensures each item is disposed once, since the old page items
                        // also sit in the old SelectedItems. The new items are fresh view models
                        // from GetClassTemplates, so disposing the old ones leaves them untouched.
                        foreach (var item in oldDisplay.Concat(oldItems).Distinct())
                        {
                            // A failing Dispose is swallowed so that the remaining items are still
                            // released.
                            try { item.Dispose(); } catch { }
                        }

                        ShowPagedTemplates(newItems, resetToFirstPage: true);
                    });
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
            }
        }
        /// <summary>
        /// 取消当前页预览图异步加载（翻页、新搜索、分类切换时调用）
        /// </summary>
        private void CancelPreviewLoading()
        {
            // Cancelling signals the token held by CacheImagesBatch, which stops before its next
            // item. The source is then disposed and cleared, so a second call does nothing.
            _cacheImageCts?.Cancel();
            _cacheImageCts?.Dispose();
            _cacheImageCts = null;
        }

        /// <summary>
        /// Raises every pager-derived property and re-queries the CanExecute of each page command
        /// already created, so the buttons match the new count and page.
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
        /// 一次性展示整个搜索结果集（用于搜索/切换分类）
        /// </summary>
        private void ShowPagedTemplates(IEnumerable<TemplateViewModel> templates, bool resetToFirstPage)
        {
            // Filtering runs on the calling thread before the UI hop, using a ToList snapshot. A
            // null input becomes an empty list.
            var source = FilterForDisplay(templates?.ToList());

            Util.UIAction.Run(() =>
            {
                CancelPreviewLoading();

                _displaySource = source;

                // Without a reset, the current page is kept and clamped against the new count. For
                // example, while on page 4, the helper is given 4 and the new TotalCount.
                if (resetToFirstPage || _currentPage < 1)
                {
                    _currentPage = 1;
                }

                _currentPage = Options.HomeOptionPager.ClampPage(_currentPage, TotalCount);

                // The pager properties are raised before the slice, so the bound labels and
                // buttons reflect the new count when the page appears.
                NotifyPagerProperties();

                ApplyCurrentPageToDisplay();
            });
        }

        /// <summary>
        /// 将当前页数据切片到展示集合，并按顺序加载预览图
        /// </summary>
        private void ApplyCurrentPageToDisplay()
        {
            // 从全量缓存进行切片
            var pageItems = Options.HomeOptionPager.GetPageItems(_displaySource, CurrentPage);           
            // The kept window comes from the pager helper with the argument 3. Its items keep
            // their previews, and the items outside it are released below.
            var cacheItems = Options.HomeOptionPager.GetCachedPageItems(_displaySource, CurrentPage, 3);
                      
            // Replaces the page contents with this page's slice. Changes to this collection also
            // raise IsEmptyDisplayResult through its handler.
            ObservableCollectionHelper.ReplaceAll(DisplaySelectedItems, pageItems);
            OnPropertyChanged(nameof(IsEmptyDisplayResult));

            // 取消上一页尚未完成的预览加载
            CancelPreviewLoading();

            // 释放预览缓存范围之外（前后 ±1 页）的预览图，避免快速翻页累积导致 OOM
            ReleasePreviewImagesOutside(cacheItems);

            // Each page gets its own cancellation source, stored in _cacheImageCts, so that the
            // next page change or search can stop this batch.
            var cts = new CancellationTokenSource();
            _cacheImageCts = cts;
            StartGetItemsImage(OrderPreviewLoad(pageItems, cacheItems), cts.Token);
        }

        /// <summary>
        /// 清除预览缓存范围外的预览图数据（仅在翻页时调用）
        /// </summary>
        private void ReleasePreviewImagesOutside(ICollection<TemplateViewModel> keep)
        {
            // With no results there is nothing to release, including when keep is empty.
            if (_displaySource == null || _displaySource.Count == 0)
                return;

            // An incoming HashSet is reused as is. An empty or null keep gives a null set, which
            // means every result has its preview released.
            var keepSet = keep != null && keep.Count > 0
                ? keep as HashSet<TemplateViewModel> ?? new HashSet<TemplateViewModel>(keep)
                : null;

            foreach (var item in _displaySource)
            {
                if (item == null)
                    continue;

                if (keepSet != null && keepSet.Contains(item))
                    continue;

                // Only the preview image is dropped; the view model itself stays in _displaySource
                // for later pages.
                item.ReleasePreviewImage();
            }
        }

        /// <summary>
        /// 组合页项与缓存项：当前页优先，顺序为页内项在前、缓存项在后
        /// </summary>
        private static List<TemplateViewModel> OrderPreviewLoad(
            List<TemplateViewModel> pageItems,
            List<TemplateViewModel> cacheItems)
        {
            // Capacity is taken from the cache window, or from the page when the window is null.
            var ordered = new List<TemplateViewModel>(cacheItems?.Count ?? pageItems.Count);
            var seen = new HashSet<TemplateViewModel>();

            if (pageItems != null)
            {
                foreach (var item in pageItems)
                {
                    // Page items come first, then cache items, with nulls and repeats skipped. For
                    // example, page [A,B] with cache [Z,A,B,C] gives [A,B,Z,C], so the visible
                    // previews load first.
                    if (item != null && seen.Add(item))
                        ordered.Add(item);
                }
            }

            if (cacheItems != null)
            {
                foreach (var item in cacheItems)
                {
                    if (item != null && seen.Add(item))
                        ordered.Add(item);
                }
            }

            return ordered;
        }

        /// <summary>
        /// 名称、宽度、高度
        /// </summary>
        /// <param name="infos"></param>
        /// <returns></returns>
        List<TemplateViewModel> FilterForDisplay(List<TemplateViewModel> infos)
        {
            // An empty SearchText keeps everything. Otherwise an item is kept if it has no name,
            // if its name contains the text (an ordinal, case-sensitive match), or if its width or
            // height text equals the text exactly. For example, with "50", a template 50 wide is
            // kept whatever its name.
            var list = new List<TemplateViewModel>();
            if (infos == null)
                return list;
            foreach (var info in infos)
            {
                // The search text is re-read for each item, so every item sees the value current
                // at that moment.
                if (string.IsNullOrEmpty(SearchText))
                {
                    list.Add(info);
                    continue;
                }
                if (string.IsNullOrEmpty(info.Name))
                {
                    list.Add(info);
                    continue;
                }
                if (info.Name.Contains(SearchText))
                {
                    list.Add(info);
                    continue;
                }
                if (info.Width.ToString().Equals(SearchText))
                {
                    list.Add(info);
                    continue;
                }
                if (info.Height.ToString().Equals(SearchText))
                {
                    list.Add(info);
                    continue;
                }
            }
            return list;
        }

        /// <summary>
        /// 异步加载当前页面的缩略图
        /// </summary>
        /// <param name="items">当前页面的TemplateViewModal列表</param>
        void StartGetItemsImage(IList<TemplateViewModel> items, CancellationToken token)
        {
            // An empty page starts no background work.
            if (items == null || items.Count == 0)
                return;

            // A List is used directly; any other IList is copied, so the batch works on its own
            // list.
            var snapshot = items as List<TemplateViewModel>
                           ?? new List<TemplateViewModel>(items);

            // The task is discarded. CacheImagesBatch logs per-item failures, so nothing surfaces
            // from here.
            _ = CacheImagesBatch(snapshot, token);
        }

        /// <summary>
        /// 成批处理缩略图加载
        /// </summary>
        /// <param name="items"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        static async Task CacheImagesBatch(
                                IList<TemplateViewModel> items,
                                CancellationToken token)
        {
            // Previews load one at a time in the given order, so the visible page finishes before
            // the neighbouring items.
            foreach (var item in items)
            {
                // Cancellation is checked before each item. An item already loading stops early
                // only if CacheImage observes the token.
                if (token.IsCancellationRequested)
                    break;

                try
                {
                    // The continuation does not return to the UI context. Any exception, including
                    // one from cancellation, is logged, and the loop moves on to the next
                    // cancellation check.
                    await item.CacheImage(token).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
            }
        }

        /// <summary>
        /// 加载所有的模板信息，进行缓存管理
        /// </summary>
        void ReLoad()
        {
            try
            {
                // The lookup is keyed by the current language ID. A missing key throws, is caught
                // below and logged, and leaves the cache and classifications unbuilt.
                _templateClassification = AppViewModel.Instance.TemplateClassificationsDicionary[AppViewModel.Instance.Settings.Language.ID];

                // Removing the handler before adding it keeps repeated ReLoad calls from attaching
                // it twice. The same applies to the display handler below.
                SelectedItems.CollectionChanged -= SelectedItems_CollectionChanged;
                SelectedItems.CollectionChanged += SelectedItems_CollectionChanged;

                DisplaySelectedItems.CollectionChanged -= DisplaySelectedItems_CollectionChanged;
                DisplaySelectedItems.CollectionChanged += DisplaySelectedItems_CollectionChanged;

                // 清空原始数据集合
                ObservableCollectionHelper.Do(SelectedItems, NotifyCollectionChangedAction.Reset, null, false, 0);
                // The cache is rebuilt from scratch, so templates removed from the public list
                // disappear.
                _infosCache.Clear();

                _publicTemplateList = AppViewModel.Instance.PublicTemplateList;


                // The list is snapshotted with ToList, so the loop is not affected if the source
                // list changes meanwhile.
                var allData = _publicTemplateList.Infos.ToList();
                foreach (var info in allData)
                {
                    // 优先使用 SimpleTemplateInfo 中缓存的 PrinterSeries 字符串
                    // 仅当 PrinterSeries 或 ClientType 为空时才解析模板文件进行兜底迁移
                    string tempPath = _publicTemplateList.GetLocalDataFilePath(info);

                    // The template file is only read as a fallback, when the cached series string
                    // or client type is missing. The values read are written back onto the info
                    // object for later calls.
                    if (string.IsNullOrEmpty(info.PrinterSeries) || info.ClientType == null)
                    {
                        var t = JsonUtil.Read<Template>(tempPath);
                        if (t != null)
                        {
                            info.PrinterSeries = t.series;
                            info.ClientType = (ClientType)t.tClientType;
                        }
                    }

                    // Templates are grouped by TemplateType. Later code looks up these keys by
                    // classification_id.
                    if (!_infosCache.ContainsKey(info.TemplateType))
                    {
                        _infosCache[info.TemplateType] = new List<SimpleTemplateInfo>();
                    }

                    _infosCache[info.TemplateType].Add(info);
                }


                // Classifications are built only after the cache is complete, because they are
                // filtered by which types have visible templates.
                ReloadClassification();
            }
            catch(Exception ex)
            {
                Log.Error($"Error:{ex}");
            }

        }

        void ReloadClassification()
        {
            try
            {
                //先释放已有的数据
                ObservableCollectionHelper.Do(SelectedItems, NotifyCollectionChangedAction.Reset, null, false, 0);

                //根据打印机类型过滤分类结果是不是存在当前打印机类型对应的结果，有的不需要加载出来，只加载存在的
                List<SimpleTemplateInfo> selectedResult = new List<SimpleTemplateInfo>();
                // SeriesID maps a series ID of "-1" to "1" and gives null when no series is set. A
                // null or blank ID turns filtering off.
                var currentSeriesID = SeriesID;
                bool needFilterBySeriesID = !string.IsNullOrWhiteSpace(currentSeriesID);

                // The dictionary is snapshotted before iteration.
                var snapshot = _infosCache.ToList();
                // A template passes if filtering is off, if it has no series string, or if its
                // comma-separated series list holds the exact ID. For example, "1,5" matches ID
                // "5" but not "15".
                foreach (var keyPair in snapshot)
                {
                    foreach (var info in keyPair.Value)
                    {
                        // 若未设置打印机系列，则显示所有模板
                        if (!needFilterBySeriesID 
                            || info.PrinterSeries == null
                            || info.PrinterSeries.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Contains(currentSeriesID))
                        {
                            selectedResult.Add(info);
                        }                        
                    }
                }

                // These are the type IDs with at least one visible template. Only classifications
                // among them are shown.
                var selectedClassifications = selectedResult.Select(x => x.TemplateType).Distinct().ToList();

                //重新加载全部可能分类
                ObservableCollectionHelper.Do(RootClassifications, NotifyCollectionChangedAction.Reset, null, false, 0);
                ObservableCollectionHelper.Do(Classifications, NotifyCollectionChangedAction.Reset, null, false, 0);
                ObservableCollectionHelper.Do(AllClassifications, NotifyCollectionChangedAction.Reset, null, false, 0);
                // A root is used only when it has Detail and a children list. A copy is made
                // holding just the children that have visible templates, and roots left without
                // children are dropped.
                foreach (var info in _templateClassification.Infos.ToList())
                {
                    if (info.Detail != null&&info.Detail.children !=null)
                    {
                        Classification classification = new Classification()
                        {
                            classification_id = info.Detail.classification_id,
                            classification_name = info.Detail.classification_name,
                            parent_id = info.Detail.parent_id,
                            is_all = info.Detail.is_all,
                            children = new List<Classification>(),
                        };

                        foreach (var child in info.Detail.children)
                        {
                            if(selectedClassifications.Contains(child.classification_id))
                            {
                                classification.children.Add(child);
                            }
                        }

                        if (classification.children.Count > 0)
                        {
                            ObservableCollectionHelper.Do(RootClassifications, NotifyCollectionChangedAction.Add, classification, false, 0);
                        }
                    }
                }

                //只取第一级
                var rootClassifications = RootClassifications.ToList();
                // The flat list starts with a new "all" item, followed by every surviving child.
                // The roots themselves are not added.
                ObservableCollectionHelper.Do(AllClassifications, NotifyCollectionChangedAction.Reset, null, false, 0);
                ObservableCollectionHelper.Do(AllClassifications, NotifyCollectionChangedAction.Add, AllClassificationInstance, false, 0);
                foreach (var item in rootClassifications)
                {
                    foreach(var temp in item.children)
                    {
                        ObservableCollectionHelper.Do(AllClassifications, NotifyCollectionChangedAction.Add, temp, false, 0);
                    }
                }

                // Selecting the first entry, the "all" item when the list was built, goes through
                // the SelectedClassification setter, which loads and pages its templates.
                SelectedClassification = AllClassifications.FirstOrDefault();
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }


        /// <summary>
        /// 获取某分类下的模板集合列表
        /// </summary>
        List<TemplateViewModel> GetClassTemplates(Classification classification)
        {
            var result = new List<TemplateViewModel>();
            // A null classification yields an empty list.
            if (classification == null)
            {
                return result;
            }

            try
            {
                var currentSeriesID = SeriesID;
                bool needFilterBySeriesID = !string.IsNullOrWhiteSpace(currentSeriesID);

                List<SimpleTemplateInfo> infos = new List<SimpleTemplateInfo>();
                // The "all" classification gathers every cached template, whatever its type.
                if (classification.IsAll())
                {
                    var snapshot = _infosCache.ToList();
                    foreach (var keyPair in snapshot)
                    {
                        infos.AddRange(keyPair.Value);
                    }
                }
                else
                {
                    // A classification with no cached templates returns at once, so its children
                    // are not visited either.
                    if (!_infosCache.ContainsKey(classification.classification_id))
                    {
                        return result;
                    }
                    else
                    {
                        infos.AddRange(_infosCache[classification.classification_id]);
                    }
                }

                foreach (var info in infos)
                {
                    // Same series rule as in ReloadClassification: no filter, no series string, or
                    // an exact match in the comma-separated list.
                    if ((!needFilterBySeriesID)
                        || info.PrinterSeries == null
                        || info.PrinterSeries.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Contains(currentSeriesID))
                    {
                        var vm = GetTemplateViewModel(info);
                        if (vm != null)
                        {
                            result.Add(vm);
                        }
                    }
                }

                // Children are added recursively after the classification's own templates. The
                // "all" item's children list is empty, so nothing is added for it.
                if (classification.children != null)
                {
                    foreach (var child in classification.children)
                    {
                        result.AddRange(GetClassTemplates(child));
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                // Any failure discards the partial results and returns an empty list.
                Log.Error($"Error:{ex}");
                return new List<TemplateViewModel>();
            }
        }

        /// <summary>
        /// 获取一个模板信息
        /// </summary>
        /// <param name="info">简单模板信息</param>
        /// <returns>模板viewmodel对象</returns>
        TemplateViewModel GetTemplateViewModel(SimpleTemplateInfo info)
        {
            try
            {
                // Templates without a local data file are skipped. The null return tells the
                // caller to leave them out.
                string tempPath = _publicTemplateList.GetLocalDataFilePath(info);
                if (!File.Exists(tempPath))
                {
                    return null;
                }

                // A new view model is built on every call, so each classification switch produces
                // fresh objects, which ShowTemplates later disposes.
                var vm = new TemplateViewModel(Norlenex.Templates.Cloud.DataOwner.Public,
                                    info.Name,
                                    tempPath,
                                    info.PreviewImage,
                                    info.BackgroundImage)
                {
                    Width = info.Width,
                    Height = info.Height,
                    PrinterSeries = info.PrinterSeries,
                };

                return vm;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
                return null;
            }
        }

        /// <summary>
        /// 已选项列表发生变化时的响应
        /// </summary>
        /// <param name="sender">ObservableCollection&lt;TemplateViewModel&gt; 对象</param>
        /// <param name="e">已选项发生的变化情况</param>
        void SelectedItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // A reset disposes every view model held by the full result list and the current page,
            // then empties both. ReloadClassification's reset reaches this path; ShowTemplates'
            // ReplaceAll does not, because its handler is detached.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                Util.UIAction.Run(() =>
                {
                    try
                    {
                        // 释放当前页 + 上一次搜索残留项的替代预览图（_displaySource 持有全量预览图，一并释放防止OOM）
                        CancelPreviewLoading();

                        // The full results and the page are merged with Distinct, so items on the
                        // current page are disposed only once.
                        var oldDisplay = (_displaySource ?? new List<TemplateViewModel>())
                            .Concat(DisplaySelectedItems)
                            .Distinct()
                            .ToList();

                        DisplaySelectedItems.Clear();
                        _displaySource = new List<TemplateViewModel>();

                        foreach (var item in oldDisplay)
                        {
                            try { item.Dispose(); } catch { }
                        }

                        NotifyPagerProperties();
                        OnPropertyChanged(nameof(IsEmptyDisplayResult));
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Error:{ex}");
                    }
                });
            }
            else
            {
                // Any other change re-pages the current SelectedItems and keeps the current page,
                // clamped to the new count.
                Util.UIAction.Run(() =>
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
        }

        /// <summary>
        /// Keeps IsEmptyDisplayResult in step with every change to the page collection, including
        /// ReplaceAll and Clear.
        /// </summary>
        void DisplaySelectedItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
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
    }
}
