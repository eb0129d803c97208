/*
 * Backs a label-editing canvas. It wraps a Document model, builds a view model for each of its
 * elements, and keeps the Elements list in step with Model.Elements through a collection-changed
 * handler. Most Draw methods only prepare an element and put a command into CurrentCommand.
 * DrawCompleted sizes whatever DrawingElement has been set, keeps it inside the content area,
 * records it and selects it. Edits become operation objects on two newest-first stacks of at most
 * 20 entries, and Undo and Redo move them between the stacks. Page count, page number, grid counts
 * and the geometry the view binds to are derived from external data rows, the auto-increase count,
 * the row/column combination, direction and LayoutScale.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Media.Imaging;
using norlenex.Print;
using Norlenex.Document.Views.DataBindings;
using Norlenex.Document.Views.Documents;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.Elements.Codes;
using Norlenex.Document.Views.Elements.Tables;
using Norlenex.Document.Views.Image;
using Norlenex.Document.Views.ViewModels.Codes;
using Norlenex.Document.Views.ViewModels.Commands;
using Norlenex.Document.Views.Operations;
using Norlenex.Document.Views.ViewModels.Paths;
using Norlenex.Document.Views.ViewModels.Tables;
using norlenex.Util;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using norlenex.Print.Carving;
using norlenex.Print.Carving.Models;
using norlenex.Print.Series;
using norlenex.Util.TableLayout;
using Norlenex.WebApi;
using System.Collections.ObjectModel;
using norlenex.Languages;
using Avalonia.Media.Fonts;
using norlenex.util;
using norlenex.Print;
using Norlenex.Document.Views.Controls;
using SkiaSharp;
using Norlenex.Document.Views.Elements.Paths;
using Norlenex.Document.Views.Elements.Terminals;
using Norlenex.Document.Views.ViewModels.Terminals;
using Norlenex.Documents;
using Norlenex.Documents.DataBindings;
using Norlenex.Documents.Elements.Paths;
using Norlenex.Documents.ViewModels;
using Norlenex.Documents.ViewModels.Operations;
using Norlenex.Documents.ViewModels.Paths;
using Norlenex.Documents.Elements;
using Norlenex.Documents.Elements.Codes;
using Norlenex.Documents.ViewModels.Carving;


namespace Norlenex.Document.Views.ViewModels
{
    using Document = Norlenex.Document.Views.Documents.Document;
    /// <summary>
    /// AddItem and RemoveItem satisfy IUpdateCollectionObject and route to LoadElement and
    /// RemoveElement. Items added that way get the same event wiring as elements loaded by the
    /// constructors, and their models reach Model.Elements through the collection handler.
    /// </summary>
    public class DocumentViewModel : ObservableObject, IUpdateCollectionObject, IDisposable, IElementsPanelViewModel, IDataSource
    {
        /// <summary>
        /// Printer chosen for this document. It is a plain public field, so setting it raises no
        /// change notification.
        /// </summary>
        public IPrinter? DocumentSelectedPrinter;             //选择的打印机
        /// <summary>
        /// Undo stack, newest first. AddOperationRecord inserts at index 0 and Undo takes index 0.
        /// </summary>
        private ObservableCollection<IOperation> _operations = new ObservableCollection<IOperation>();             //动作(撤销）
        /// <summary>
        /// Redo stack, also newest first. Undo pushes onto it and Redo pops from it.
        /// </summary>
        private ObservableCollection<IOperation> _canceledOperations = new ObservableCollection<IOperation>();     //动作(重做）

        /// <summary>
        /// Maps each TextElement model to the view model GetViewModel built for it; no other
        /// element type is recorded. A child document's GetViewModel looks in its parent's map to
        /// carry IsFill over for the same text element.
        /// </summary>
        public ConcurrentDictionary<object, object> CreatedElements = new ConcurrentDictionary<object, object>();

        /// <summary>
        /// Binding types an element may take in this document. LoadElement resets an element whose
        /// type is not in this list to the first entry, Input. Subclasses change the list by
        /// overriding GetDataBindingTypes.
        /// </summary>
        private static readonly List<DataBindingType> _dataBindingTypes = new List<DataBindingType> { DataBindingType.Input, DataBindingType.AutoIncrease, DataBindingType.ExternalData };

        /// <summary>
        /// Cap on each of the undo and redo stacks. With 20 records already held, the 21st insert
        /// drops the oldest entry and disposes it.
        /// </summary>
        public const int MaxOperationRecordCount = 20;               //打印操作点最大数量

        /// <summary>
        /// Every model element goes through GetViewModel and LoadElement before the Elements
        /// handler is attached. The parent is passed on, so a child document can reuse the fill
        /// flag its parent recorded for the same text element.
        /// </summary>
        public DocumentViewModel(Document document, DocumentViewModel? parent = null)
        {
            Model = document;
            Parent = parent;
            // Must exist before the loading loop, because LoadElement adds elements that arrive
            // already selected to this list.
            _selectedElements = new SelectedElementsViewModel(this);
            Elements = new ObservableCollection<DocumentElementViewModel>();
            foreach (var element in document.Elements)
            {
                LoadElement(GetViewModel(element, parent));
            }
            // Attached only after the loop. If it were attached earlier, each loaded element would
            // be added to Model.Elements a second time, since its model is already there.
            Elements.CollectionChanged += Elements_CollectionChanged;
            SelectedElements.CollectionChanged += SelectedElements_CollectionChanged;

            SizeChanged += DocumentViewModel_SizeChanged;

            // The remove-then-add pair keeps this instance subscribed at most once to the
            // clipboard singleton, which is shared by all documents and outlives this view model.
            // Dispose removes the subscription again.
            DocumentClipboard.Instance.PropertyChanged -= DocumentClipboardInstance_PropertyChanged;
            DocumentClipboard.Instance.PropertyChanged += DocumentClipboardInstance_PropertyChanged;
        }

        /// <summary>
        /// Forwards clipboard changes to HasCopyedObjects as a CanPaste change, so paste buttons
        /// query it again. A null or empty property name means all properties changed and is
        /// forwarded the same way.
        /// </summary>
        private void DocumentClipboardInstance_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HasCopyedObjects" || string.IsNullOrEmpty(e.PropertyName))
            {
                OnPropertyChanged("CanPaste");
            }
        }

        /// <summary>
        /// Any size change moves the content rectangle, so ContentBounds is announced again.
        /// </summary>
        private void DocumentViewModel_SizeChanged(object? sender, EventArgs e)
        {
            OnPropertyChanged("ContentBounds");
        }

        /// <summary>
        /// Differs from the first constructor in three ways. It sets IsReadOnly, it copies the
        /// document's IsPrintOrPreview flag onto each element before building its view model, and
        /// it leaves Parent null even though the parent is still handed to GetViewModel.
        /// </summary>
        public DocumentViewModel(Document document, bool isReadOnly, DocumentViewModel? parent = null)
        {
            Model = document;
            IsReadOnly = isReadOnly;
            _selectedElements = new SelectedElementsViewModel(this);

            Elements = new ObservableCollection<DocumentElementViewModel>();
            foreach (var element in document.Elements)
            {
                element.IsPrintOrPreview = Model.IsPrintOrPreview;
                LoadElement(GetViewModel(element, parent));
            }

            Elements.CollectionChanged += Elements_CollectionChanged;
            SelectedElements.CollectionChanged += SelectedElements_CollectionChanged;
            SizeChanged += DocumentViewModel_SizeChanged;

            DocumentClipboard.Instance.PropertyChanged -= DocumentClipboardInstance_PropertyChanged;
            DocumentClipboard.Instance.PropertyChanged += DocumentClipboardInstance_PropertyChanged;
        }

        /// <summary>
        /// Builds a new view model over the same Document instance with the same read-only flag.
        /// Undo history, selection, scales and the parent are not carried over.
        /// </summary>
        public virtual DocumentViewModel Clone()
        {
            return new DocumentViewModel(Model, IsReadOnly);
        }

        /// <summary>
        /// Canvas list of element view models. Elements_CollectionChanged mirrors each addition and
        /// removal into Model.Elements.
        /// </summary>
        public ObservableCollection<DocumentElementViewModel> Elements { get; private set; }

        public Document Model { get; private set; }

        /// <summary>
        /// Set only by the first constructor.
        /// </summary>
        public DocumentViewModel? Parent { get; private set; }

        public ObservableCollection<IOperation> Operations
        {
            get { return _operations; }
        }

        public ObservableCollection<IOperation> CanceledOperations
        {
            get { return _canceledOperations; }
        }

        /// <summary>
        /// Returns a new RelayCommand on each read. This command and RedoCommand can always execute
        /// and do nothing when their stack is empty.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand(Undo);
            }
        }


        public ICommand RedoCommand
        {
            get
            {
                return new RelayCommand(Redo);
            }
        }

        /// <summary>
        /// Pushes an already executed step onto the undo stack. Redo also calls this, so a step
        /// that is redone lands back on the undo stack. Unlike the redo push, this path filters out
        /// empty property lists.
        /// </summary>
        public void AddOperationRecord(IOperation operation)
        {
            // A step that changed nothing (e.g. a nudge of locked elements only) is no undo step.
            if (operation is UpdatePropertysOperationList { Count: 0 })
            {
                return;
            }
            // Newest step at index 0, where Undo looks first.
            _operations.Insert(0, operation);
            // Trim example: with 20 records held, inserting one more makes 21, so the item at
            // index 20 (the oldest) is removed and disposed.
            if (_operations.Count > MaxOperationRecordCount)
            {
                var last = _operations.Last();
                _operations.RemoveAt(_operations.Count - 1);
                last.Dispose();
            }
        }

        public void AddCanceledOperationRecord(IOperation operation)
        {
            _canceledOperations.Insert(0, operation);
            if (_canceledOperations.Count > MaxOperationRecordCount)
            {
                var last = _canceledOperations.Last();
                _canceledOperations.RemoveAt(_canceledOperations.Count - 1);
                last.Dispose();
            }
        }

        /// <summary>
        /// Pops the newest step, reverts it and pushes it onto the redo stack. The same object
        /// moves between the stacks, so after Undo its state must still let Do run again.
        /// </summary>
        public void Undo()
        {
            var op = _operations.FirstOrDefault();
            if (op == null)
            {
                return;
            }
            _operations.Remove(op);
            op.Undo();
            AddCanceledOperationRecord(op);
        }

        /// <summary>
        /// Mirror of Undo: re-applies the newest cancelled step and returns it to the undo stack
        /// through AddOperationRecord.
        /// </summary>
        public void Redo()
        {
            var op = _canceledOperations.FirstOrDefault();
            if (op == null)
            {
                return;
            }
            _canceledOperations.Remove(op);
            op.Do();
            AddOperationRecord(op);
        }

        /// <summary>
        /// Entry point for operations that restore elements. An item that is not an element view
        /// model becomes null, and LoadElement ignores null.
        /// </summary>
        public void AddItem(object item)
        {
            DocumentElementViewModel element = item as DocumentElementViewModel;
            LoadElement(element);
        }

        /// <summary>
        /// Removes through RemoveElement, which finds the canvas entry by model identity, not by
        /// view model reference.
        /// </summary>
        public void RemoveItem(object item)
        {
            DocumentElementViewModel element = item as DocumentElementViewModel;
            RemoveElement(element);
        }

        /// <summary>
        /// Hook that runs for every IsSelected change before the selection list is updated. It is
        /// empty in this class.
        /// </summary>
        protected virtual void OnElementSelectedChanged()
        {

        }


        /// <summary>
        /// Reacts to three element properties. IsSelected keeps SelectedElements in order of
        /// selection. DataBinding can switch the page count. ActualRect can resize a document that
        /// sizes itself to its elements.
        /// </summary>
        private void Element_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                OnElementSelectedChanged();

                DocumentElementViewModel model = sender as DocumentElementViewModel;
                if (model.IsSelected)
                {
                    // Removing and then adding moves an element that is already listed to the end,
                    // so the last entry is the most recently selected one. ChangeSelected relies
                    // on that order.
                    SelectedElements.Remove(model);
                    SelectedElements.Add(model);
                }
                else
                {
                    SelectedElements.Remove(model);
                }
                OnPropertyChanged("IsElementSelected");
            }

            // A binding change can add or remove the only external-data binding, which switches
            // PageCount between the row count and 1.
            if (e.PropertyName == "DataBinding")
            {
                OnPageCountChanged();
                // OnPageCountChanged only pulls down a page number that is above the count. This
                // also snaps back to page 1 once at most one page is left.
                if (PageCount <= 1)
                {
                    PageNumber = 1;
                }
            }

            // An element that moves or resizes can change an automatic document width or height,
            // so the layout is refitted.
            if (e.PropertyName == "ActualRect")
            {
                UpdateLayout();
            }
        }

        /// <summary>
        /// Mirrors additions and removals into Model.Elements, so the saved model matches the
        /// canvas. A Reset event, as raised by Clear, carries no OldItems, so clearing Elements
        /// leaves the model list as it was.
        /// </summary>
        private void Elements_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (DocumentElementViewModel model in e.NewItems)
                {
                    Model.Elements.Add(model.Model);
                }
            }
            if (e.OldItems != null)
            {
                foreach (DocumentElementViewModel model in e.OldItems)
                {
                    Model.Elements.Remove(model.Model);
                }
            }
            // Adding or removing a bound element can change the page count. The corner-mask
            // visibility and any automatic size can also depend on the element list.
            OnPageCountChanged();
            if (PageCount <= 1)
            {
                PageNumber = 1;
            }

            OnPropertyChanged("IsShowCornerMask");
            UpdateLayout();
        }

        /// <summary>
        /// Turns a model element into its view model. The branch is chosen by the exact runtime
        /// type name. A type whose name has no case and that is not a PathElement yields null. Only
        /// text elements are recorded in CreatedElements. isManualNew marks text the user is
        /// inserting right now; its fill flag then follows the printer series instead of the model.
        /// </summary>
        public virtual DocumentElementViewModel GetViewModel(DocumentElement element, DocumentViewModel? parent = null, bool isManualNew = false)
        {
            //判断是否为填充文本
            bool isFill = false;
            // Parent branch: looks for this same text element among the parent's created elements
            // and takes its IsFill, which is the element's own flag when found. If the parent has
            // entries but none of them is this element, isFill stays false. Without a parent or
            // parent entries, the element's own IsFill is used.
            if (parent != null && parent.CreatedElements.Count > 0 && element is TextElement)
            {
                foreach (var item in parent.CreatedElements)
                {
                    //当复制元素是 手动新建的文本编辑器且是复制的元素时 才进行以下操作
                    if (item.Key is TextElement && (item.Key as TextElement) == (element as TextElement))
                    {
                        isFill = (item.Key as TextElement)!.IsFill;
                        break;
                    }
                }
            }
            else if (element is TextElement                          //当文本编辑器为复制文本元素时，却不能调用父类添加元素方法的情况
            )
            {
                isFill = (element as TextElement)!.IsFill;
            }

            // The type tests above are simply false for null, which is why the null check can come
            // after them.
            if (element == null)
            {
                return null;
            }
            // The type name, not the type, selects the branch, so a derived type with another name
            // does not match its base type's case.
            var name = element.GetType().Name;
            switch (name)
            {
                case "TextElement":
                    {

                        // The series comes from the parent if it implements IPrinterSeriesType,
                        // otherwise from this document, and otherwise is the default series.
                        IPrinterSeriesType? psType = parent as IPrinterSeriesType ?? this as IPrinterSeriesType;
                        PrinterSeriesType series = psType?.GetPrinterSeriesType() ?? PrinterSeriesTypes.DefaultPrinterSeriesType;

                        // isT is true for the group of series the first helper tests; isIndustry
                        // is true for industrial series. Both only shape the flags passed to
                        // Initialize below.
                        bool isT = PrinterSeriesTypes.IsTubeMarkingOrTF980SSeriesOrWidePrinterSeries(series);
                        bool isIndustry = PrinterSeriesTypes.IsIndustrialSeries(series);
                        // Only text inserted by the user takes its fill flag from the series.
                        // Loaded or pasted text keeps the flag found above.
                        if (isManualNew)
                        {
                            isFill = isT;   //手动插入文字时，异型件打印属性，并且是宽幅异型件时 默认开启异型件编辑器
                        }
                        var viewModel = new TextElementViewModel(element as TextElement, this);
                        // Positional flags: the first two are off for the isT series, the third is
                        // on for isT or industrial, and the fourth is on only for industrial
                        // outside isT. Then come fill and the column-header flag. The last flag is
                        // false only when isT holds and the document uses auto width.
                        viewModel.Initialize(
                            !isT,
                            !isT,
                            isT || isIndustry,
                            isIndustry && !isT,
                            isFill,
                            (element as TextElement).IsPrintColumnHeader,
                            isT ? !IsAutoWidth : true);

                        // TryAdd alone would already skip an existing key. Either way, the first
                        // view model built for an element stays registered.
                        if (CreatedElements.Keys.Contains(element) == false)
                        {
                            CreatedElements.TryAdd(element, viewModel);
                        }
                        return viewModel;
                    }
                case "ImageElement":
                    return new ImageViewModel(element as ImageElement, this);
                case "BarCodeElement":
                    return new BarCodeViewModel(element as BarCodeElement, this);
                case "TwoDimensionalCodeElement":
                    return new TwoDimensionalCodeViewModel(element as TwoDimensionalCodeElement, this);
                case "TableElement":
                    return new TableViewModel(element as TableElement, this);
                case "DateTimeElement":
                    return new DateTimeElementViewModel(element as DateTimes.DateTimeElement, this);
                case "TextPathElement":
                    return new TextPathElementViewModel(element as TextPathElement, this);
                case "CombinationElement":
                    return new CombinationViewModel(element as CombinationElement, this);
                case "SerialNumber":
                    return new SerialNumberViewModel(element as SerialNumber, this);
                case "TerminalPanelElement":
                    return new TerminalPanelViewModel(element as TerminalPanelElement, this);
                default:
                    if (element is PathElement)
                    {
                        // Other path shapes are found by naming convention. An element type's name
                        // with Element removed, plus ViewModel, is looked up under PathViewModel's
                        // namespace followed by .Paths, in the same assembly. Example:
                        // TriangleElement gives the class TriangleViewModel there. If no class has
                        // that name, GetType returns null and CreateInstance throws.
                        Type t = typeof(PathViewModel);
                        string className = t.Namespace + ".Paths." + name.Replace("Element", "") + "ViewModel";
                        return (DocumentElementViewModel)Activator.CreateInstance(t.Assembly.GetType(className), element, this);
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Adds a view model to the canvas and wires it in. Each handler is removed before it is
        /// added, so loading the same element twice does not double them. The constructors call
        /// this before the Elements handler exists; later calls also push the model into
        /// Model.Elements through that handler.
        /// </summary>
        internal void LoadElement(DocumentElementViewModel? element)
        {
            if (element == null)
            {
                return;
            }
            Elements.Add(element);
            element.PropertyChanged -= Element_PropertyChanged;
            element.PropertyChanged += Element_PropertyChanged;

            element.VisualChanged -= Element_VisualChanged;
            element.VisualChanged += Element_VisualChanged;

            // An element whose binding type this document does not offer is reset to the first
            // offered type. GetDataBindingTypes is virtual and is called twice here.
            if (!GetDataBindingTypes().Contains(element.DataBindingType))
            {
                element.DataBindingType = GetDataBindingTypes().FirstOrDefault();
            }

            // Keeps the selection list complete for elements that arrive already selected, such as
            // one removed while selected and then restored.
            if (element.IsSelected)
            {
                SelectedElements.Remove(element);
                SelectedElements.Add(element);
            }

            // Selecting table cells changes SelectedObj, so the document listens to each table's
            // cell list and stops listening in RemoveElement.
            if (element is TableViewModel tableVm)
            {
                tableVm.SelectedCells.CollectionChanged -= SelectedCells_CollectionChanged;
                tableVm.SelectedCells.CollectionChanged += SelectedCells_CollectionChanged;
            }
        }

        private void Element_VisualChanged(object? sender, EventArgs e)
        {
            RaiseVisualChangedEvent();
        }

        /// <summary>
        /// Finds the canvas entry for an element by model identity, since the view model passed in
        /// may be another instance than the one on the canvas. For a combination that is not found
        /// directly, it returns the first canvas combination that shares any child model with it.
        /// Returns null when nothing matches.
        /// </summary>
        private DocumentElementViewModel? FindTarget(DocumentElementViewModel element)
        {
            var target = this.Elements.FirstOrDefault(e => e.Model == element.Model);

            if (target == null && element is CombinationViewModel newComVm)
            {
                foreach (var item in Elements.ToList())
                {
                    if (item is CombinationViewModel comVm)
                    {
                        foreach (var child in newComVm.Elements)
                        {
                            if (comVm.Elements.FirstOrDefault(e => e.Model == child.Model) != null)
                            {
                                return item;
                            }
                        }
                    }
                }
            }
            return target;
        }

        /// <summary>
        /// Detaches the matching canvas entry. Removing it from Elements also removes its model
        /// from Model.Elements through the collection handler; then the element handlers are
        /// unhooked.
        /// </summary>
        internal void RemoveElement(DocumentElementViewModel element)
        {
            var target = FindTarget(element);
            if (target != null)
            {
                Elements.Remove(target);
                target.PropertyChanged -= Element_PropertyChanged;
                target.VisualChanged -= Element_VisualChanged;
                // The removed entry keeps its IsSelected flag; only its place in the list goes. If
                // it is later restored through LoadElement, it returns to SelectedElements.
                if (element.IsSelected)
                {
                    SelectedElements.Remove(target);
                }
                if (target is TableViewModel tableVm)
                {
                    tableVm.SelectedCells.CollectionChanged -= SelectedCells_CollectionChanged;
                }

            }
        }

        /// <summary>
        /// Both the current selection object and the has-selection flag are derived from this list.
        /// </summary>
        private void SelectedElements_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("SelectedObj");
            OnPropertyChanged("HasElementSelected");
        }

        private void SelectedCells_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("SelectedObj");
        }

        /// <summary>
        /// Object a property panel should show. Several selected elements give the selection list
        /// itself, and none gives this document. One element gives that element, except that a
        /// table with selected cells gives whatever TableSelectionResolver picks from those cells.
        /// </summary>
        public virtual object? SelectedObj
        {
            get
            {
                //多选
                if (_selectedElements.Count > 1)
                {
                    return _selectedElements;
                }
                //选中单元格
                if (_selectedElements.Count == 0)
                {
                    return this;
                }
                //单击
                var first = _selectedElements.First();
                //选中表格
                if (first is TableViewModel table)
                {
                    if (table.SelectedCells != null && table.SelectedCells.Count > 0)
                    {
                        return TableSelectionResolver.Resolve(
                            table.SelectedCells.Count,
                            table.SelectedCells.First(),
                            table.SelectedCells,
                            table);
                    }
                }

                return first;
            }
        }

        private SelectedElementsViewModel _selectedElements;
        public SelectedElementsViewModel SelectedElements
        {
            get { return _selectedElements; }
        }

        /// <summary>
        /// Element being placed. A non-null value means draw mode is on; DrawCompleted and
        /// CancelDraw both end it.
        /// </summary>
        private DocumentElementViewModel? _drawingElement;

        /// <summary>
        /// Setting a different value also announces IsDrawing, which is derived from this field.
        /// </summary>
        public DocumentElementViewModel? DrawingElement
        {
            get { return _drawingElement; }
            set
            {
                if (_drawingElement != value)
                {
                    _drawingElement = value;
                    OnPropertyChanged("DrawingElement");
                    OnPropertyChanged("IsDrawing");
                }
            }
        }

        /// <summary>
        /// True while an element waits to be placed by DrawCompleted.
        /// </summary>
        public bool IsDrawing
        {
            get { return _drawingElement != null; }
        }

        public ICommand CancelDrawCommand
        {
            get
            {
                return new RelayCommand(CancelDraw);
            }
        }

        public void CancelDraw()
        {
            DrawingElement = null;
        }

        /// <summary>
        /// Takes the rectangle dragged on the canvas and passes it to DrawCompleted.
        /// </summary>
        public ICommand DrawCompletedCommand
        {
            get
            {
                return new RelayCommand<Rect>(DrawCompleted);
            }
        }

        /// <summary>
        /// One above the highest z-index on the canvas, or 1 for an empty canvas. At int.MaxValue
        /// no increment happens, so a new element then shares the top value. Example: z-indexes 1,
        /// 4 and 2 give 5.
        /// </summary>
        protected int GetMaxZindex()
        {
            int max = 1;
            //非拖动
            if (Elements.Count > 0)
            {
                max = Elements.Max(e => e.ZIndex);
                if (max < int.MaxValue)
                {
                    max++;
                }
            }
            return max;
        }

        /// <summary>
        /// One below the lowest z-index, or 1 when the canvas is empty; at int.MinValue it stays
        /// there. Example: 3 and -2 give -3.
        /// </summary>
        private int GetMinZindex()
        {
            int min = 1;
            if (Elements.Count > 0)
            {
                min = Elements.Min(e => e.ZIndex);
                if (min > int.MinValue)
                {
                    min--;
                }
            }
            return min;
        }

        private static List<FontFamily>? _fontFamilys;
        /// <summary>
        /// Built once per process from the system fonts, then cached in a static list. Fonts whose
        /// names contain Chinese characters go to the front, each new one at index 0, so they end
        /// up in reverse order. Once the font matching the literal below is placed, later
        /// Chinese-named fonts go to index 1, so it stays first. Other fonts are appended in system
        /// order.
        /// </summary>
        public static List<FontFamily> FontFamilys
        {
            get
            {
                if (_fontFamilys == null)
                {
                    _fontFamilys = new List<FontFamily>();
                    var fontCollection = FontManager.Current.SystemFonts;
                    bool isHeiTiFirst = false;
                    foreach (var fontFamily in fontCollection)
                    {
                        if (norlenex.Util.StringUtil.IsContainChinese(fontFamily.Name))
                        {
                            if (isHeiTiFirst)
                            {
                                _fontFamilys.Insert(1, new FontFamily(fontFamily.Name));
                            }
                            else
                            {
                                _fontFamilys.Insert(0, new FontFamily(fontFamily.Name));
                            }

                            // The flag is set only once, at the first match, so that font keeps
                            // index 0 from then on.
                            if (fontFamily.Name == "黑体" && isHeiTiFirst == false)
                            {
                                isHeiTiFirst = true;
                            }
                        }
                        else
                        {
                            _fontFamilys.Add(new FontFamily(fontFamily.Name));
                        }
                    }
                }
                return _fontFamilys;
            }
        }

        /// <summary>
        /// Height the text needs at a given width, measured by laying it out in a CustomTextBlock.
        /// Width and direction default to the element's own. The font size is multiplied by
        /// FontSizeDisplayScale, which is 1 for pixel documents.
        /// </summary>
        protected double GetTextElementHeight(TextElementViewModel textElementViewModel, double? testWidth = null, TextDirection? testTextDirection = null)
        {
            var fontsize = textElementViewModel.FontSize * FontSizeDisplayScale;
            if (testWidth == null)
            {
                testWidth = textElementViewModel.Width;
            }
            if (testTextDirection == null)
            {
                testTextDirection = textElementViewModel.TextDirection;
            }
            //这个高度是打印点
            return new CustomTextBlock
            {
                Width = testWidth!.Value,
                Text = textElementViewModel.Text,
                FontFamily = textElementViewModel.FontFamily,
                FontSize = fontsize,
                CharacterSpacing = textElementViewModel.CharacterSpacing,
                LineSpacing = textElementViewModel.LineSpacing,
                TextAlignment = textElementViewModel.TextAlignment,
                FontStyle = textElementViewModel.FontStyle,
                FontWeight = textElementViewModel.FontWeight,
                TextDirection = testTextDirection!.Value,
            }.GetAutoHeight();
        }

        /// <summary>
        /// Same layout as GetTextElementHeight, but the height is fixed instead and the automatic
        /// width is returned.
        /// </summary>
        protected double GetTextElementWidth(TextElementViewModel textElementViewModel, double? testHeight = null, TextDirection? testTextDirection = null)
        {
            var fontsize = textElementViewModel.FontSize * FontSizeDisplayScale;
            if (testHeight == null)
            {
                testHeight = textElementViewModel.Height;
            }
            if (testTextDirection == null)
            {
                testTextDirection = textElementViewModel.TextDirection;
            }
            //这个高度是打印点
            return new CustomTextBlock
            {
                Height = testHeight!.Value,
                Text = textElementViewModel.Text,
                FontFamily = textElementViewModel.FontFamily,
                FontSize = fontsize,
                CharacterSpacing = textElementViewModel.CharacterSpacing,
                LineSpacing = textElementViewModel.LineSpacing,
                TextAlignment = textElementViewModel.TextAlignment,
                FontStyle = textElementViewModel.FontStyle,
                FontWeight = textElementViewModel.FontWeight,
                TextDirection = testTextDirection!.Value,
            }.GetAutoWidth();
        }

        /// <summary>
        /// Same inputs as GetTextElementWidth but returns GetTextActualWidth. DrawCompleted uses it
        /// for non-interval text and then measures the height at that width.
        /// </summary>
        protected double GetTextElementActualWidth(TextElementViewModel textElementViewModel, double? testHeight = null, TextDirection? testTextDirection = null)
        {
            var fontsize = textElementViewModel.FontSize * FontSizeDisplayScale;
            if (testHeight == null)
            {
                testHeight = textElementViewModel.Height;
            }
            if (testTextDirection == null)
            {
                testTextDirection = textElementViewModel.TextDirection;
            }
            //这个高度是打印点
            return new CustomTextBlock
            {
                Height = testHeight!.Value,
                Text = textElementViewModel.Text,
                FontFamily = textElementViewModel.FontFamily,
                FontSize = fontsize,
                CharacterSpacing = textElementViewModel.CharacterSpacing,
                LineSpacing = textElementViewModel.LineSpacing,
                TextAlignment = textElementViewModel.TextAlignment,
                FontStyle = textElementViewModel.FontStyle,
                FontWeight = textElementViewModel.FontWeight,
                TextDirection = testTextDirection!.Value,
            }.GetTextActualWidth();
        }

        /// <summary>
        /// Default font for new text. With the Russian UI language it prefers the application's
        /// DefaultFontFamily resource if a system font of that name exists (compared ignoring
        /// case). It falls back to Arial when the resource is missing. Otherwise, or if that font
        /// is not installed, the first entry of FontFamilys is used. Any exception is logged and
        /// the first entry is returned.
        /// </summary>
        public virtual string GetTextElementDefFontFamilyName()
        {
            try
            {
                if (APPSettings.Language == LanguageManager.Russia.Code)
                {
                    if (!Avalonia.Application.Current.TryFindResource("DefaultFontFamily", out var value))
                    {
                        return "Arial";
                    }
                    if (value is FontFamily defUIFontFamily)
                    {
                        if (FontFamilys.Any(f => !string.IsNullOrEmpty(f.Name) && f.Name.Equals(defUIFontFamily.Name, StringComparison.OrdinalIgnoreCase)))
                        {
                            return defUIFontFamily.Name;
                        }
                    }
                }
                //查找字体
                return FontFamilys.FirstOrDefault().Name;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
                return FontFamilys.FirstOrDefault().Name;
            }
        }

        /// <summary>
        /// Turns the drag for DrawingElement into a final size and records the element as one
        /// undoable add. Order: clear the selection, place it at the drag origin, take the larger
        /// of drag size and preset size, and replace a tiny drag with type-specific defaults. Then
        /// fit text to its content, shrink images, clamp into the content area, record, raise to
        /// the top, notify the element and select it.
        /// </summary>
        public virtual void DrawCompleted(Rect rect)
        {
            if (DrawingElement == null)
            {
                return;
            }
            CancelSelect();
            DrawingElement.Left = rect.X;
            DrawingElement.Top = rect.Y;
            //最小宽度
            double width = rect.Width;
            //最小高度
            double height = rect.Height;

            // A preset size on the element wins over a smaller drag, separately for each
            // direction.
            if (DrawingElement.Width > width)
            {
                width = DrawingElement.Width;
            }
            if (DrawingElement.Height > height)
            {
                height = DrawingElement.Height;
            }

            // Both sides under 3 count as a click rather than a drag. The defaults then scale with
            // the document's longer side, len. Example: a 60 x 40 document gives len 60, so text
            // becomes 24 x 12 and a rectangle 18 x 12. A 2 x 50 drag does not qualify and keeps
            // its size.
            if (width < 3 && height < 3)
            {
                double percent = 0.5;
                //拖动距离不足时，默认绘制元素规则
                double len = Width > Height ? Width : Height;
                if (DrawingElement is LineViewModel)
                {
                    // A line spans 30% of the document width and is as thick as the default border
                    // thickness.
                    width = Width * 0.3;
                    height = GetElementBorderThickness();
                }
                else if (DrawingElement is EllipseViewModel ellipse)
                {
                    // An ellipse starts at 3:2 and a circle square, both 30% of len wide.
                    if (ellipse.EllipseType == EllipseType.Ellipse)
                    {
                        width = len * 0.3;
                        height = len * 0.2;
                    }
                    else
                    {
                        width = len * 0.3;
                        height = len * 0.3;
                    }

                }
                else if (DrawingElement is RectangleViewModel rectangle)
                {
                    width = len * 0.3;
                    // A square-sized rectangle copies its width into its height.
                    if (DrawingElement.SizeType == SizeType.Square)
                    {
                        height = width;
                    }
                    else
                    {
                        height = len * 0.2;
                    }
                }
                else if (DrawingElement is RegularPolygonViewModel polygon)
                {
                    width = len * 0.3;
                    height = len * 0.3;
                }
                else if (DrawingElement is TableViewModel table)
                {
                    // Tables get at least 8 per column and per row. On a 60-wide document a
                    // 10-column table is therefore 80 wide rather than 18, before the clamp below
                    // cuts it to the content area.
                    width = Math.Max(len * 0.3, table.ColumnCount * 8);
                    height = Math.Max(len * 0.2, table.RowCount * 8);
                }
                else if (DrawingElement is DateTimeElementViewModel dateTime)
                {
                    // Date-time elements are 60% of len wide and a quarter of that high: 36 x 9
                    // when len is 60.
                    width = len * 0.6;
                    height = width / 4;
                }
                else if (DrawingElement is BarCodeViewModel barCode)
                {
                    // A barcode starts at half by a quarter of len and is cut to the content area
                    // already here. Example: len 60 gives 30 x 15, and a content area 26 wide
                    // trims the width to 26.
                    width = len * 0.5;
                    height = len * 0.25;
                    var w = GetContentAreaWidth();
                    var h = GetContentAreaHeight();
                    if (width > w)
                    {
                        width = w;
                    }
                    if (height > h)
                    {
                        height = h;
                    }
                }
                else if (DrawingElement is TextElementViewModel textElementViewModel)
                {
                    width = len * 0.4;
                    height = len * 0.2;
                }
                else
                {
                    // Fallback for images and any other type: a square of half the shorter
                    // document side, never under 5. When the document is more than twice as wide
                    // as high, 90% is used instead. Example: 100 x 40 gives 36 x 36 (0.9 of 40);
                    // 40 x 100 gives 20 x 20.
                    double small = Width;
                    if (Height < Width)
                    {
                        small = Height;
                        if (Width > Height * 2)
                        {
                            percent = 0.9;
                        }
                    }

                    width = small * percent;
                    if (width < 5)
                    {
                        width = 5;
                    }
                    height = width;

                    //图片 按比例拖动
                    if (DrawingElement is ImageViewModel)
                    {
                        // Images keep the bitmap's aspect ratio. A 200 x 100 bitmap gives a ratio
                        // of 0.5, so on a 100 x 40 document the box becomes 36 x 18.
                        var imgVm = DrawingElement as ImageViewModel;
                        if (imgVm.ImageSource != null)
                        {
                            if (imgVm.ImageSource.Size.Width > 0)
                            {
                                var pro = (imgVm.ImageSource.Size.Height) * 1.0 / (imgVm.ImageSource.Size.Width);
                                width = small * percent;
                                height = width * pro;
                            }
                        }
                    }
                }
            }

            // Text that cannot widen on its own, or is filled, and runs interval-horizontally gets
            // the width its glyphs need at the chosen height.
            if (DrawingElement is TextElementViewModel && ((DrawingElement as TextElementViewModel).CanUpdateWidth == false || (DrawingElement as TextElementViewModel).IsFill))
            {
                if ((DrawingElement as TextElementViewModel).TextDirection == TextDirection.IntervalHorizontal && (DrawingElement as TextElementViewModel).Text != null)
                {
                    width = GetTextElementWidth((DrawingElement as TextElementViewModel)!, height);
                }
            }

            // Likewise, horizontal text that cannot grow in height, or is filled, gets the height
            // its lines need at the chosen width.
            if (DrawingElement is TextElementViewModel && ((DrawingElement as TextElementViewModel).CanUpdateHeight == false || (DrawingElement as TextElementViewModel).IsFill))
            {
                if ((DrawingElement as TextElementViewModel).TextDirection == TextDirection.HorizontalRightToLeft || (DrawingElement as TextElementViewModel).TextDirection == TextDirection.HorizontalLeftToRight)
                {
                    if ((DrawingElement as TextElementViewModel).Text != null)
                    {
                        height = GetTextElementHeight((DrawingElement as TextElementViewModel)!, width);
                    }
                }
            }

            // Unfilled text with content is fitted by TextEditBoxLayout.GetInsertSize from the box
            // size, the measured glyph extent lengthH x lengthV, and the element's minimum size.
            // Interval text is measured for width at its own height and for height at unbounded
            // width. Other text is measured by glyph width, then by height at that width.
            if (DrawingElement is TextElementViewModel textElement&&
                DrawingElement is not BarCodeViewModel &&
                textElement.IsFill == false&&
                string.IsNullOrEmpty(textElement.Text)==false)
            {
                double lengthH;
                double lengthV;
                if (textElement.TextDirection == TextDirection.IntervalHorizontal)
                {
                    lengthH = this.GetTextElementWidth(textElement);
                    lengthV = this.GetTextElementHeight(textElement, double.MaxValue);
                }
                else
                {
                    lengthH = this.GetTextElementActualWidth(textElement);
                    lengthV = this.GetTextElementHeight(textElement, lengthH);
                }
                var insertSize = TextEditBoxLayout.GetInsertSize(width, height, lengthH, lengthV, false, textElement.MinWidth, textElement.MinHeight);
                width = insertSize.width;
                height = insertSize.height;
            }

            DrawingElement.Width = width;
            DrawingElement.Height = height;

            // Images end at 80% of that width, with the height following the current ratio: 36 x
            // 18 becomes 28.8 x 14.4. A zero width keeps a ratio of 1.
            if (DrawingElement is ImageViewModel)
            {
                double scale = 0.8;
                double prop = DrawingElement.Width > 0 ? (DrawingElement.Height / DrawingElement.Width) : 1d;
                DrawingElement.Width = DrawingElement.Width * scale;
                DrawingElement.Height = DrawingElement.Width * prop;
            }

            // Clamping runs after all sizing, so the final box lies inside the content area.
            ClampElementToContentArea(DrawingElement);

            // The new element goes into NewItems, so undoing the step removes it again.
            UpdateCollectionOperation operation = new UpdateCollectionOperation(this);
            operation.NewItems.Add(DrawingElement);
            AddOperationRecord(operation);
            // The z-index is taken from the canvas elements after the record is made.
            DrawingElement.ZIndex = GetMaxZindex();
            DrawingElement.OnAddToDocument();
            //便于快捷操作
            DrawingElement.IsSelected = true;
            // Leaving draw mode last turns IsDrawing false.
            DrawingElement = null;
        }

        /// <summary>
        /// Rendered width minus the left and right content margins, never below 0. For a vertical
        /// document RenderWidth is the model's Height. Example: RenderWidth 50 with margins 2 and 2
        /// gives 46.
        /// </summary>
        protected double GetContentAreaWidth()
        {
            return Math.Max(0, RenderWidth - ContentMargin.Left - ContentMargin.Right);
        }

        /// <summary>
        /// Height counterpart of GetContentAreaWidth, using the top and bottom margins.
        /// </summary>
        protected double GetContentAreaHeight()
        {
            return Math.Max(0, RenderHeight - ContentMargin.Top - ContentMargin.Bottom);
        }

        /// <summary>
        /// Shrinks an element to the content area, then shifts it to lie inside it. Positions here
        /// run from 0 to the area size; no margin is added to Left or Top. An area of 0 in a
        /// direction turns off both the size cut and the far-edge shift for it. Example: area 46
        /// wide, element 20 wide at Left 40 moves to Left 26.
        /// </summary>
        protected void ClampElementToContentArea(DocumentElementViewModel element)
        {
            if (element == null)
            {
                return;
            }

            var maxWidth = GetContentAreaWidth();
            var maxHeight = GetContentAreaHeight();

            if (maxWidth > 0 && element.Width > maxWidth)
            {
                element.Width = maxWidth;
            }

            // A text whose height follows its glyphs (CanUpdateHeight false) keeps it: cut to an area
            // lower than its line (a tube label's), its glyphs overflowed a box 1 mm high.
            if (maxHeight > 0 && element.Height > maxHeight && element.CanUpdateHeight)
            {
                element.Height = maxHeight;
            }

            if (element.Left < 0)
            {
                element.Left = 0;
            }

            if (element.Top < 0)
            {
                element.Top = 0;
            }

            // Runs after the size cut, so Math.Max only matters when the element is still larger
            // than the area, as with a text whose height was kept.
            if (maxWidth > 0 && element.Left + element.Width > maxWidth)
            {
                element.Left = Math.Max(0, maxWidth - element.Width);
            }

            if (maxHeight > 0 && element.Top + element.Height > maxHeight)
            {
                element.Top = Math.Max(0, maxHeight - element.Height);
            }
        }

        public ICommand AddCommand
        {
            get
            {
                return new RelayCommand<DocumentElement>(Add);
            }
        }

        /// <summary>
        /// Wraps a model in a view model, records the add, gives it the top z-index and loads it.
        /// The z-index is taken before loading, so the element's own value is not part of the
        /// maximum. The record is not executed, because LoadElement already puts the element on the
        /// canvas.
        /// </summary>
        public void Add(DocumentElement documentElement)
        {
            var element = GetViewModel(documentElement);
            UpdateCollectionOperation operation = new UpdateCollectionOperation(this);
            operation.NewItems.Add(element);
            AddOperationRecord(operation);
            element.ZIndex = GetMaxZindex();
            LoadElement(element);
        }

        /// <summary>
        /// Same as the model overload but without the z-index step; the view model keeps whatever
        /// ZIndex it has.
        /// </summary>
        public void Add(DocumentElementViewModel elementVM)              //以ViewModel类型的参数传入
        {
            UpdateCollectionOperation operation = new UpdateCollectionOperation(this);
            operation.NewItems.Add(elementVM);
            AddOperationRecord(operation);
            LoadElement(elementVM);
        }

        public ICommand DrawTextCommand
        {
            get
            {
                return new RelayCommand(DrawText);
            }
        }

        public ICommand DrawRectangleCommand
        {
            get
            {
                return new RelayCommand(DrawRectangle);
            }
        }

        public ICommand DrawPolygonCommand
        {
            get
            {
                return new RelayCommand(DrawPolygon);
            }
        }

        public ICommand DrawBarCodeCommand
        {
            get
            {
                return new RelayCommand(DrawBarCode);
            }
        }

        public ICommand DrawTwoDimensionalCodeCommand
        {
            get
            {
                return new RelayCommand(DrawTwoDimensionalCode);
            }
        }

        public ICommand DrawEllipseCommand
        {
            get
            {
                return new RelayCommand(DrawEllpse);
            }
        }

        public ICommand DrawLineCommand
        {
            get
            {
                return new RelayCommand(DrawLine);
            }
        }

        public ICommand DrawArrowCommand
        {
            get
            {
                return new RelayCommand(DrawArrow);
            }
        }

        public ICommand DrawImageCommand
        {
            get
            {
                return new RelayCommand<string>(DrawImage);
            }
        }

        public ICommand DrawDateTimeCommand
        {
            get
            {
                return new RelayCommand(DrawDateTime);
            }
        }

        /// <summary>
        /// Arms draw mode for a text with sample digits. Its fill flag comes from IsTextFill, and
        /// its font and size from OnDrawTextElement. Only CurrentCommand is set here.
        /// </summary>
        public virtual void DrawText()
        {
            TextElement textElement = new TextElement();
            textElement.Text = "12345678";
            textElement.IsFill = IsTextFill();
            OnDrawTextElement(textElement);
            CurrentCommand = new AddElementCommand(textElement);
        }

        /// <summary>
        /// Default: fill for documents at least 100 wide. Subclasses override it.
        /// </summary>
        protected virtual bool IsTextFill()
        {
            return Width >= 100;
        }

        /// <summary>
        /// Default text font and size: size from GetFontSize(1), family from
        /// GetTextElementDefFontFamilyName. It is used for text, barcodes, serial numbers' siblings
        /// such as table and terminal cells, and callers may overwrite the size afterwards.
        /// </summary>
        protected void OnDrawTextElement(TextElement textElement)
        {
            textElement.FontSize = this.GetFontSize(1);
            textElement.FontFamily = GetTextElementDefFontFamilyName();
        }


        private static List<double>? _deffontSizes;
        /// <summary>
        /// Fixed ascending list of offered font sizes, built once and shared by all documents.
        /// FontSizes filters it, and GetFontSizeByLength and UpdateFontSize rely on its ascending
        /// order.
        /// </summary>
        public static List<double> DefFontSizes
        {
            get
            {
                if (_deffontSizes == null)
                {
                    _deffontSizes = new List<double>() {
                    3,4, 5,5.5,6.5,7.5,8,9, 10,10.5, 11,12,14,16,18,20,22,24,26,28,
                        34, 36, 39, 42, 45, 48,
                        72, 80, 88, 96,104, 112,120, 128, 136, 144, 152, 160, 168, 176,184, 192,200,208, 216, 224,232, 240,248, 256, 272,288,304,320,336,352,368, 384,400,416, 432,448,464, 480,496, 512, 544,576, 608, 640, 672, 704, 736 };
                }
                return _deffontSizes;
            }
        }
        /// <summary>
        /// The bounds are cut to whole numbers. Subclasses override them to narrow the range.
        /// </summary>
        public virtual double ElementMinFontSize => ((int)MinFontSize);
        public virtual double ElementMaxFontSize => ((int)MaxFontSize);
        public const double MinFontSize = 3;
        public const double MaxFontSize = 1638;

        /// <summary>
        /// Cached per instance on first read and not rebuilt, so overridden bounds must already
        /// hold when FontSizes is first read.
        /// </summary>
        protected List<double> _fontSizes;

        /// <summary>
        /// DefFontSizes limited to ElementMinFontSize through ElementMaxFontSize inclusive. With
        /// the default bounds 3 and 1638 it is the whole list.
        /// </summary>
        public virtual List<double> FontSizes
        {
            get
            {
                if (_fontSizes == null)
                {
                    _fontSizes = new List<double>();
                    foreach (var size in DefFontSizes)
                    {
                        if (size >= ElementMinFontSize && size <= ElementMaxFontSize)
                        {
                            _fontSizes.Add(size);
                        }
                    }
                }
                return _fontSizes;
            }
        }


        private static List<FontSizes>? _fontSizeList;
        /// <summary>
        /// Every value of the FontSizes enum, in the order Enum.GetValues returns, built once.
        /// </summary>
        public static List<FontSizes> FontSizeList
        {
            get
            {
                if (_fontSizeList == null)
                {
                    _fontSizeList = new List<FontSizes>();

                    foreach (var fontSize in Enum.GetValues(typeof(FontSizes)))
                        _fontSizeList.Add((FontSizes)fontSize);
                }
                return _fontSizeList;
            }
        }


        /// <summary>
        /// Default font size derived from the document's longer side.
        /// </summary>
        public double GetFontSize(double scale = 1)
        {
            double length = Width;
            if (Height > Width)
            {
                length = Height;
            }
            return GetFontSizeByLength(length, scale);
        }


        /// <summary>
        /// Largest offered size not above length x factor x scale, or the smallest offered size
        /// when even that is too big. Example: length 60 with factor 0.2 gives 12, which is
        /// offered, so 12. Scale 0.7 gives 8.4, so 8. Length 10 gives 2, below the first size, so
        /// 3.
        /// </summary>
        public double GetFontSizeByLength(double length, double scale = 1, double factor = 0.2)
        {
            double v = length * factor * scale;
            double r = FontSizes.First();
            foreach (var size in FontSizes)
            {
                if (!(size <= v))
                {
                    break;
                }
                r = size;
            }
            return r;
        }

        /// <summary>
        /// 70% scale: a 60-wide document gives 8, as in the example above.
        /// </summary>
        protected virtual double GetDateFontSize()
        {
            return GetFontSize(0.7);
        }

        /// <summary>
        /// Half scale: on a 60-wide document the target is 6, and the largest offered size not
        /// above it is 5.5.
        /// </summary>
        public virtual double GetTableCellFontSize()
        {
            return GetFontSize(0.5);
        }

        /// <summary>
        /// Centred Code 128 with sample digits. OnDrawTextElement sets the full default size first,
        /// and the font size is then lowered to 70% scale.
        /// </summary>
        public virtual void DrawBarCode()
        {
            BarCodeElement barCodeElement = new BarCodeElement
            {
                Text = "12345678",
                System = Norlenex.BarCodes.BarCodeSystem.Code_128,
                TextAlignment = Avalonia.Media.TextAlignment.Center,
            };
            OnDrawTextElement(barCodeElement);
            barCodeElement.FontSize = GetFontSize(0.7);
            CurrentCommand = new AddElementCommand(barCodeElement);
        }

        /// <summary>
        /// QR code with sample text. No size or font is set here.
        /// </summary>
        public void DrawTwoDimensionalCode()
        {
            TwoDimensionalCodeElement element = new TwoDimensionalCodeElement();
            element.Code = new global::Codes.TwoDimensionalCodes.TwoDimensionalCode
            {
                Text = "12345678",
                System = global::Codes.TwoDimensionalCodes.TwoDimensionalCodeSystem.QR_CODE,
            };
            CurrentCommand = new AddElementCommand(element);
        }

        /// <summary>
        /// Arms image drawing only for a file that exists and loads as a bitmap with a positive
        /// size; otherwise nothing changes.
        /// </summary>
        public void DrawImage(string imagePath)
        {
            if (!IsValidImage(imagePath))
            {
                return;
            }
            ImageElement element = new ImageElement();
            element.Source = imagePath;
            CurrentCommand = new AddElementCommand(element);
        }

        /// <summary>
        /// Loads the whole bitmap to test it. Load errors are logged and count as invalid.
        /// </summary>
        private bool IsValidImage(string filePath)
        {
            if (File.Exists(filePath))
            {
                try
                {
                    Avalonia.Media.Imaging.Bitmap imageSource = norlenex.util.ImageUtil.GetImageSource(filePath);
                    if (imageSource != null)
                    {
                        return imageSource.Size.Width > 0 && imageSource.Size.Height > 0;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Error: {ex}");
                }
            }
            return false;
        }

        /// <summary>
        /// Default stroke: 0.5% of the longer side, rounded up to a tenth. Example: 60 gives
        /// ceil(3)/10 = 0.3, 45 gives ceil(2.25)/10 = 0.3, and 100 gives 0.5.
        /// </summary>
        public virtual double GetElementBorderThickness()
        {
            return Math.Round(Math.Ceiling(Math.Max(Width, Height) * 0.05) / 10, 1);
        }

        public void DrawRectangle()
        {
            RectangleElement element = new RectangleElement();
            element.StrokeThickness = GetElementBorderThickness();
            CurrentCommand = new AddElementCommand(element);
        }

        public void DrawPolygon()
        {
            RegularPolygonElement element = new RegularPolygonElement();
            element.StrokeThickness = GetElementBorderThickness();
            CurrentCommand = new AddElementCommand(element);
        }

        /// <summary>
        /// Unlike the other shapes, a line's view model is built now and handed to DrawLineCommand
        /// with the top z-index. Its thickness is the default border thickness and its width a
        /// nominal 0.1.
        /// </summary>
        public virtual void DrawLine()
        {
            LineElement element = new LineElement();
            element.Height = GetElementBorderThickness();
            element.Width = 0.1;
            var vm = GetViewModel(element);
            vm.ZIndex = GetMaxZindex();
            CurrentCommand = new DrawLineCommand(vm as ILineViewModel);
        }

        /// <summary>
        /// Works like DrawLine, but the default border value goes to StrokeThickness and the height
        /// starts at a tenth of the shorter side. isCarving also marks it as a carving path.
        /// </summary>
        public void DrawLineWithCaps(CapType startCapType, CapType endCapType, bool isCarving = false)
        {
            LineWithCapsElement element = new LineWithCapsElement
            {
                StartCapType = startCapType,
                EndCapType = endCapType,
                IsCarve = isCarving,
                IsCarvingPath = isCarving
            };
            element.StrokeThickness = GetElementBorderThickness();
            element.Width = 0.1;
            element.Height = Math.Min(Height, Width) / 10;
            var vm = GetViewModel(element);
            vm.ZIndex = GetMaxZindex();
            CurrentCommand = new DrawLineCommand(vm as ILineViewModel);
        }

        public void DrawEllpse()
        {
            EllipseElement element = new EllipseElement();
            element.StrokeThickness = GetElementBorderThickness();
            CurrentCommand = new AddElementCommand(element);
        }

        public void DrawArrow()
        {
            ArrowElement element = new ArrowElement();
            element.StrokeThickness = GetElementBorderThickness();
            CurrentCommand = new AddElementCommand(element);
        }

        /// <summary>
        /// Builds a rows x columns grid with rows 10 high and columns 10 wide. Each cell is a text
        /// cell with the default font and the smaller table cell size, indexed by row and column.
        /// Zero rows or columns give an empty table.
        /// </summary>
        public void DrawTable(int rowCount, int columnCount)
        {
            TableElement element = new TableElement();
            for (int i = 0; i < rowCount; i++)
            {
                TableRow row = new TableRow();
                row.Height = 10;
                element.Rows.Add(row);
                for (int j = 0; j < columnCount; j++)
                {
                    TableCell cell = new TableCell();
                    OnDrawTextElement(cell);
                    cell.FontSize = GetTableCellFontSize();
                    cell.Row = i;
                    cell.Column = j;
                    element.Cells.Add(cell);
                }
            }
            for (int i = 0; i < columnCount; i++)
            {
                TableColumn column = new TableColumn();
                column.Width = 10;
                element.Columns.Add(column);
            }
            element.BorderThickness = GetElementBorderThickness();
            CurrentCommand = new AddElementCommand(element);
        }

        /// <summary>
        /// Date-time element with the 70% default font size and the default font family.
        /// </summary>
        public void DrawDateTime()
        {
            DateTimes.DateTimeElement element = new DateTimes.DateTimeElement();
            element.FontSize = GetDateFontSize();
            element.FontFamily = GetTextElementDefFontFamilyName();
            CurrentCommand = new AddElementCommand(element);
        }

        /// <summary>
        /// LeftTop and RightTop set EditPointPercent to 0 and 1. The bottom variants turn the shape
        /// 180 degrees, which swaps left and right, so RightBottom takes 0 and LeftBottom 1.
        /// Without a direction the element keeps its own defaults.
        /// </summary>
        public void DrawTriangle(bool isCarvingPath = false, Direction? direction = null)
        {
            TriangleElement element = new TriangleElement();
            element.IsCarvingPath = isCarvingPath;
            element.IsCarve = isCarvingPath;
            element.StrokeThickness = GetElementBorderThickness();
            if (direction != null)
            {
                switch (direction)
                {
                    case Direction.LeftTop:
                        element.EditPointPercent = 0;
                        break;
                    case Direction.RightTop:
                        element.EditPointPercent = 1;
                        break;
                    case Direction.RightBottom:
                        element.EditPointPercent = 0;
                        element.RotateAngle = 180;
                        break;
                    case Direction.LeftBottom:
                        element.EditPointPercent = 1;
                        element.RotateAngle = 180;
                        break;
                    default:
                        break;
                }
            }

            CurrentCommand = new AddElementCommand(element);
        }

        /// <summary>
        /// Carving rectangles set both IsCarvingPath and IsCarve from the same flag. The second
        /// flag chooses round or normal corners.
        /// </summary>
        public void DrawRectangle(bool isCarvingPath = false, bool hasRoundCorner = false)
        {
            RectangleElement element = new RectangleElement();
            element.IsCarvingPath = isCarvingPath;
            element.IsCarve = isCarvingPath;
            element.StrokeThickness = GetElementBorderThickness();
            if (hasRoundCorner)
            {
                element.CornerType = CornerType.Round;
            }
            else
            {
                element.CornerType = CornerType.Normal;
            }
            AddElementCommand command = new AddElementCommand(element);
            CurrentCommand = command;
        }

        /// <summary>
        /// Not a carving path; only the corner type and stroke are set.
        /// </summary>
        public void DrawRectangle(CornerType cornerType)
        {
            RectangleElement element = new RectangleElement();
            element.CornerType = cornerType;
            element.StrokeThickness = GetElementBorderThickness();
            AddElementCommand command = new AddElementCommand(element);
            CurrentCommand = command;
        }

        /// <summary>
        /// A rectangle with a locked aspect ratio and no corner rounding.
        /// </summary>
        public void DrawSquare()
        {
            RectangleElement element = new RectangleElement();
            element.LockAspectRatio = true;
            element.StrokeThickness = GetElementBorderThickness();
            element.CornerRadius = 0;   //正方形去掉圆角
            element.CornerType = CornerType.Normal;     //正方形去掉圆角
            AddElementCommand command = new AddElementCommand(element);
            CurrentCommand = command;
        }

        /// <summary>
        /// Ellipse and circle differ only in EllipseType, which DrawCompleted reads to pick a 3:2
        /// or square default size.
        /// </summary>
        public void DrawEllipse(bool isCarvingPath = false)
        {
            EllipseElement element = new EllipseElement();
            element.IsCarvingPath = isCarvingPath;
            element.IsCarve = isCarvingPath;
            element.EllipseType = EllipseType.Ellipse;
            element.StrokeThickness = GetElementBorderThickness();
            CurrentCommand = new AddElementCommand(element);
        }

        public void DrawCircle(bool isCarvingPath = false)
        {
            EllipseElement element = new EllipseElement();
            element.IsCarvingPath = isCarvingPath;
            element.IsCarve = isCarvingPath;
            element.EllipseType = EllipseType.Circle;
            element.StrokeThickness = GetElementBorderThickness();
            CurrentCommand = new AddElementCommand(element);
        }

        /// <summary>
        /// Ring and frame both start with an inner scale of 0.6.
        /// </summary>
        public void DrawRing(bool isCarvingPath = false)
        {
            var command = new AddElementCommand(new RingElement
            {
                IsCarvingPath = isCarvingPath,
                IsCarve = isCarvingPath,
                InnerScale = 0.6,
                StrokeThickness = GetElementBorderThickness()
            });
            CurrentCommand = command;
        }

        public void DrawFrame(bool isCarvingPath = false)
        {
            AddElementCommand command = new AddElementCommand(new FrameElement
            {
                IsCarvingPath = isCarvingPath,
                IsCarve = isCarvingPath,
                InnerScale = 0.6,
                StrokeThickness = GetElementBorderThickness()
            });
            CurrentCommand = command;
        }

        public void DrawParallelogram(bool isCarvingPath = false)
        {
            AddElementCommand command = new AddElementCommand(new ParallelogramElement
            {
                IsCarvingPath = isCarvingPath,
                IsCarve = isCarvingPath,
                StrokeThickness = GetElementBorderThickness()
            });
            CurrentCommand = command;
        }

        /// <summary>
        /// The angles come from DrawElement: a quarter arc is 0 to 90 degrees and a half arc -90 to
        /// 90. Sector and arch use the same pairs.
        /// </summary>
        public void DrawArc(double startAngle, double endAngle, bool isCarvingPath = false)
        {
            AddElementCommand command = new AddElementCommand(new ArcElement
            {
                IsCarvingPath = isCarvingPath,
                IsCarve = isCarvingPath,
                StrokeThickness = GetElementBorderThickness(),
                StartAngle = startAngle,
                EndAngle = endAngle
            });
            CurrentCommand = command;
        }

        public void DrawChord(double startAngle, double endAngle, bool isCarvingPath = false)
        {
            AddElementCommand command = new AddElementCommand(new ChordElement
            {
                IsCarvingPath = isCarvingPath,
                IsCarve = isCarvingPath,
                StrokeThickness = GetElementBorderThickness(),
                StartAngle = startAngle,
                EndAngle = endAngle
            });
            CurrentCommand = command;
        }

        public void DrawCrescent(bool isCarvingPath = false)
        {
            AddElementCommand command = new AddElementCommand(new CrescentElement
            {
                IsCarvingPath = isCarvingPath,
                IsCarve = isCarvingPath,
                StrokeThickness = GetElementBorderThickness()
            });
            CurrentCommand = command;
        }

        public void DrawNoSymbol(bool isCarvingPath = false)
        {
            AddElementCommand command = new AddElementCommand(new NoSymbolElement
            {
                IsCarvingPath = isCarvingPath,
                IsCarve = isCarvingPath,
                StrokeThickness = GetElementBorderThickness()
            });
            CurrentCommand = command;
        }

        public void DrawHeart(bool isCarvingPath = false)
        {
            AddElementCommand command = new AddElementCommand(new HeartElement
            {
                IsCarvingPath = isCarvingPath,
                IsCarve = isCarvingPath,
                StrokeThickness = GetElementBorderThickness()
            });
            CurrentCommand = command;
        }

        public void DrawLSahpe(bool isCarvingPath = false)
        {
            AddElementCommand command = new AddElementCommand(new LShapeElement
            {
                IsCarvingPath = isCarvingPath,
                IsCarve = isCarvingPath,
                StrokeThickness = GetElementBorderThickness()
            });
            CurrentCommand = command;
        }

        public void DrawTShape(bool isCarvingPath = false)
        {
            AddElementCommand command = new AddElementCommand(new TShapeElement
            {
                IsCarvingPath = isCarvingPath,
                IsCarve = isCarvingPath,
                StrokeThickness = GetElementBorderThickness()
            });
            CurrentCommand = command;
        }

        public void DrawUShape(bool isCarvingPath = false)
        {
            AddElementCommand command = new AddElementCommand(new UShapeElement
            {
                IsCarvingPath = isCarvingPath,
                IsCarve = isCarvingPath,
                StrokeThickness = GetElementBorderThickness()
            });
            CurrentCommand = command;
        }

        public void DrawBrackets(bool isCarvingPath = false)
        {
            AddElementCommand command = new AddElementCommand(new BracketsElement
            {
                IsCarvingPath = isCarvingPath,
                IsCarve = isCarvingPath,
                StrokeThickness = GetElementBorderThickness()
            });
            CurrentCommand = command;
        }

        public void DrawRegularPolygon(int pointCount, bool isCarvingPath = false)
        {
            AddElementCommand command = new AddElementCommand(new RegularPolygonElement
            {
                IsCarvingPath = isCarvingPath,
                IsCarve = isCarvingPath,
                StrokeThickness = GetElementBorderThickness(),
                PointCount = pointCount
            });
            CurrentCommand = command;
        }

        /// <summary>
        /// Stars with more than 12 points get an inner scale of 0.7; of the sizes DrawElement
        /// offers, only the 24-point star qualifies.
        /// </summary>
        public void DrawStar(int pointCount, bool isCarvingPath = false)
        {
            var star = new StarElement
            {
                IsCarvingPath = isCarvingPath,
                IsCarve = isCarvingPath,
                StrokeThickness = GetElementBorderThickness(),
                PointCount = pointCount
            };
            if (pointCount > 12)
            {
                star.InnerScale = 0.7;
            }
            AddElementCommand command = new AddElementCommand(star);
            CurrentCommand = command;
        }

        public void DrawCornerMask(bool isCarvingPath = false)
        {
            AddElementCommand command = new AddElementCommand(new CornerMaskElement
            {
                IsCarvingPath = isCarvingPath,
                IsCarve = isCarvingPath,
                StrokeThickness = GetElementBorderThickness()
            });
            CurrentCommand = command;
        }

        public void DrawSector(double startAngle, double endAngle, bool isCarvingPath = false)
        {
            AddElementCommand command = new AddElementCommand(new SectorElement
            {
                IsCarvingPath = isCarvingPath,
                IsCarve = isCarvingPath,
                StrokeThickness = GetElementBorderThickness(),
                StartAngle = startAngle,
                EndAngle = endAngle
            });
            CurrentCommand = command;
        }

        public void DrawArch(double startAngle, double endAngle, bool isCarvingPath = false)
        {
            AddElementCommand command = new AddElementCommand(new ArchElement
            {
                IsCarvingPath = isCarvingPath,
                IsCarve = isCarvingPath,
                StrokeThickness = GetElementBorderThickness(),
                StartAngle = startAngle,
                EndAngle = endAngle
            });
            CurrentCommand = command;
        }

        public void DrawTrapezoid(bool isCarvingPath = false)
        {
            AddElementCommand command = new AddElementCommand(new TrapezoidElement
            {
                IsCarvingPath = isCarvingPath,
                IsCarve = isCarvingPath,
                StrokeThickness = GetElementBorderThickness(),
            });
            CurrentCommand = command;
        }

        public void DrawCross(bool isCarvingPath = false)
        {
            AddElementCommand command = new AddElementCommand(new CrossElement
            {
                IsCarvingPath = isCarvingPath,
                IsCarve = isCarvingPath,
                StrokeThickness = GetElementBorderThickness(),
            });
            CurrentCommand = command;
        }

        /// <summary>
        /// Directional arrows set no stroke thickness, unlike DrawArrow.
        /// </summary>
        public void DrawLeftArrow(bool isCarvingPath = false)
        {
            ArrowElement element = new ArrowElement
            {
                IsCarvingPath = isCarvingPath,
                Direction = ArrowDirection.Left,
                IsCarve = isCarvingPath
            };
            CurrentCommand = new AddElementCommand(element);
        }

        public void DrawRightArrow(bool isCarvingPath = false)
        {
            ArrowElement element = new ArrowElement
            {
                IsCarvingPath = isCarvingPath,
                Direction = ArrowDirection.Right,
                IsCarve = isCarvingPath
            };
            CurrentCommand = new AddElementCommand(element);
        }

        /// <summary>
        /// Carving text outline: a filled text path with sample letters, the default font and the
        /// full default size.
        /// </summary>
        private void DrawTextOutline()
        {
            TextPathElement element = new TextPathElement
            {
                Text = "ABC",
                IsCarve = true
            };
            element.IsFill = true;
            element.FontFamily = GetTextElementDefFontFamilyName();
            element.FontSize = GetFontSize();
            CurrentCommand = new AddElementCommand(element);
        }

        /// <summary>
        /// Only switches the current tool; no element is prepared.
        /// </summary>
        private void GetImageOutline()
        {
            GetImageOutlineCommand command = new GetImageOutlineCommand();
            CurrentCommand = command;
        }

        public ICommand DrawElementCommand
        {
            get
            {
                return new RelayCommand<string>(DrawElement);
            }
        }

        /// <summary>
        /// Maps a tool key from the view to a draw method. Carving.* keys create carving paths and
        /// the others plain shapes. Unknown or null keys do nothing.
        /// </summary>
        public virtual void DrawElement(string? elementName)
        {
            switch (elementName)
            {
                case "Carving.Triangle":
                    DrawTriangle(true);
                    break;
                case "Carving.Rectangle":
                    DrawRectangle(true, false);
                    break;
                case "Carving.RoundRectangle":
                    DrawRectangle(true, true);
                    break;
                case "Carving.Ellipse":
                    DrawEllipse(true);
                    break;
                case "Carving.LeftArrow":
                    DrawLeftArrow(true);
                    break;
                case "Carving.RightArrow":
                    DrawRightArrow(true);
                    break;
                case "Carving.TextOutline":
                    DrawTextOutline();
                    break;
                case "Carving.GetImageOutline":
                    GetImageOutline();
                    break;
                case "Rectangle.Normal":
                    DrawRectangle(CornerType.Normal);
                    break;
                case "Rectangle.Round":
                    DrawRectangle(CornerType.Round);
                    break;
                case "Rectangle.Sunken":
                    DrawRectangle(CornerType.Sunken);
                    break;
                case "Rectangle.Bevel":
                    DrawRectangle(CornerType.Bevel);
                    break;
                case "Rectangle.None":
                    DrawRectangle(CornerType.None);
                    break;
                case "Rectangle.ContraAngle":
                    DrawRectangle(CornerType.ContraAngle);
                    break;
                case "Square":
                    DrawSquare();
                    break;
                case "Triangle":
                    DrawTriangle(isCarvingPath: false);
                    break;
                case "Triangle.LeftTop":
                    DrawTriangle(isCarvingPath: false, direction: Direction.LeftTop);
                    break;
                case "Triangle.RightTop":
                    DrawTriangle(isCarvingPath: false, direction: Direction.RightTop);
                    break;
                case "Triangle.LeftBottom":
                    DrawTriangle(isCarvingPath: false, direction: Direction.LeftBottom);
                    break;
                case "Triangle.RightBottom":
                    DrawTriangle(isCarvingPath: false, direction: Direction.RightBottom);
                    break;
                case "Ellipse":
                    DrawEllipse();
                    break;
                case "Circle":
                    DrawCircle();
                    break;
                case "Ring":
                    DrawRing();
                    break;
                case "Frame":
                    DrawFrame();
                    break;
                case "Parallelogram":
                    DrawParallelogram();
                    break;
                case "Arc.Quarter":
                    DrawArc(0, 90);
                    break;
                case "Arc.Half":
                    DrawArc(-90, 90);
                    break;
                case "Sector.Quarter":
                    DrawSector(0, 90);
                    break;
                case "Sector.Half":
                    DrawSector(-90, 90);
                    break;
                case "Arch.Quarter":
                    DrawArch(0, 90);
                    break;
                case "Arch.Half":
                    DrawArch(-90, 90);
                    break;
                case "Trapezoid":
                    DrawTrapezoid();
                    break;
                case "Cross":
                    DrawCross();
                    break;
                case "Chord":
                    // The chord spans 90 to 360 degrees.
                    DrawChord(90, 360);
                    break;
                case "Crescent":
                    DrawCrescent();
                    break;
                case "NoSymbol":
                    DrawNoSymbol();
                    break;
                case "Heart":
                    DrawHeart();
                    break;
                case "LShape":
                    DrawLSahpe();
                    break;
                case "TShape":
                    DrawTShape();
                    break;
                case "UShape":
                    DrawUShape();
                    break;
                case "Brackets":
                    DrawBrackets();
                    break;
                case "CornerMask":
                    DrawCornerMask();
                    break;
                case "RegularPolygon.3":
                    DrawRegularPolygon(3);
                    break;
                case "RegularPolygon.4":
                    DrawRegularPolygon(4);
                    break;
                case "RegularPolygon.5":
                    DrawRegularPolygon(5);
                    break;
                case "RegularPolygon.6":
                    DrawRegularPolygon(6);
                    break;
                case "RegularPolygon.8":
                    DrawRegularPolygon(8);
                    break;
                case "Star.4":
                    DrawStar(4);
                    break;
                case "Star.5":
                    DrawStar(5);
                    break;
                case "Star.6":
                    DrawStar(6);
                    break;
                case "Star.8":
                    DrawStar(8);
                    break;
                case "Star.10":
                    DrawStar(10);
                    break;
                case "Star.12":
                    DrawStar(12);
                    break;
                case "Star.24":
                    DrawStar(24);
                    break;
                case "LineWithCaps.None_Arrow":
                    DrawLineWithCaps(CapType.Normal, CapType.Arrow);
                    break;
                case "LineWithCaps.None_SolidArrow":
                    DrawLineWithCaps(CapType.Normal, CapType.SolidArrow);
                    break;
                case "LineWithCaps.Arrow_Arrow":
                    DrawLineWithCaps(CapType.Arrow, CapType.Arrow);
                    break;
                case "LineWithCaps.SolidArrow_SolidArrow":
                    DrawLineWithCaps(CapType.SolidArrow, CapType.SolidArrow);
                    break;
                case "SerialNumber":
                    InsertSerialNumber();
                    break;
                case "TerminalPannel":
                    DrawTerminalPannel();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// One fixed row of five terminals. Row height and column widths come from the element's
        /// terminal size, so the element is 5 terminal widths wide and 1 terminal high. Cells come
        /// from element.NewCell rather than new TableCell.
        /// </summary>
        public void DrawTerminalPannel()
        {
            var rowCount = 1;
            var columnCount = 5;
            TerminalPanelElement element = new TerminalPanelElement();
            for (int i = 0; i < rowCount; i++)
            {
                TableRow row = new TableRow();
                row.Height = element.TerminalHeight;
                element.Rows.Add(row);
                for (int j = 0; j < columnCount; j++)
                {
                    TableCell cell = element.NewCell();
                    OnDrawTextElement(cell);
                    cell.FontSize = GetTableCellFontSize();
                    cell.Row = i;
                    cell.Column = j;
                    element.Cells.Add(cell);
                }
            }
            for (int i = 0; i < columnCount; i++)
            {
                TableColumn column = new TableColumn();
                column.Width = element.TerminalWidth;
                element.Columns.Add(column);
            }
            element.Width = element.TerminalWidth * element.Columns.Count;
            element.Height = element.TerminalHeight * element.Rows.Count;
            CurrentCommand = new AddElementCommand(element);
        }

        /// <summary>
        /// Prepares a numeric serial from 1 to 3 with the default font and size, when
        /// CanInsertSerialNumber allows it; the base class always allows it.
        /// </summary>
        public virtual void InsertSerialNumber()
        {
            if (!CanInsertSerialNumber())
            {
                return;
            }
            SerialNumber sn = new SerialNumber
            {
                Format = SerialNumberFormat.Number,
                StartNumber = "1",
                EndNumber = "3",
            };
            sn.FontFamily = GetTextElementDefFontFamilyName();
            sn.FontSize = GetFontSize(1);
            CurrentCommand = new AddElementCommand(sn);
        }

        public virtual bool CanInsertSerialNumber()
        {
            return true;
        }

        public ICommand SelectActionCommand
        {
            get
            {
                return new RelayCommand(SelectActionCommandExecute);
            }
        }

        /// <summary>
        /// Leaves draw mode first, then switches to the selection tool.
        /// </summary>
        private void SelectActionCommandExecute()
        {
            CancelDraw();
            SelectCommand command = new SelectCommand();
            CurrentCommand = command;
        }

        public ICommand PenCommand
        {
            get
            {
                return new RelayCommand(OnPenExecute);
            }
        }
        public virtual void OnPenExecute()
        {
            PenCommand command = new PenCommand();
            CurrentCommand = command;
        }

        public ICommand FreePenCommand
        {
            get
            {
                return new RelayCommand(OnFreePenExecute);
            }
        }
        public virtual void OnFreePenExecute()
        {
            FreePenCommand command = new FreePenCommand();
            CurrentCommand = command;
        }

        public ICommand EraseCommand
        {
            get
            {
                return new RelayCommand(OnEraseExecute);
            }
        }
        public virtual void OnEraseExecute()
        {
            EraseCommand command = new EraseCommand();
            CurrentCommand = command;
        }

        private CommandBase _currentCommand;
        /// <summary>
        /// Active canvas tool. The draw methods, pen, erase and select each replace it with a new
        /// instance.
        /// </summary>
        public CommandBase CurrentCommand
        {
            get
            {
                return _currentCommand;
            }
            set
            {
                if (_currentCommand != value)
                {
                    _currentCommand = value;
                    OnPropertyChanged("CurrentCommand");
                }
            }
        }

        public bool IsElementSelected
        {
            get
            {
                return ElementSelected();
            }
        }
        /// <summary>
        /// True if any listed element still reports IsSelected. HasElementSelected, by contrast,
        /// only counts the list.
        /// </summary>
        public bool ElementSelected()
        {
            foreach (DocumentElementViewModel selectedElement in SelectedElements)
            {
                if (selectedElement.IsSelected)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Iterates a copy, because clearing IsSelected removes each element from SelectedElements
        /// through Element_PropertyChanged.
        /// </summary>
        public void CancelSelect()
        {
            var selectedElements = _selectedElements.ToList();
            foreach (var selectedElement in selectedElements)
            {
                selectedElement.IsSelected = false;
            }
        }

        /// <summary>
        /// Each IsSelected change appends the element to SelectedElements through the handler, in
        /// canvas order.
        /// </summary>
        public void SelectAll()
        {
            foreach (var element in this.Elements)
            {
                element.IsSelected = true;
            }
        }

        /// <summary>
        /// Moves the selection to the element after the most recently selected one, wrapping at the
        /// end. Example: with three elements and index 2 selected last, (2 + 1) % 3 = 0 is
        /// selected. With no selection, or a selected element not on the canvas, the first element
        /// is chosen. Errors are logged.
        /// </summary>
        public void ChangeSelected()
        {
            try
            {
                if (Elements.Count == 0)
                {
                    return;
                }
                var currentSelect = SelectedElements.LastOrDefault();
                DocumentElementViewModel? target = null;
                if (currentSelect != null)
                {
                    var cuurentIndex = Elements.IndexOf(currentSelect);
                    if (cuurentIndex < 0)
                    {
                        target = Elements.FirstOrDefault();
                    }
                    else
                    {
                        target = Elements[(cuurentIndex + 1) % Elements.Count];
                    }
                }
                else
                {
                    target = Elements.FirstOrDefault();
                }
                if (target != null)
                {
                    CancelSelect();
                    target.IsSelected = true;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error: {ex}");
            }
        }
        /// <summary>
        /// Records the removal of all selected elements, then calls operation.Do; this method
        /// itself takes nothing off the canvas.
        /// </summary>
        public void Delete()
        {
            if (SelectedElements.Count == 0)
            {
                return;
            }
            UpdateCollectionOperation operation = new UpdateCollectionOperation(this);
            operation.OldItems.AddRange(SelectedElements.ToList());
            AddOperationRecord(operation);
            operation.Do();
        }

        public ICommand EditCommand
        {
            get
            {
                return new RelayCommand<string>(Edit);
            }
        }

        /// <summary>
        /// Central dispatcher for keyboard and toolbar actions. CancelDraw always works. With one
        /// table cell selected, any action without Page in its name applies to that cell through a
        /// temporary cell selection. With several cells, every action goes to their shared text
        /// update. Otherwise undo, redo, paging, select-all and cycling need no selection, and all
        /// other actions need at least one selected element.
        /// </summary>
        public virtual void Edit(string? action)
        {
            if (action == "CancelDraw")
            {
                CancelDraw();
                return;
            }
            if (SelectedObj is TableCellViewModel target && !action.Contains("Page"))
            {
                TableCellViewModel cell = (TableCellViewModel)SelectedObj;
                SelectedCellsViewModel tempSelectedCells= new SelectedCellsViewModel(cell.Parent);
                tempSelectedCells.Add(target);
                tempSelectedCells.UpdateTextProperty(action);
                return;
            }
            else if (SelectedObj is SelectedCellsViewModel cells)
            {
                cells.UpdateTextProperty(action);
                return;
            }
            // Cancel and Undo do the same. Page moves go through the PageNumber setter, which
            // keeps the current page for numbers outside 1 to PageCount.
            switch (action)
            {
                case "Cancel":
                    Undo();
                    break;
                case "Undo":
                    Undo();
                    break;
                case "Redo":
                    Redo();
                    break;
                case "PageNumber+":
                    PageNumber = PageNumber + 1;
                    break;
                case "PageNumber-":
                    PageNumber = PageNumber - 1;
                    break;
                case "PageNumber.Start":
                    PageNumber = 1;
                    break;
                case "PageNumber.End":
                    PageNumber = PageCount;
                    break;
                // These two return at once. The other cases here fall through to the second
                // switch, which has no case for them.
                case "SelectAll":
                    SelectAll();
                    return;
                case "ChangeSelected":
                    ChangeSelected();
                    return;
            }
            // Every action below needs at least one selected element.
            if (SelectedElements.Count == 0)
            {
                return;
            }
            switch (action)
            {
                case "Cut":
                    Cut();
                    break;
                case "Combine":
                    Combine();
                    break;
                case "Separate":
                    Separate();
                    break;
                // Upper-case X and Y nudge the selection by 0.25, lower-case x and y by 0.1.
                case "X++":
                    SelectedElements.MoveRight(0.25);
                    break;
                case "X--":
                    SelectedElements.MoveLeft(0.25);
                    break;
                case "Y++":
                    SelectedElements.MoveBottom(0.25);
                    break;
                case "Y--":
                    SelectedElements.MoveTop(0.25);
                    break;
                case "x++":
                    SelectedElements.MoveRight(0.1);
                    break;
                case "x--":
                    SelectedElements.MoveLeft(0.1);
                    break;
                case "y++":
                    SelectedElements.MoveBottom(0.1);
                    break;
                case "y--":
                    SelectedElements.MoveTop(0.1);
                    break;
                case "Top":
                    SelectedElements.SetZindex(GetMaxZindex());
                    break;
                // Sending to the back also clears the selection.
                case "Bottom":
                    SelectedElements.SetZindex(GetMinZindex());
                    CancelSelect();
                    break;
                case "Down":
                    SelectedElements.LayerDown();
                    break;
                case "Up":
                    SelectedElements.LayerUp();
                    break;
                case "Delete":
                    Delete();
                    break;
                case "Alignment.Left":
                    SelectedElements.SetAlignmentLeft();
                    break;
                case "Alignment.Right":
                    SelectedElements.SetAlignmentRight();
                    break;
                case "Alignment.Top":
                    SelectedElements.SetAlignmentTop();
                    break;
                case "Alignment.Bottom":
                    SelectedElements.SetAlignmentBottom();
                    break;
                case "Alignment.HorizontalCenter":
                    SelectedElements.SetAlignmentHorizontalCenter();
                    break;
                case "Alignment.VerticalCenter":
                    SelectedElements.SetAlignmentVerticalCenter();
                    break;
                case "Alignment.HorizontalSplit":
                    SelectedElements.SetAlignmentHorizontalSplit();
                    break;
                case "Alignment.VerticalSplit":
                    SelectedElements.SetAlignmentVerticalSplit();
                    break;
                // Toggles a shared style. A null value means the selection is mixed; it stays
                // null, so a mixed selection is left unchanged.
                case "IsBold":
                    SelectedElements.IsBold = SelectedElements.IsBold == null ? null : !SelectedElements.IsBold;
                    break;
                case "IsAntiWhite":
                    SelectedElements.IsAntiWhite = SelectedElements.IsAntiWhite == null ? null : !SelectedElements.IsAntiWhite;
                    break;

                case "IsItalics":
                    SelectedElements.IsItalics = SelectedElements.IsItalics == null ? null : !SelectedElements.IsItalics;
                    break;
                case "IsStrikethrough":
                    SelectedElements.IsStrikethrough = SelectedElements.IsStrikethrough == null ? null : !SelectedElements.IsStrikethrough;
                    break;
                case "IsUnderLine":
                    SelectedElements.IsUnderLine = SelectedElements.IsUnderLine == null ? null : !SelectedElements.IsUnderLine;
                    break;
                case "TextAlignment.Left":
                    SelectedElements.TextAlignment = Avalonia.Media.TextAlignment.Left;
                    break;
                case "TextAlignment.Right":
                    SelectedElements.TextAlignment = Avalonia.Media.TextAlignment.Right;
                    break;
                case "TextAlignment.Center":
                    SelectedElements.TextAlignment = Avalonia.Media.TextAlignment.Center;
                    break;
                case "TextAlignment.Justify":
                    SelectedElements.TextAlignment = Avalonia.Media.TextAlignment.Justify;
                    break;
                case "FontSize+":
                    UpdateFontSize(true);
                    break;
                case "FontSize-":
                    UpdateFontSize(false);
                    break;
                case "IsHorizontalMirror":
                    SelectedElements.IsHorizontalMirror = SelectedElements.IsHorizontalMirror == null ? null : !SelectedElements.IsHorizontalMirror;
                    break;
                case "IsVerticalMirror":
                    SelectedElements.IsVerticalMirror = SelectedElements.IsVerticalMirror == null ? null : !SelectedElements.IsVerticalMirror;
                    break;
                // Only clockwise quarter turns are offered as an action.
                case "Rotate90Clockwise":
                    RotateElements(SelectedElements, 90);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Steps the selection's font size to the neighbouring offered size, clamped at both ends
        /// of the list. A size that is not offered first snaps to the largest offered size not
        /// above it. Example: 13 snaps to 12 at index 11; bigger gives 14, smaller gives 11.
        /// </summary>
        public void UpdateFontSize(bool isBigger)
        {
            double fontSize = SelectedElements.FontSize;
            int index = FontSizes.IndexOf(fontSize);
            // Sizes below the smallest offered one also land on index 0.
            if (index < 0)
            {
                index = 0;
                for (int i = 0; i < FontSizes.Count; i++)
                {
                    if (FontSizes[i] > fontSize)
                    {
                        break;
                    }
                    index = i;
                }
            }
            int newIndex = index;
            if (isBigger)
            {
                newIndex++;
            }
            else
            {
                newIndex--;
            }
            if (newIndex >= FontSizes.Count)
            {
                newIndex = FontSizes.Count - 1;
            }
            else if (newIndex < 0)
            {
                newIndex = 0;
            }
            var newFontSize = FontSizes[newIndex];

            SelectedElements.FontSize = newFontSize;
        }

        /// <summary>
        /// Adds the angle to the selection's shared rotation, which counts as 0 when mixed or not
        /// finite. Nothing happens for a locked selection or a non-finite angle. Unless free
        /// rotation is enabled, nothing happens either when the result is not in RotateAngles.
        /// Example: 270 + 90 gives 360 % 360 = 0.
        /// </summary>
        public void RotateElements(SelectedElementsViewModel elements, double angle)
        {
            if (elements == null)
            {
                return;
            }
            if (double.IsNaN(angle) || double.IsInfinity(angle))
            {
                return;
            }
            // A mixed lock state (null) does not block rotation; only a selection that is entirely
            // locked does.
            if (elements.IsLocked != null)
            {
                if (elements.IsLocked.Value)
                {
                    return;
                }
            }
            double currentAngle = 0;
            if (elements.RotateAngle != null)
            {
                currentAngle = elements.RotateAngle.Value;
            }
            if (double.IsNaN(currentAngle) || double.IsInfinity(currentAngle))
            {
                currentAngle = 0;
            }
            var newAngle = (currentAngle + angle) % 360;
            if (double.IsNaN(newAngle) || double.IsInfinity(newAngle))
            {
                return;
            }
            if (!elements.IsAnyAngleRotateEnabled && !DocumentElementViewModel.RotateAngles.Contains(newAngle))
            {
                return;
            }
            elements.RotateAngle = newAngle;
        }

        /// <summary>
        /// Single-element form of RotateElements. The remainder keeps the sign, so -90 plus -90
        /// gives -180, which must be in RotateAngles unless free rotation is on.
        /// </summary>
        public void RotateElement(DocumentElementViewModel element, double angle)
        {
            if (element == null)
            {
                return;
            }
            if (double.IsNaN(angle) || double.IsInfinity(angle))
            {
                return;
            }
            if (element.IsLocked)
            {
                return;
            }
            var newAngle = (element.RotateAngle + angle) % 360;
            if (double.IsNaN(newAngle) || double.IsInfinity(newAngle))
            {
                return;
            }
            if (!element.IsAnyAngleRotateEnabled && !DocumentElementViewModel.RotateAngles.Contains(newAngle))
            {
                return;
            }
            element.RotateAngle = newAngle;
        }

        /// <summary>
        /// Returns the shared static list, so callers must not modify it.
        /// </summary>
        public virtual List<DataBindingType> GetDataBindingTypes()
        {
            return _dataBindingTypes;
        }

        /// <summary>
        /// Looks only at the top-level elements' flags. AutoIncreaseCount reads 0 while this is
        /// false.
        /// </summary>
        public virtual bool HasAutoCreaseDataBinding
        {
            get
            {
                foreach (var element in Elements.ToList())
                {
                    if (element.HasAutoInscreseDataBinding)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Same test as HasExternalDataBindingElement: any top-level element bound to external
        /// data.
        /// </summary>
        public virtual bool HasMutilPage
        {
            get
            {
                foreach (var element in Elements.ToList())
                {
                    if (element.HasExternalDataBinding)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Replacing the table names an unnamed one DataSource and refreshes everything derived
        /// from rows and columns, including PageCount and the page-number clamp. Assigning the same
        /// instance does nothing, so edits inside the existing table are not announced.
        /// </summary>
        public virtual DataTable ExternalData
        {
            get { return Model.ExternalData; }
            set
            {
                if (Model.ExternalData != value)
                {
                    Model.ExternalData = value;
                    // Named after it is stored; it is the same object, so the model sees the name
                    // too.
                    if (value != null && string.IsNullOrWhiteSpace(value.TableName))
                    {
                        value.TableName = "DataSource";
                    }
                    OnPropertyChanged("ExternalData");
                    OnExternalDataChanged();
                }
            }
        }

        /// <summary>
        /// Announces every property derived from the external table and re-checks the page number
        /// against the new count.
        /// </summary>
        public virtual void OnExternalDataChanged()
        {
            OnPropertyChanged("ExternalDataRowsCount");
            OnPropertyChanged("ColumnNames");
            OnPropertyChanged("TerminalColumnNames");
            OnPageCountChanged();
            OnPropertyChanged("HasExternalData");

        }

        /// <summary>
        /// 显示选中起止列表框的标志
        /// </summary>
        public bool ShowChooseRange
        {
            // True exactly when GetIsTubeSeriersJudge is true; for those documents PageNumber is
            // also kept within the start and end numbers.
            get
            {
                if (GetIsTubeSeriersJudge() == true)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// 当前页的页码，值从1开始
        /// </summary>
        private int _pageNumber = 1;
        /// <summary>
        /// For the series GetIsTubeSeriersJudge accepts, the getter keeps the page within
        /// PageStartNumber and PageEndNumber and writes the clamp back into the field. Example:
        /// start 3, end 7 and a stored 1 return 3. Other documents get the stored value.
        /// </summary>
        public virtual int PageNumber
        {
            get
            {
                if (GetIsTubeSeriersJudge())
                {
                    if (_pageNumber < PageStartNumber)
                    {
                        _pageNumber = PageStartNumber;
                    }
                    else if(_pageNumber>PageEndNumber)
                    {
                        _pageNumber = PageEndNumber;
                    }
                }
                return _pageNumber;
            }
            // Accepts only 1 to PageCount. Any different value still raises PageNumberChanged and
            // a visual change, and the notification is sent on every set.
            set
            {
                if (_pageNumber != value)
                {
                    if (value <= PageCount && value > 0)
                    {
                        _pageNumber = value;
                    }
                    if (PageNumberChanged != null)
                    {
                        PageNumberChanged.Invoke(this, new EventArgs());
                    }
                    RaiseVisualChangedEvent();
                }
                OnPropertyChanged("PageNumber");
            }
        }

        /// <summary>
        /// 起始页码
        /// </summary>
        public int PageStartNumber
        {
            get
            {
                // The model stores a zero-based index; the page number is one-based. It is capped
                // at the row count when external data exists and never falls below 1. Example:
                // index 9 with 5 rows gives 5; index -1 gives 1.
                int start = Model.PageStartIndex + 1;
                if (ExternalData != null && ExternalData.Rows != null && start > ExternalData.Rows.Count)
                {
                    start = ExternalData.Rows.Count;
                }
                if (start < 1)
                {
                    start = 1;
                }
                return start;
            }
            set
            {
                // Stores value - 1 without a range check; the getter applies the limits when read.
                int old = Model.PageStartIndex;
                int newIndex = value - 1;
                if (old == newIndex)
                {
                    return;
                }
                Model.PageStartIndex = newIndex;
                OnPropertyChanged("PageStartNumber");
                OnPropertyChanged("PageNumber");
            }
        }

        /// <summary>
        /// 终止页码
        /// </summary>
        public virtual int PageEndNumber
        {
            get
            {
                // One-based like the start and capped at the row count, but with no lower bound of
                // 1, so an empty table gives 0.
                var end = Model.PageEndIndex + 1;
                if (ExternalData != null && ExternalData.Rows != null && end > ExternalData.Rows.Count)
                {
                    end = ExternalData.Rows.Count;
                }
                return end;
            }
            set
            {
                int old = Model.PageEndIndex;
                int newIndex = value - 1;
                if (old == newIndex)
                {
                    return;
                }
                Model.PageEndIndex = newIndex;
                OnPropertyChanged("PageEndNumber");
                OnPropertyChanged("PageNumber");
            }
        }

        /// <summary>
        /// Raised by the PageNumber setter for any value that differs from the stored one.
        /// </summary>
        public event EventHandler PageNumberChanged;

        /// <summary>
        /// Zero-based data row for the cell being drawn. In grid view a page holds ActualRowCount x
        /// ActualColumnCount cells, read row by row. Example: a 2 x 3 grid on page 2 at RowIndex 1
        /// and ColumnIndex 2 gives 6 + 3 + 2 = 11.
        /// </summary>
        public int ActualPageIndex
        {
            get
            {
                if (IsGridView)
                {
                    int rowSpace = this.ActualRowCount * this.ActualColumnCount;
                    return (this.PageNumber - 1) * rowSpace + this.RowIndex * ActualColumnCount + ColumnIndex;
                }
                else
                {
                    return PageNumber - 1;
                }
            }
        }

        /// <summary>
        /// 0 without an auto-increase binding, otherwise the model's count raised to at least 1.
        /// The setter compares against the raw model value and raises IncreaseCountChanged after
        /// the page count refresh.
        /// </summary>
        public int AutoIncreaseCount
        {
            get
            {
                if (!HasAutoCreaseDataBinding)
                {
                    return 0;
                }
                if (Model.AutoIncreaseCount < 1)
                {
                    return 1;
                }
                return Model.AutoIncreaseCount;
            }
            set
            {
                if (Model.AutoIncreaseCount != value)
                {
                    Model.AutoIncreaseCount = value;
                    OnPageCountChanged();
                    OnPropertyChanged("AutoIncreaseCount");
                    if (IncreaseCountChanged != null)
                    {
                        IncreaseCountChanged(this, new EventArgs());
                    }
                }
            }
        }

        public event EventHandler IncreaseCountChanged;

        /// <summary>
        /// Announces PageCount and pulls PageNumber down when it now exceeds the count.
        /// </summary>
        protected void OnPageCountChanged()
        {
            OnPropertyChanged("PageCount");
            if (PageNumber > PageCount)
            {
                PageNumber = PageCount;
            }
        }

        public virtual string ExternalDataFileName
        {
            get { return Model.ExternalDataFileName; }
            set
            {
                if (Model.ExternalDataFileName != value)
                {
                    Model.ExternalDataFileName = value;
                    OnPropertyChanged("ExternalDataFileName");
                }
            }
        }

        public bool HasExternalData
        {
            get
            {
                return ExternalData != null;
            }
        }

        public bool HasExternalDataBindingElement()
        {
            foreach (var element in Elements.ToList())
            {
                if (element.HasExternalDataBinding)
                {
                    return true;
                }
            }
            return false;
        }

        public int ExternalDataRowsCount
        {
            get
            {
                if (ExternalData == null || ExternalData.Rows == null)
                {
                    return 0;
                }
                return ExternalData.Rows.Count;
            }
        }

        /// <summary>
        /// Records come from the external rows when an element binds to them, else 1; the result is
        /// raised to AutoIncreaseCount if that is larger. Grid view packs ActualRowCount x
        /// ActualColumnCount records per page, rounding up. Example: 11 rows in a 2 x 3 grid give
        /// ceil(11/6) = 2 pages. A bound element with zero rows and no auto-increase gives 0.
        /// </summary>
        public virtual int PageCount
        {
            get
            {
                int pageCount = 1;
                if (HasExternalDataBindingElement() && ExternalData != null && ExternalData.Rows != null)
                {
                    pageCount = ExternalData.Rows.Count;
                }
                if (pageCount < AutoIncreaseCount)
                {
                    pageCount = AutoIncreaseCount;
                }
                if (IsGridView)
                {
                    int rowSpace = this.ActualRowCount * this.ActualColumnCount;
                    if (rowSpace < 1)
                    {
                        rowSpace = 1;
                    }
                    return (int)Math.Ceiling(1.0 * pageCount / rowSpace);
                }
                else
                {
                    return pageCount;
                }
            }
        }

        /// <summary>
        /// Switches PageCount and ActualPageIndex to counting grid cells per page.
        /// </summary>
        public bool IsGridView { get; set; }

        /// <summary>
        /// A new list of the external table's column names on each read, or null without a table.
        /// </summary>
        public List<string> ColumnNames
        {
            get
            {
                return GetColumns(ExternalData);
            }
        }

        private bool _isPrintColumnHeader;
        /// <summary>
        /// 是否打印列标题标志
        /// </summary>
        public bool IsPrintColumnHeader
        {
            get
            {
                return _isPrintColumnHeader;
            }
            set
            {
                if (_isPrintColumnHeader != value)
                {
                    _isPrintColumnHeader = value;
                    OnPropertyChanged("IsPrintColumnHeader");
                }
            }
        }

        /// <summary>
        /// 终端文本中列号
        /// </summary>
        public List<string> TerminalColumnNames
        {
            // Column names of the external table, built by TerminalGetColumns into the shared
            // static list; null without a table. The setter ignores its value.
            get
            {
                result = TerminalGetColumns(ExternalData);
                return result;
            }
            set
            {

            }
        }

        private static List<string> result = null;
        /// <summary>
        /// Creates a new list of the table's column names and stores it in the static field result
        /// before returning it. A null table returns null and leaves the field as it was.
        /// </summary>
        private static List<string> TerminalGetColumns(DataTable dt)
        {
            if (dt == null)
            {
                return null;
            }
            if (dt != null)
            {
                result = new List<string>(dt.Columns.Count);
            }

            if (result != null)
            {
                result.Clear();
                foreach (DataColumn column in dt.Columns)
                {
                    result.Add(column.ColumnName);
                }
            }
            return result;

        }

        private static List<string> GetColumns(DataTable dt)
        {
            if (dt == null)
            {
                return null;
            }
            List<string> result = new List<string>(dt.Columns.Count);
            foreach (DataColumn column in dt.Columns)
            {
                result.Add(column.ColumnName);
            }

            return result;
        }

        private bool _isReadOnly;
        public bool IsReadOnly
        {
            get
            {
                return _isReadOnly;
            }
            set
            {
                if (_isReadOnly != value)
                {
                    _isReadOnly = value;
                    OnPropertyChanged("IsReadOnly");
                }
            }
        }

        /// <summary>
        /// Raised by OnSizeChanged, the rendered-size setters and DocumentDirection. The
        /// constructors subscribe to it to refresh ContentBounds.
        /// </summary>
        public event EventHandler SizeChanged;

        public event EventHandler LayoutScaleChanged;

        private double _layoutScale = 1.0;
        /// <summary>
        /// Scale of the layout view. Every geometry property that multiplies by it is announced
        /// again on change, after LayoutScaleChanged has fired.
        /// </summary>
        public double LayoutScale
        {
            get
            {
                return _layoutScale;
            }
            set
            {
                if (_layoutScale != value)
                {
                    _layoutScale = value;
                    if (LayoutScaleChanged != null)
                    {
                        LayoutScaleChanged.Invoke(this, new EventArgs());
                    }
                    OnPropertyChanged("LayoutScale");
                    OnPropertyChanged("ShapeGeometry");
                    OnPropertyChanged("EditWidth");
                    OnPropertyChanged("EditHeight");
                    OnPropertyChanged("CornerMaskLength");
                    OnPropertyChanged("LeftTopCornerMaskThickness");
                    OnPropertyChanged("RightTopCornerMaskThickness");
                    OnPropertyChanged("LeftBottomCornerMaskThickness");
                    OnPropertyChanged("RightBottomCornerMaskThickness");
                }
            }
        }

        private double _scale = 1.0;
        /// <summary>
        /// User zoom; in Scale resize mode it multiplies BaseScale in ActualScale.
        /// </summary>
        public double Scale
        {
            get
            {
                return _scale;
            }
            set
            {
                if (_scale != value)
                {
                    _scale = value;
                    OnPropertyChanged("Scale");
                    OnPropertyChanged("ActualScale");
                }
            }
        }

        /// <summary>
        /// Per-unit pixel factor for Scale mode: 1 for pixel documents, otherwise what PixelUtil
        /// gives for one unit. Other modes use 1.
        /// </summary>
        public double BaseScale
        {
            get
            {
                switch (this.ResizeMode)
                {
                    case DocumentResizeMode.Scale:
                        {
                            //判断打印布局是否为像素单位
                            if (this.Model.Unit == DocumentSizeUnit.Pixel)
                            {
                                return 1;
                            }
                            else
                            {
                                return PixelUtil.ConvertToPixel(1);
                            }
                        }
                    default:
                        return 1;
                }
            }
        }

        public ICommand ScaleToBestSizeCommand
        {
            get
            {
                return new RelayCommand(ScaleToBestSize);
            }
        }

        /// <summary>
        /// Set by the view to fit the document. The command does nothing while it is null.
        /// </summary>
        public Action ScaleToBestSizeAction;

        private void ScaleToBestSize()
        {
            if (ScaleToBestSizeAction != null)
            {
                ScaleToBestSizeAction();
            }
        }

        public DocumentResizeMode ResizeMode { get; set; }

        /// <summary>
        /// In Scale mode this is BaseScale x Scale, so a pixel document at zoom 1 gives 1. Other
        /// modes use LayoutScale.
        /// </summary>
        public double ActualScale
        {
            get
            {
                switch (this.ResizeMode)
                {
                    case DocumentResizeMode.Scale:
                        {
                            return this.BaseScale * Scale;

                        }
                    default:
                        return LayoutScale;
                }
            }
        }

        /// <summary>
        /// Factor applied to font sizes when text is measured: 1 for pixel documents, otherwise the
        /// display factor FontSizeUtil provides.
        /// </summary>
        public double FontSizeDisplayScale
        {
            get
            {
                if (this.Model.Unit == DocumentSizeUnit.Pixel)
                {
                    return 1;
                }
                else
                {
                    return norlenex.Util.FontSizeUtil.GetDisplayFontSizeScale_PixelToMM();
                }
            }
        }

        /// <summary>
        /// Unsubscribes from the clipboard and disposes the element view models held by add and
        /// remove steps on both stacks. Then it clears both stacks and disposes the canvas
        /// elements. An element held by a record and also on the canvas is disposed twice, so
        /// element Dispose must tolerate repeated calls. Errors are logged, not thrown.
        /// </summary>
        public virtual void Dispose()
        {
            try
            {
                DocumentClipboard.Instance.PropertyChanged -= DocumentClipboardInstance_PropertyChanged;
                List<ObservableCollection<IOperation>> operationList = new List<ObservableCollection<IOperation>>
                {
                    _operations,
                    _canceledOperations
                };
                foreach (var opFunc in operationList)
                {
                    foreach (var op in opFunc)
                    {
                        if (op is UpdateCollectionOperation)
                        {
                            foreach (var item in (op as UpdateCollectionOperation).OldItems)
                            {
                                if (item is IDisposable)
                                {
                                    (item as IDisposable).Dispose();
                                }
                            }
                            foreach (var item in (op as UpdateCollectionOperation).NewItems)
                            {
                                if (item is IDisposable)
                                {
                                    (item as IDisposable).Dispose();
                                }
                            }
                        }
                    }
                }
                _operations.Clear();
                _canceledOperations.Clear();
                foreach (var element in Elements)
                {
                    element.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error: {ex}");
            }
        }

        /// <summary>
        /// One clipboard shared by all documents. It is virtual, so a subclass can supply its own.
        /// </summary>
        public virtual DocumentClipboard Clipboard
        {
            get { return DocumentClipboard.Instance; }
        }

        public ICommand CopyCommand
        {
            get
            {
                return new RelayCommand(Copy);
            }
        }

        /// <summary>
        /// Copies the selected elements' models, not their view models, in selection order.
        /// </summary>
        public void Copy()
        {
            var list = SelectedElements.ToList();
            if (list.Count == 0)
            {
                return;
            }
            var copyedObjects = list.Select(e => e.Model).ToList();
            Clipboard.Copy(copyedObjects);
        }

        /// <summary>
        /// Copy followed by Delete, so a cut is undone as a removal.
        /// </summary>
        public void Cut()
        {
            var list = SelectedElements.ToList();
            if (list.Count == 0)
            {
                return;
            }
            var copyedObjects = list.Select(e => e.Model).ToList();
            Clipboard.Copy(copyedObjects);
            Delete();
        }

        /// <summary>
        /// Needs at least two selected elements. The step goes straight to index 0 of Operations
        /// rather than through AddOperationRecord, so no trim runs for it.
        /// </summary>
        public void Combine()
        {
            var list = SelectedElements.ToList();
            if (list.Count <= 1)
            {
                return;
            }
            CombineOperation operation = new CombineOperation(CombinationViewModel.Combine(list));
            Operations.Insert(0, operation);
        }

        /// <summary>
        /// Each selected combination is split, with one record per combination. Its children are
        /// captured before Separate, so the operation receives them as they were.
        /// </summary>
        public void Separate()
        {
            foreach (var element in SelectedElements.ToList())
            {
                if (element is CombinationViewModel)
                {
                    CombinationViewModel parent = element as CombinationViewModel;
                    var items = parent.Elements.ToList();
                    parent.Separate();
                    SeparateOperation operation = new SeparateOperation(items);
                    Operations.Insert(0, operation);
                }
            }
        }

        public ICommand PasteCommand
        {
            get
            {
                return new RelayCommand(Paste);
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                return new RelayCommand(Delete);
            }
        }

        /// <summary>
        /// 是否可以粘贴
        /// </summary>
        public bool CanPaste
        {
            // False without a clipboard or with nothing copied; refreshed through the clipboard
            // handler.
            get
            {
                return Clipboard != null && Clipboard.HasCopyedObjects;
            }
        }

        public void Paste()
        {
            Paste(null);
        }

        /// <summary>
        /// Pastes deep copies of the clipboard models, made by XmlUtil.Copy, as new selected
        /// elements in one undo step. With a drop position, the group moves so its top-left corner
        /// lands there. Without one, each copy shifts right by 5% of the width, and a copy that
        /// would start past the right edge goes to Left 0 and moves down by that same step. The new
        /// spot is written back to the clipboard model, so each repeated paste moves further.
        /// </summary>
        protected virtual void OnPaste(List<DocumentElement> copyedObjects, Point? position)
        {
            if (copyedObjects != null)
            {
                //去掉选中元素
                foreach (var element in SelectedElements.ToList())
                {
                    element.IsSelected = false;
                }
                double vx = Width * 0.05;
                double vy = Height * 0.05;

                UpdateCollectionOperation operation = new UpdateCollectionOperation(this);

                // Example: copies at (10, 5) and (20, 8) dropped at (30, 30) give an offset of
                // (20, 25), so they land at (30, 30) and (40, 33).
                if (copyedObjects.Count >= 1 && position.HasValue)
                {
                    double x = copyedObjects.Min(item => item.Left);
                    double y = copyedObjects.Min(item => item.Top);
                    vx = position.Value.X - x;
                    vy = position.Value.Y - y;
                }
                foreach (var item in copyedObjects)
                {
                    DocumentElement copy = norlenex.Util.XmlUtil.Copy(item) as DocumentElement;
                    DocumentElementViewModel element = GetViewModel(copy);
                    // Copies without a size get the element type's default size.
                    if (element.Width <= 0 || element.Height <= 0)
                    {
                        var size = element.GetDefaultSize();
                        element.Width = size.Width;
                        element.Height = size.Height;
                    }
                    // Added through AddItem before positioning, so the element is loaded first.
                    // Selecting it then appends it to SelectedElements. The record is not
                    // executed.
                    AddItem(element);
                    element.IsSelected = true;
                    if (position.HasValue)
                    {
                        element.Left = item.Left + vx;
                        element.Top = item.Top + vy;
                    }
                    else
                    {
                        // Example: width 60, so the step is 3. An item at Left 50 moves to 53 and
                        // keeps its Top; one at Left 58 would reach 61, past 60, so it goes to
                        // Left 0 with its Top raised by 3.
                        element.Left = item.Left + vx;
                        if (element.Left > Width)
                        {
                            element.Left = 0;
                            element.Top = item.Top + vx;
                        }
                        else
                        {
                            element.Top = item.Top;
                        }
                        item.Left = element.Left;
                        item.Top = element.Top;
                    }
                    operation.NewItems.Add(element);
                }
                AddOperationRecord(operation);
            }
        }

        /// <summary>
        /// Nothing happens without a clipboard or without copied objects. The list from
        /// GetCopyedObjects goes to the overridable OnPaste.
        /// </summary>
        public virtual void Paste(Point? position)
        {
            if (Clipboard == null || !Clipboard.HasCopyedObjects)
            {
                return;
            }
            List<DocumentElement> copyedObjects = Clipboard.GetCopyedObjects();
            OnPaste(copyedObjects, position);
        }

        public bool HasElementSelected
        {
            get
            {
                return SelectedElements.Count > 0;
            }
        }

        /// <summary>
        /// 获得指定类型的ViewModel
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T First<T>() where T : DocumentElementViewModel
        {
            // Depth-first search over the canvas for the first element of type T, descending into
            // panels that expose First<T>.
            return First<T, DocumentElementViewModel>(Elements);
        }

        /// <summary>
        /// 获得指定类型的ViewModel
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TE"></typeparam>
        /// <param name="elements"></param>
        /// <returns></returns>
        public T First<T, TE>(IEnumerable<TE> elements) where T : DocumentElementViewModel where TE : DocumentElementViewModel
        {
            // Returns the first top-level match. Otherwise each nested panel is asked in order,
            // and its first non-null result is returned. The default is null when nothing matches.
            DocumentElementViewModel? target = null;
            foreach (var item in elements)
            {
                if (item is T typedItem)
                {
                    return typedItem;
                }
                else if (item is IElementsPanelViewModel)
                {
                    target = ((IElementsPanelViewModel)item).First<T>();
                    if (target != null)
                    {
                        return (T)target;
                    }
                }
            }
            return (T)(object)null;
        }

        /// <summary>
        /// 获得指定类型的ViewModel
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public int AmountImg<T>() where T : DocumentElementViewModel
        {
            // Counts top-level elements of type T; unlike First, it does not look inside panels.
            return AmountImg<T, DocumentElementViewModel>(Elements);
        }

        /// <summary>
        /// 获得指定类型的ViewModel
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TE"></typeparam>
        /// <param name="elements"></param>
        /// <returns></returns>
        public int AmountImg<T, TE>(IEnumerable<TE> elements) where T : DocumentElementViewModel where TE : DocumentElementViewModel
        {
            int amount = 0;
            foreach (var item in elements)
            {
                if (item is T)
                {
                    amount += 1;
                }
            }
            return amount;
        }


        public ICommand SetForegroundCommand
        {
            get
            {
                return new RelayCommand<object>(SetForeground);
            }
        }

        /// <summary>
        /// Takes a Color or a color string. A string without a leading # gets one, so ff0000 parses
        /// like #ff0000. Each selected element gets its own new brush. Any other argument type
        /// makes the cast throw.
        /// </summary>
        public void SetForeground(object color)
        {
            Avalonia.Media.Color solidColor;
            if (color is string)
            {
                solidColor = Avalonia.Media.Color.Parse((((color as string).StartsWith("#") ? string.Empty : "#") + color));
            }
            else
            {
                solidColor = (Avalonia.Media.Color)color;
            }
            foreach (var element in SelectedElements)
            {
                element.SetForeground(new SolidColorBrush() { Color = solidColor });
            }
        }

        public ICommand SetTextForegroundCommand
        {
            get
            {
                return new RelayCommand<Color>(SetTextForeground);
            }
        }

        public void SetTextForeground(Color color)
        {
            foreach (var element in SelectedElements)
            {
            }
        }

        private bool _isHideCarvingPath;
        public bool IsHideCarvingPath
        {
            get
            {
                return _isHideCarvingPath;
            }
            set
            {
                if (_isHideCarvingPath != value)
                {
                    _isHideCarvingPath = value;
                    OnPropertyChanged("IsHideCarvingPath");
                }
            }
        }

        /// <summary>
        /// Collects the carving outlines of all printable canvas elements as point lists.
        /// </summary>
        public virtual List<List<CarvingPoint>> GetCarvingPaths()
        {
            return GetCarvingPaths(Elements.ToList());
        }

        /// <summary>
        /// Walks the elements recursively. A printable element marked both IsCarvingPath and
        /// IsCarve is converted from its geometry at the enclosing panel's Left and Top plus its
        /// own plus PageMargin, with its size and rotation. Printable panels recurse with their own
        /// Left and Top as the offset. Example: a shape at (4, 6) in a panel at (10, 20) with
        /// margin 2 converts at (16, 28).
        /// </summary>
        private List<List<CarvingPoint>> GetCarvingPaths(List<DocumentElementViewModel> elements, double left = 0, double top = 0)
        {
            List<List<CarvingPoint>> points = new List<List<CarvingPoint>>();
            foreach (var element in elements)
            {
                if (element.IsPrint == true)
                {
                    if (element is ICarvingViewModel)
                    {
                        ICarvingViewModel ele = element as ICarvingViewModel;
                        if (ele.IsCarvingPath && element.IsCarve)
                        {
                            var geometry = ele.Geometry;
                            CarvingPathConverter converter = new CarvingPathConverter(left + element.Left + PageMargin, top + element.Top + PageMargin, element.Width, element.Height, element.RotateAngle);
                            var es = converter.ToCarvingPaths(geometry);
                            points.AddRange(es);
                        }
                    }
                    else if (element is ElementsPanelViewModel)
                    {
                        List<DocumentElementViewModel> items = ((ElementsPanelViewModel)element).Elements.ToList();
                        points.AddRange(GetCarvingPaths(items, element.Left, element.Top));
                    }
                }
            }
            return points;
        }


        public virtual bool IsAnyAngleRotateEnabled { get; protected set; }

        private List<DocumentShape>? _documentShapes;
        /// <summary>
        /// The four label outlines offered, cached per instance.
        /// </summary>
        public List<DocumentShape> DocumentShapes
        {
            get
            {
                if (_documentShapes == null)
                {
                    _documentShapes = new List<DocumentShape>() { DocumentShape.Rect, DocumentShape.RoundRect, DocumentShape.Ellipse, DocumentShape.Circle };
                }
                return _documentShapes;
            }
        }

        /// <summary>
        /// Stored in the model. A change also announces ShapeGeometry, which depends on it.
        /// </summary>
        public DocumentShape DocumentShape
        {
            get
            {
                return this.Model.DocumentShape;
            }
            set
            {
                if (this.Model.DocumentShape != value)
                {
                    this.Model.DocumentShape = value;
                    this.OnPropertyChanged("DocumentShape");
                    this.OnPropertyChanged("ShapeGeometry");
                }
            }
        }

        /// <summary>
        /// Number of label rows on the paper. A stored value below 1 is written back to the model
        /// as 1 when read. A change refreshes paper height and the edit area, and OnRowCountChanged
        /// raises a size change.
        /// </summary>
        public int RowCount
        {
            get
            {
                if (Model.RowCount <= 1)
                {
                    Model.RowCount = 1;
                }
                return Model.RowCount;
            }
            set
            {
                if (Model.RowCount != value)
                {
                    Model.RowCount = value;
                    OnPropertyChanged("RowCount");
                    OnPropertyChanged("PaperHeight");
                    OnPropertyChanged("IsRowColumnCombinationEnabled");
                    OnRowCountChanged();
                    OnPropertyChanged("EditHeight");
                    OnPropertyChanged("IsElementMirrorEnabled");
                    OnPropertyChanged("IsRowSpaceEnabled");
                }
            }
        }

        /// <summary>
        /// Row spacing matters only with more than one row; the column counterpart follows the same
        /// rule.
        /// </summary>
        public bool IsRowSpaceEnabled
        {
            get
            {
                return RowCount > 1;
            }
        }

        public bool IsColumnSpaceEnabled
        {
            get
            {
                return ColumnCount > 1;
            }
        }

        protected virtual void OnRowCountChanged()
        {
            OnSizeChanged();
        }

        /// <summary>
        /// Grid cell currently being handled; ActualPageIndex combines it with RowIndex and
        /// PageNumber.
        /// </summary>
        private int _columnIndex;
        public int ColumnIndex
        {
            get
            {
                return _columnIndex;
            }
            set
            {
                if (_columnIndex != value)
                {
                    _columnIndex = value;
                    OnPropertyChanged("ColumnIndex");
                }
            }
        }

        private int _rowIndex;
        public int RowIndex
        {
            get
            {
                return _rowIndex;
            }
            set
            {
                if (_rowIndex != value)
                {
                    _rowIndex = value;
                    OnPropertyChanged("RowIndex");
                }
            }
        }

        /// <summary>
        /// Column counterpart of RowCount, with the same write-back of values below 1.
        /// </summary>
        public int ColumnCount
        {
            get
            {
                if (Model.ColumnCount <= 1)
                {
                    Model.ColumnCount = 1;
                }
                return Model.ColumnCount;
            }
            set
            {
                if (Model.ColumnCount != value)
                {
                    Model.ColumnCount = value;
                    OnPropertyChanged("ColumnCount");
                    OnPropertyChanged("PaperWidth");
                    OnPropertyChanged("IsRowColumnCombinationEnabled");
                    OnColumnCountChanged();
                    OnPropertyChanged("EditWidth");
                    OnPropertyChanged("IsElementMirrorEnabled");
                    OnPropertyChanged("IsColumnSpaceEnabled");
                }
            }
        }

        protected virtual void OnColumnCountChanged()
        {
            OnSizeChanged();
        }

        /// <summary>
        /// Row spacing times LayoutScale, for drawing.
        /// </summary>
        public double RenderRowSpace
        {
            get
            {
                return RowSpace * LayoutScale;
            }
        }

        public double RenderColumnSpace
        {
            get
            {
                return ColumnSpace * LayoutScale;
            }
        }

        public double RowSpace
        {
            get
            {
                return Model.RowSpace;
            }
            set
            {
                if (Model.RowSpace != value)
                {
                    Model.RowSpace = value;
                    OnPropertyChanged("RowSpace");
                    OnPropertyChanged("RenderRowSpace");
                    OnRowSpaceChanged();
                    OnPropertyChanged("PaperHeight");
                    OnPropertyChanged("EditHeight");
                }
            }
        }

        /// <summary>
        /// Spacing affects the size only when more than one row is edited. With SameRowsAndColumns
        /// or SameColumns, EditRowCount is 1 and nothing is raised.
        /// </summary>
        protected virtual void OnRowSpaceChanged()
        {
            if (EditRowCount > 1)
            {
                OnSizeChanged();
            }
        }

        public double ColumnSpace
        {
            get
            {
                return Model.ColumnSpace;
            }
            set
            {
                if (Model.ColumnSpace != value)
                {
                    Model.ColumnSpace = value;
                    OnPropertyChanged("ColumnSpace");
                    OnPropertyChanged("RenderColumnSpace");
                    OnColumnSpaceChanged();
                    OnPropertyChanged("PaperWidth");
                    OnPropertyChanged("EditWidth");
                }
            }
        }

        /// <summary>
        /// Column counterpart: with SameRowsAndColumns or SameRows, EditColumnCount is 1 and no
        /// size change is raised.
        /// </summary>
        protected virtual void OnColumnSpaceChanged()
        {
            if (EditColumnCount > 1)
            {
                OnSizeChanged();
            }
        }

        private double _minEditWidth;
        /// <summary>
        /// Stored here only; this class does not announce it to anything else.
        /// </summary>
        public double MinEditWidth
        {
            get
            {
                return _minEditWidth;
            }
            set
            {
                if (_minEditWidth != value)
                {
                    _minEditWidth = value;
                    OnPropertyChanged("MinEditWidth");
                }
            }
        }

        /// <summary>
        /// Bounds for automatic sizing in UpdateLayout: width and height stay within 5 and 1000,
        /// and an empty canvas takes 50 in each automatic direction.
        /// </summary>
        public virtual double MinAutoWidth
        {
            get
            {
                return 5;
            }
        }

        public virtual double MaxAutoWidth
        {
            get
            {
                return 1000;
            }
        }

        public virtual double MinAutoHeight
        {
            get
            {
                return 5;
            }
        }

        public virtual double MaxAutoHeight
        {
            get
            {
                return 1000;
            }
        }

        public virtual double DefaultAutoWidth
        {
            get
            {
                return 50;
            }
        }

        public virtual double DefaultAutoHeight
        {
            get
            {
                return 50;
            }
        }

        /// <summary>
        /// Turning auto width on fits the document to its elements at once. Elements implementing
        /// IIsAutoWidthChanged are told about the change in either direction.
        /// </summary>
        public bool IsAutoWidth
        {
            get
            {
                return Model.IsAutoWidth;
            }
            set
            {
                if (Model.IsAutoWidth != value)
                {
                    Model.IsAutoWidth = value;
                    OnPropertyChanged("IsAutoWidth");
                    OnIsAutoWidthChanged();
                    if (Model.IsAutoWidth)
                    {
                        UpdateLayout();
                    }
                }
            }
        }

        private static List<bool> _isAutoWidths = new List<bool>() { true, false };
        public List<bool> IsAutoWidths
        {
            get
            {
                return _isAutoWidths;
            }
        }

        /// <summary>
        /// Turning auto height on fits the document to its elements at once; turning it off keeps
        /// the current height.
        /// </summary>
        public bool IsAutoHeight
        {
            get
            {
                return Model.IsAutoHeight;
            }
            set
            {
                if (Model.IsAutoHeight != value)
                {
                    Model.IsAutoHeight = value;
                    OnPropertyChanged("IsAutoHeight");
                    if (Model.IsAutoHeight)
                    {
                        UpdateLayout();
                    }
                }
            }
        }

        /// <summary>
        /// One margin for all four sides by default. ContentMargin, BorderMargin and the layout
        /// follow it. OnPageMarginChanged receives the old and new values after the layout refresh.
        /// </summary>
        public virtual double PageMargin
        {
            get
            {
                return Model.PageMargin;
            }
            set
            {
                var oldValue = Model.PageMargin;
                if (Model.PageMargin != value)
                {
                    Model.PageMargin = value;
                    OnPropertyChanged("PageMargin");
                    OnPropertyChanged("ContentMargin");
                    OnPropertyChanged("BorderMargin");
                    UpdateLayout();
                    OnPageMarginChanged(oldValue, Model.PageMargin);
                }
            }
        }

        /// <summary>
        /// When direction is enabled and vertical, the four margins turn a quarter: the bottom
        /// margin becomes the left, left becomes top, top becomes right and right becomes bottom.
        /// In this class all four are PageMargin, so only overrides make a difference.
        /// </summary>
        public virtual Thickness ContentMargin
        {
            get
            {
                if (IsDocumentDirectionEnabled && DocumentDirection == DocumentDirection.Vertical)
                {
                    return new Thickness(GetContentMarginBottom(), GetContentMarginLeft(), GetContentMarginTop(), GetContentMarginRight());
                }
                else
                {
                    return new Thickness(GetContentMarginLeft(), GetContentMarginTop(), GetContentMarginRight(), GetContentMarginBottom());
                }
            }
        }

        /// <summary>
        /// Same as ContentMargin unless overridden.
        /// </summary>
        public virtual Thickness BorderMargin
        {
            get
            {
                return ContentMargin;
            }
        }

        /// <summary>
        /// No padding in this class; OnContentBorderChange announces it again for overrides.
        /// </summary>
        public virtual Thickness RecommendPadding
        {
            get
            {
                return new Thickness(0);
            }
        }

        /// <summary>
        /// With auto width or height, fits the document to the elements' extent. It takes the
        /// farthest right and bottom ActualRect edges, counting negatives as 0, and adds the
        /// content margins. The origin stays fixed, so elements left of or above 0 do not widen the
        /// document. Results stay within the MinAuto and MaxAuto bounds, or take the default for an
        /// empty canvas. Content notifications are raised in every case.
        /// </summary>
        public virtual void UpdateLayout()
        {
            if (IsAutoHeight || IsAutoWidth)
            {
                double minLeft = double.MaxValue;
                double maxRight = 0;
                double minTop = double.MaxValue;
                double maxBottom = 0;
                foreach (var element in Elements.ToList())
                {
                    var actualRect = element.ActualRect;
                    if (actualRect.Right > maxRight)
                    {
                        maxRight = actualRect.Right;
                    }
                    if (actualRect.Bottom > maxBottom)
                    {
                        maxBottom = actualRect.Bottom;
                    }
                    if (actualRect.Left < minLeft)
                    {
                        minLeft = actualRect.Left;
                    }
                    if (actualRect.Top < minTop)
                    {
                        minTop = actualRect.Top;
                    }
                }
                if (minLeft < 0)
                {
                    minLeft = 0;
                }
                if (maxRight < 0)
                {
                    maxRight = 0;
                }
                if (minTop < 0)
                {
                    minTop = 0;
                }
                if (maxBottom < 0)
                {
                    maxBottom = 0;
                }
                // Example: a rightmost edge at 40 with margins 2 and 2 gives a width of 44; an
                // edge at 0.5 gives 4.5, which the minimum raises to 5.
                var newWidth = this.ContentMargin.Left + maxRight + this.ContentMargin.Right;
                var newHeight = this.ContentMargin.Top + maxBottom + this.ContentMargin.Bottom;
                // A vertical document lies turned on the canvas (its RenderWidth is its Height), so
                // its width follows the elements' extent down the canvas and its height across.
                if (DocumentDirection == DocumentDirection.Vertical)
                {
                    (newWidth, newHeight) = (newHeight, newWidth);
                }

                if (IsAutoWidth)
                {
                    if (Elements.Count == 0)
                    {
                        Width = DefaultAutoWidth;
                    }
                    else
                    {
                        if (newWidth < MinAutoWidth)
                        {
                            newWidth = MinAutoWidth;
                        }
                        if (newWidth > MaxAutoWidth)
                        {
                            newWidth = MaxAutoWidth;
                        }
                        Width = newWidth;
                    }
                }
                if (IsAutoHeight)
                {
                    if (Elements.Count == 0)
                    {
                        Height = DefaultAutoHeight;
                    }
                    else
                    {
                        if (newHeight < MinAutoHeight)
                        {
                            newHeight = MinAutoHeight;
                        }
                        if (newHeight > MaxAutoHeight)
                        {
                            newHeight = MaxAutoHeight;
                        }
                        Height = newHeight;
                    }
                }
                OnPropertyChanged("RenderWidth");
                OnPropertyChanged("RenderHeight");
                OnPropertyChanged("EditWidth");
                OnPropertyChanged("EditHeight");
            }
            OnPropertyChanged("ContentBounds");
            OnPropertyChanged("ContentMargin");
            OnPropertyChanged("BorderMargin");
            OnPropertyChanged("VisualContentHeight");
            OnPropertyChanged("VisualContentWidth");
        }

        /// <summary>
        /// A change starts the size-change chain. PaperWidth, EditWidth and EditHeight depend on
        /// it; both Edit values are announced because a vertical document swaps which model side is
        /// drawn wide.
        /// </summary>
        public virtual double Width
        {
            get
            {
                return Model.Width;
            }
            set
            {
                if (Width != value)
                {
                    Model.Width = value;
                    OnPropertyChanged("Width");
                    OnSizeChanged();
                    OnPropertyChanged("PaperWidth");
                    OnPropertyChanged("EditWidth");
                    OnPropertyChanged("EditHeight");
                }
            }
        }

        /// <summary>
        /// Announces the geometry and margin properties that follow the size and raises
        /// SizeChanged, which also refreshes ContentBounds through the constructors' handler.
        /// </summary>
        protected virtual void OnSizeChanged()
        {
            OnPropertyChanged("ShapeGeometry");
            if (SizeChanged != null)
            {
                SizeChanged(this, new EventArgs());
            }
            OnPropertyChanged("MirrorCenterX");
            OnPropertyChanged("MirrorCenterY");
            OnPropertyChanged("ContentBounds");
            OnPropertyChanged("ContentMargin");
            OnPropertyChanged("BorderMargin");
        }

        public virtual double Height
        {
            get
            {
                return Model.Height;
            }
            set
            {
                if (Model.Height != value)
                {
                    Model.Height = value;
                    OnPropertyChanged("Height");
                    OnSizeChanged();
                    OnPropertyChanged("PaperHeight");
                    OnPropertyChanged("EditWidth");
                    OnPropertyChanged("EditHeight");
                }
            }
        }

        /// <summary>
        /// Full sheet width: all label columns at rendered width, the gaps between them and the
        /// side margins. Example: 3 columns of 20 with spacing 2 and margins of 1 each give 60 + 4
        /// + 2 = 66.
        /// </summary>
        public virtual double ActualWidth
        {
            get
            {
                return ColumnCount * RenderWidth + ((ColumnCount - 1) * ColumnSpace) + MarginLeft + MarginRight;
            }
        }

        /// <summary>
        /// Same sum for rows. MarginTop and MarginBottom always read as 0, so only rows and spacing
        /// count.
        /// </summary>
        public virtual double ActualHeight
        {
            get
            {
                return RowCount * RenderHeight + ((RowCount - 1) * RowSpace) + MarginTop + MarginBottom;
            }
        }

        /// <summary>
        /// Width as drawn: the model Width for horizontal documents and the model Height for
        /// vertical ones, so a 50 x 20 vertical label renders 20 wide. The setter writes the
        /// matching model side.
        /// </summary>
        public virtual double RenderWidth
        {
            get
            {
                switch (DocumentDirection)
                {
                    case DocumentDirection.Horizontal:
                        return this.Width;
                    case DocumentDirection.Vertical:
                        return this.Height;
                    default:
                        break;
                }
                return this.Width;
            }
            set
            {
                if (RenderWidth != value)
                {
                    switch (DocumentDirection)
                    {
                        case DocumentDirection.Horizontal:
                            this.Width = value;
                            break;
                        case DocumentDirection.Vertical:
                            this.Height = value;
                            break;
                        default:
                            break;
                    }
                    OnPropertyChanged("RenderWidth");
                    OnPropertyChanged("EditWidth");
                    RaiseSizeChangedEvent();
                }
            }
        }

        /// <summary>
        /// Height as drawn: the other model side, so the 50 x 20 vertical label renders 50 high.
        /// </summary>
        public virtual double RenderHeight
        {
            get
            {
                switch (DocumentDirection)
                {
                    case DocumentDirection.Horizontal:
                        return this.Height;
                    case DocumentDirection.Vertical:
                        return this.Width;
                    default:
                        break;
                }
                return this.Height;
            }
            set
            {
                if (RenderHeight != value)
                {
                    switch (DocumentDirection)
                    {
                        case DocumentDirection.Horizontal:
                            this.Height = value;
                            break;
                        case DocumentDirection.Vertical:
                            this.Width = value;
                            break;
                        default:
                            break;
                    }
                    OnPropertyChanged("RenderHeight");
                    OnPropertyChanged("EditHeight");
                    RaiseSizeChangedEvent();
                }
            }
        }

        /// <summary>
        /// Raises SizeChanged only; the rendered-size setters announce their own properties.
        /// </summary>
        protected virtual void RaiseSizeChangedEvent()
        {
            if (SizeChanged != null)
            {
                SizeChanged(this, new EventArgs());
            }
        }

        public MirrorType MirrorType
        {
            get
            {
                return Model.MirrorType;
            }
            set
            {
                if (Model.MirrorType != value)
                {
                    Model.MirrorType = value;
                    OnPropertyChanged("IsElementMirrorEnabled");
                    OnPropertyChanged("MirrorType");
                }
            }
        }

        private static List<DocumentDirection> _documentDirections = new List<DocumentDirection> { DocumentDirection.Horizontal, DocumentDirection.Vertical };
        public List<DocumentDirection> DocumentDirections
        {
            get
            {
                return _documentDirections;
            }
        }

        /// <summary>
        /// Switching direction swaps which model side is drawn wide. OnDocumentDirectionChanged
        /// refits the layout before the direction itself is announced.
        /// </summary>
        public DocumentDirection DocumentDirection
        {
            get
            {
                return Model.DocumentDirection;
            }
            set
            {
                if (Model.DocumentDirection != value)
                {
                    Model.DocumentDirection = value;
                    OnDocumentDirectionChanged();
                    OnPropertyChanged("DocumentDirection");
                    OnPropertyChanged("IsVertical");
                    OnPropertyChanged("IsHorizontal");
                    OnPropertyChanged("ShapeGeometry");
                    if (SizeChanged != null)
                    {
                        SizeChanged(this, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Boolean view of DocumentDirection for binding; setting false chooses the other
        /// direction, as IsHorizontal does.
        /// </summary>
        public bool IsVertical
        {
            get { return DocumentDirection == DocumentDirection.Vertical; }
            set
            {
                if (value)
                {
                    DocumentDirection = DocumentDirection.Vertical;
                }
                else
                {
                    DocumentDirection = DocumentDirection.Horizontal;
                }
            }
        }

        public bool IsHorizontal
        {
            get { return DocumentDirection == DocumentDirection.Horizontal; }
            set
            {
                if (value)
                {
                    DocumentDirection = DocumentDirection.Horizontal;
                }
                else
                {
                    DocumentDirection = DocumentDirection.Vertical;
                }
            }
        }

        /// <summary>
        /// Refits automatic sizes to the swapped rendered sides, then announces everything that
        /// depends on them.
        /// </summary>
        protected virtual void OnDocumentDirectionChanged()
        {
            UpdateLayout();
            OnPropertyChanged("RenderWidth");
            OnPropertyChanged("RenderHeight");
            OnPropertyChanged("EditWidth");
            OnPropertyChanged("EditHeight");
            OnPropertyChanged("ContentBounds");
        }

        /// <summary>
        /// Feature switches, all off in this class; subclasses override them to turn features on.
        /// </summary>
        public virtual bool IsDocumentDirectionEnabled
        {
            get { return false; }
        }

        public virtual bool IsMutilColorEnabled
        {
            get { return false; }
        }

        public virtual bool IsAutoWidthEnabled
        {
            get { return false; }
        }

        public virtual bool IsAutoHeightEnabled
        {
            get { return false; }
        }

        public virtual bool IsCarvingEnabled
        {
            get { return false; }
        }

        public virtual bool IsContentMarginEnabled
        {
            get { return false; }
        }

        public virtual bool IsShowContentBounds
        {
            get { return IsContentMarginEnabled; }
        }

        /// <summary>
        /// Rectangle inside the page margin on every side, at rendered size, with negative extents
        /// clamped to 0. Example: 50 x 20 with margin 2 gives (2, 2, 46, 16). It uses PageMargin,
        /// not ContentMargin.
        /// </summary>
        public virtual Avalonia.Media.Geometry ContentBounds
        {
            get
            {
                double left = PageMargin;
                double top = PageMargin;
                double right = RenderWidth - PageMargin;
                double bottom = RenderHeight - PageMargin;
                double width = right - left;
                double height = bottom - top;
                if (width < 0)
                {
                    width = 0;
                }
                if (height < 0)
                {
                    height = 0;
                }
                return new Avalonia.Media.RectangleGeometry()
                {
                    Rect = new Rect(left, top, width, height),
                };
            }
        }

        /// <summary>
        /// Union of the elements' DisplayRects, or null for an empty canvas.
        /// </summary>
        public virtual Rect? ElementsBounds
        {
            get
            {
                if (Elements == null || Elements.Count == 0)
                {
                    return null;
                }
                var els = Elements.ToList();
                var left = els.First().DisplayRect.Left;
                var top = els.First().DisplayRect.Top;
                var right = els.First().DisplayRect.Right;
                var bottom = els.First().DisplayRect.Bottom;
                foreach (var item in els)
                {
                    if (item.DisplayRect.Left < left)
                    {
                        left = item.DisplayRect.Left;
                    }
                    if (item.DisplayRect.Top < top)
                    {
                        top = item.DisplayRect.Top;
                    }
                    if (item.DisplayRect.Right > right)
                    {
                        right = item.DisplayRect.Right;
                    }
                    if (item.DisplayRect.Bottom > bottom)
                    {
                        bottom = item.DisplayRect.Bottom;
                    }
                }
                return new Rect(left, top, right - left, bottom - top);
            }
        }

        /// <summary>
        /// Asks every top-level element to redo its layout, then asks the view to redraw.
        /// </summary>
        public void ForceUpdateLayout()
        {
            foreach (Norlenex.Document.Views.ViewModels.DocumentElementViewModel element in Elements)
            {
                element.ForceUpdateLayout();
            }
            RaiseVisualChangedEvent();
        }

        /// <summary>
        /// Paper margin beside the label columns; it is part of PaperWidth, ActualWidth and
        /// GridWidth.
        /// </summary>
        public double MarginLeft
        {
            get
            {
                return Model.MarginLeft;
            }
            set
            {
                if (Model.MarginLeft != value)
                {
                    Model.MarginLeft = value;
                    OnPropertyChanged("MarginLeft");
                    OnPropertyChanged("PaperWidth");
                }
            }
        }

        /// <summary>
        /// Always reads as 0, whatever the model holds, so it never enters PaperHeight,
        /// ActualHeight or GridHeight; the setter still stores the value. MarginBottom behaves the
        /// same.
        /// </summary>
        public double MarginTop
        {
            get
            {
                return 0;
            }
            set
            {
                if (Model.MarginTop != value)
                {
                    Model.MarginTop = value;
                    OnPropertyChanged("MarginTop");
                    OnPropertyChanged("PaperHeight");
                }
            }
        }

        public double MarginRight
        {
            get
            {
                return Model.MarginRight;
            }
            set
            {
                if (Model.MarginRight != value)
                {
                    Model.MarginRight = value;
                    OnPropertyChanged("MarginRight");
                    OnPropertyChanged("PaperWidth");
                }
            }
        }

        public double MarginBottom
        {
            get
            {
                return 0;
            }
            set
            {
                if (Model.MarginBottom != value)
                {
                    Model.MarginBottom = value;
                    OnPropertyChanged("MarginBottom");
                    OnPropertyChanged("PaperHeight");
                }
            }
        }

        /// <summary>
        /// Unlike ActualWidth, this uses the model Width rather than RenderWidth, so the two differ
        /// for a vertical document.
        /// </summary>
        public double PaperWidth
        {
            get
            {
                return Width * ColumnCount + ColumnSpace * (ColumnCount - 1) + MarginLeft + MarginRight;
            }
        }

        public double PaperHeight
        {
            get
            {
                return Height * RowCount + RowSpace * (RowCount - 1) + MarginTop + MarginBottom;
            }
        }

        /// <summary>
        /// Each side defaults to PageMargin. Overrides feed ContentMargin, the content area used
        /// for clamping, and the grid canvas size.
        /// </summary>
        public virtual double GetContentMarginTop()
        {
            return PageMargin;
        }

        public virtual double GetContentMarginRight()
        {
            return PageMargin;
        }

        public virtual double GetContentMarginBottom()
        {
            return PageMargin;
        }

        public virtual double GetContentMarginLeft()
        {
            return PageMargin;
        }

        /// <summary>
        /// Lets each element prepare for saving, then raises PreviewSave.
        /// </summary>
        public virtual void Save(LabelSaveType labelSaveType= LabelSaveType.DocFileSaveToLocal)
        {
            foreach (var element in Elements.ToList())
            {
                element.OnSave();
            }
            if (PreviewSave != null)
            {
                PreviewSave(this, new EventArgs());
            }
        }

        public event EventHandler PreviewSave;

        public virtual bool IsMultiDashLineStyleEnabled
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// In print view the edit width and height are rounded to whole numbers.
        /// </summary>
        private bool _isPrintView;
        public bool IsPrintView
        {
            get
            {
                return _isPrintView;
            }
            set
            {
                if (_isPrintView != value)
                {
                    _isPrintView = value;
                    OnPropertyChanged("IsPrintView");
                }
            }
        }

        private bool _isPreview;
        public bool IsPreview
        {
            get
            {
                return _isPreview;
            }
            set
            {
                if (_isPreview != value)
                {
                    _isPreview = value;
                    OnPropertyChanged("IsPreview");
                }
            }
        }

        /// <summary>
        /// Built anew on each read from the shape, the rendered size and LayoutScale.
        /// </summary>
        public Avalonia.Media.Geometry ShapeGeometry
        {
            get
            {
                return GetShapeGeometry();
            }
        }

        /// <summary>
        /// Outline of one label, scaled: a rectangle, a rectangle with corners of radius 2
        /// (scaled), an ellipse filling the box, or a circle of the shorter side centred in it. An
        /// unknown shape gives null.
        /// </summary>
        protected Avalonia.Media.Geometry GetShapeGeometry()
        {
            Avalonia.Media.Geometry geometry;
            switch (DocumentShape)
            {
                case DocumentShape.Rect:
                    {
                        geometry = new Avalonia.Media.RectangleGeometry(new Rect(0, 0, RenderWidth * LayoutScale, RenderHeight * LayoutScale));
                    }
                    break;
                case DocumentShape.RoundRect:
                    {
                        geometry = new Avalonia.Media.RectangleGeometry(new Rect(0, 0, RenderWidth * LayoutScale, RenderHeight * LayoutScale), 2.0 * LayoutScale, 2.0 * LayoutScale);
                    }
                    break;
                case DocumentShape.Ellipse:
                    {
                        geometry = new Avalonia.Media.EllipseGeometry(new Rect(0, 0, RenderWidth * LayoutScale, RenderHeight * LayoutScale));
                    }
                    break;
                case DocumentShape.Circle:
                    {
                        // Example: 50 x 20 at scale 2 gives a circle of diameter 40 at (30, 0).
                        double diam = Math.Min(RenderWidth, RenderHeight);
                        double x = (RenderWidth - diam) / 2.0;
                        double y = (RenderHeight - diam) / 2.0;
                        geometry = new Avalonia.Media.EllipseGeometry(new Rect(x * LayoutScale, y * LayoutScale, diam * LayoutScale, diam * LayoutScale));
                    }
                    break;
                default:
                    return null;
            }
            return geometry;
        }

        /// <summary>
        /// ActualWidth times LayoutScale; GridHeight is the row counterpart.
        /// </summary>
        public double GridWidth
        {
            get
            {
                return (ColumnCount * RenderWidth + ((ColumnCount - 1) * ColumnSpace) + MarginLeft + MarginRight) * LayoutScale;
            }
        }

        public double GridHeight
        {
            get
            {
                return (RowCount * RenderHeight + ((RowCount - 1) * RowSpace) + MarginTop + MarginBottom) * LayoutScale;
            }
        }

        private static List<RowColumnCombination> _rowColumnCombinations = new List<RowColumnCombination>
        {
            RowColumnCombination.SameRowsAndColumns,
            RowColumnCombination.DifferentRowsAndColumns,
            RowColumnCombination.SameRows,
            RowColumnCombination.SameColumns
        };

        public List<RowColumnCombination> RowColumnCombinations
        {
            get
            {
                return _rowColumnCombinations;
            }
        }

        /// <summary>
        /// Decides which grid cells are edited separately and how many records a page holds,
        /// through the edit and actual counts below.
        /// </summary>
        public RowColumnCombination RowColumnCombination
        {
            get
            {
                return Model.RowColumnCombination;
            }
            set
            {
                if (Model.RowColumnCombination != value)
                {
                    Model.RowColumnCombination = value;
                    OnRowColumnCombinationChanged();
                    OnPropertyChanged("RowColumnCombination");
                    OnSizeChanged();
                    OnPropertyChanged("IsElementMirrorEnabled");
                }
            }
        }

        public virtual void OnRowColumnCombinationChanged()
        {
            OnPropertyChanged("EditWidth");
            OnPropertyChanged("EditHeight");
        }

        public bool IsRowColumnCombinationEnabled
        {
            get
            {
                return RowCount > 1 || ColumnCount > 1;
            }
        }

        /// <summary>
        /// 1 for SameRowsAndColumns and SameColumns, RowCount for the other two combinations.
        /// </summary>
        public int EditRowCount
        {
            get
            {
                return (RowColumnCombination == RowColumnCombination.SameRowsAndColumns || RowColumnCombination == RowColumnCombination.SameColumns) ? 1 : RowCount;
            }
        }

        /// <summary>
        /// 1 for SameRowsAndColumns and SameRows, ColumnCount otherwise.
        /// </summary>
        public int EditColumnCount
        {
            get
            {
                return (RowColumnCombination == RowColumnCombination.SameRowsAndColumns || RowColumnCombination == RowColumnCombination.SameRows) ? 1 : ColumnCount;
            }
        }

        /// <summary>
        /// 1 for DifferentRowsAndColumns and SameRows, RowCount otherwise. For each combination,
        /// exactly one of EditRowCount and ActualRowCount is 1 and the other is RowCount; the same
        /// holds for columns. Example: a 2 x 3 grid with SameRowsAndColumns edits one cell and
        /// packs 6 records per page.
        /// </summary>
        public int ActualRowCount
        {
            get
            {
                return (RowColumnCombination == RowColumnCombination.DifferentRowsAndColumns || RowColumnCombination == RowColumnCombination.SameRows) ? 1 : RowCount;
            }
        }

        /// <summary>
        /// 1 for DifferentRowsAndColumns and SameColumns, ColumnCount otherwise.
        /// </summary>
        public int ActualColumnCount
        {
            get
            {
                return (RowColumnCombination == RowColumnCombination.DifferentRowsAndColumns || RowColumnCombination == RowColumnCombination.SameColumns) ? 1 : ColumnCount;
            }
        }

        /// <summary>
        /// Scaled width of the editable block: EditColumnCount labels plus the gaps between them.
        /// It is rounded to a whole number in print view. Example: 2 columns of 20 with spacing 2
        /// at scale 3 give (40 + 2) x 3 = 126.
        /// </summary>
        public double EditWidth
        {
            get
            {
                double editWidth = (EditColumnCount * RenderWidth + ((EditColumnCount - 1) * ColumnSpace)) * LayoutScale;

                if (IsPrintView)
                {
                    editWidth = Math.Round(editWidth, 0, MidpointRounding.AwayFromZero);
                }
                return editWidth;
            }
        }

        public double EditHeight
        {
            get
            {
                double height = (EditRowCount * RenderHeight + ((EditRowCount - 1) * RowSpace)) * LayoutScale;

                if (IsPrintView)
                {
                    height = Math.Round(height, 0, MidpointRounding.AwayFromZero);
                }
                return height;
            }
        }

        /// <summary>
        /// One figure per edited cell, stepped by rendered size plus spacing, all scaled: cell (r,
        /// c) starts at c(RenderWidth + ColumnSpace) across and r(RenderHeight + RowSpace) down.
        /// </summary>
        public virtual Avalonia.Media.Geometry GetActualShapeGeometry()
        {
            Avalonia.Media.PathGeometry pathGeometry = new Avalonia.Media.PathGeometry();
            for (int r = 0; r < EditRowCount; r++)
            {
                for (int c = 0; c < EditColumnCount; c++)
                {
                    double x = c * (RenderWidth + ColumnSpace) * LayoutScale;
                    double y = r * (RenderHeight + RowSpace) * LayoutScale;
                    pathGeometry.Figures.Add(GetPathFigure(x, y));
                }
            }
            return pathGeometry;
        }

        protected Avalonia.Media.PathFigure GetPathFigure(double x, double y)
        {
            switch (DocumentShape)
            {
                case DocumentShape.Rect:
                    {
                        return GetRectFigure(x, y);
                    }
                case DocumentShape.RoundRect:
                    {
                        return GetRoundRectFigure(x, y);
                    }
                case DocumentShape.Ellipse:
                    {
                        return GetEllipseFigure(x, y);
                    }
                case DocumentShape.Circle:
                    {
                        return GetCircleFigure(x, y);
                    }
                default:
                    return GetRectFigure(x, y);
            }
        }

        protected virtual Avalonia.Media.PathFigure GetRectFigure(double x, double y)
        {
            double w = RenderWidth * LayoutScale;
            double h = RenderHeight * LayoutScale;
            Avalonia.Media.PathFigure figure = new Avalonia.Media.PathFigure
            {
                IsClosed = true,
                StartPoint = new Avalonia.Point(x, y)
            };
            figure.Segments.Add(new Avalonia.Media.LineSegment { Point = new Avalonia.Point(x + w, y) });
            figure.Segments.Add(new Avalonia.Media.LineSegment { Point = new Avalonia.Point(x + w, y + h) });
            figure.Segments.Add(new Avalonia.Media.LineSegment { Point = new Avalonia.Point(x, y + h) });
            return figure;
        }

        /// <summary>
        /// Starts on the top edge just before the top-right corner and runs clockwise, alternating
        /// quarter arcs of radius 2 (scaled) with straight sides.
        /// </summary>
        protected virtual Avalonia.Media.PathFigure GetRoundRectFigure(double x, double y)
        {
            double w = RenderWidth * LayoutScale;
            double h = RenderHeight * LayoutScale;
            double r = 2.0 * LayoutScale;
            Avalonia.Media.PathFigure figure = new Avalonia.Media.PathFigure
            {
                IsClosed = true,
                StartPoint = new Avalonia.Point(x + w - r, y)
            };
            figure.Segments.Add(new Avalonia.Media.ArcSegment { Point = new Avalonia.Point(x + w, y + r), IsLargeArc = false, SweepDirection = Avalonia.Media.SweepDirection.Clockwise, Size = new Avalonia.Size(r, r) });
            figure.Segments.Add(new Avalonia.Media.LineSegment { Point = new Avalonia.Point(x + w, y + h - r) });
            figure.Segments.Add(new Avalonia.Media.ArcSegment { Point = new Avalonia.Point(x + w - r, y + h), IsLargeArc = false, SweepDirection = Avalonia.Media.SweepDirection.Clockwise, Size = new Avalonia.Size(r, r) });
            figure.Segments.Add(new Avalonia.Media.LineSegment { Point = new Avalonia.Point(x + r, y + h) });
            figure.Segments.Add(new Avalonia.Media.ArcSegment { Point = new Avalonia.Point(x, y + h - r), IsLargeArc = false, SweepDirection = Avalonia.Media.SweepDirection.Clockwise, Size = new Avalonia.Size(r, r) });
            figure.Segments.Add(new Avalonia.Media.LineSegment { Point = new Avalonia.Point(x, y + r) });
            figure.Segments.Add(new Avalonia.Media.ArcSegment { Point = new Avalonia.Point(x + r, y), IsLargeArc = false, SweepDirection = Avalonia.Media.SweepDirection.Clockwise, Size = new Avalonia.Size(r, r) });
            return figure;
        }
        /// <summary>
        /// Two clockwise half arcs, from the left middle point to the right middle point and back.
        /// </summary>
        protected virtual Avalonia.Media.PathFigure GetEllipseFigure(double x, double y)
        {
            double w = RenderWidth * LayoutScale;
            double h = RenderHeight * LayoutScale;
            Avalonia.Media.PathFigure figure = new Avalonia.Media.PathFigure { IsClosed = true, StartPoint = new Avalonia.Point(x, y + h / 2.0) };
            figure.Segments.Add(new Avalonia.Media.ArcSegment { Point = new Avalonia.Point(x + w, y + h / 2.0), Size = new Avalonia.Size(Width / 2.0, Height / 2.0), SweepDirection = Avalonia.Media.SweepDirection.Clockwise });
            figure.Segments.Add(new Avalonia.Media.ArcSegment { Point = new Avalonia.Point(x, y + h / 2.0), Size = new Avalonia.Size(Width / 2.0, Height / 2.0), SweepDirection = Avalonia.Media.SweepDirection.Clockwise });
            return figure;
        }
        /// <summary>
        /// Circle of the shorter rendered side, centred, drawn as two half arcs from the top middle
        /// through the bottom middle. Example: 50 x 20 at scale 1 gives radius 10, start (25, 0)
        /// and bottom point (25, 20).
        /// </summary>
        protected virtual Avalonia.Media.PathFigure GetCircleFigure(double x, double y)
        {
            double diam = Math.Min(RenderWidth, RenderHeight);
            double r = diam * LayoutScale / 2.0;
            double px = x + LayoutScale * (RenderWidth - diam) / 2.0 + r;
            double py = y + LayoutScale * (RenderHeight - diam) / 2.0;
            Avalonia.Media.PathFigure figure = new Avalonia.Media.PathFigure { IsClosed = true, StartPoint = new Avalonia.Point(px, py) };
            figure.Segments.Add(new Avalonia.Media.ArcSegment { Point = new Avalonia.Point(px, py + r * 2.0), Size = new Avalonia.Size(r, r), SweepDirection = Avalonia.Media.SweepDirection.Clockwise });
            figure.Segments.Add(new Avalonia.Media.ArcSegment { Point = new Avalonia.Point(px, py), Size = new Avalonia.Size(r, r), SweepDirection = Avalonia.Media.SweepDirection.Clockwise });
            return figure;
        }

        protected Avalonia.Media.Imaging.Bitmap? _backgroundImage;
        /// <summary>
        /// Decoded from the model's Base64 text on first read and cached. Setting it replaces only
        /// the cached bitmap, not the model text.
        /// </summary>
        public virtual Avalonia.Media.Imaging.Bitmap? BackgroundImage
        {
            get
            {
                if (_backgroundImage == null && !string.IsNullOrWhiteSpace(Model.BackgroundImageBase64))
                {
                    _backgroundImage = norlenex.util.ImageUtil.FromBase64(Model.BackgroundImageBase64);
                }
                return _backgroundImage;
            }
            set
            {
                _backgroundImage = value;
                OnPropertyChanged("BackgroundImage");
            }
        }

        /// <summary>
        /// Cable labels carry a tail whose direction and length move the mirror centre, so both
        /// centre properties are announced again.
        /// </summary>
        public bool IsCable
        {
            get
            {
                return Model.IsCable;
            }
            set
            {
                if (Model.IsCable != value)
                {
                    Model.IsCable = value;
                    OnPropertyChanged("IsCable");
                    OnPropertyChanged("MirrorCenterX");
                    OnPropertyChanged("MirrorCenterY");
                }
            }
        }

        /// <summary>
        /// Same centre refresh as IsCable; TailLength does the same.
        /// </summary>
        public TailDirection TailDirection
        {
            get
            {
                return Model.TailDirection;
            }
            set
            {
                if (Model.TailDirection != value)
                {
                    Model.TailDirection = value;
                    OnPropertyChanged("TailDirection");
                    OnPropertyChanged("MirrorCenterX");
                    OnPropertyChanged("MirrorCenterY");
                }
            }
        }

        private static List<TailDirection> _tailDirectons = new List<TailDirection> { TailDirection.Up, TailDirection.Down, TailDirection.Left, TailDirection.Right };
        public List<TailDirection> TailDirections
        {
            get
            {
                return _tailDirectons;
            }
        }

        private static List<MirrorType> _mirrorTypes = new List<MirrorType> { MirrorType.None, MirrorType.UpDown, MirrorType.LeftRight };
        public List<MirrorType> MirrorTypes
        {
            get
            {
                return _mirrorTypes;
            }
        }

        public double TailLength
        {
            get
            {
                return Model.TailLength;
            }
            set
            {
                if (Model.TailLength != value)
                {
                    Model.TailLength = value;
                    OnPropertyChanged("TailLength");
                    OnPropertyChanged("MirrorCenterX");
                    OnPropertyChanged("MirrorCenterY");
                }
            }
        }

        /// <summary>
        /// Tail length, or 0 when it is not shorter than the side it runs along: the width for left
        /// or right tails, the height for up or down tails. Example: width 40 with a 12 tail to the
        /// left gives 12; a tail of 40 gives 0.
        /// </summary>
        public double ActualTailLength
        {
            get
            {
                if (TailDirection == TailDirection.Left || TailDirection == TailDirection.Right)
                {
                    if (TailLength >= Width)
                    {
                        return 0;
                    }
                }
                if (TailDirection == TailDirection.Up || TailDirection == TailDirection.Down)
                {
                    if (TailLength >= Height)
                    {
                        return 0;
                    }
                }
                return TailLength;
            }
        }

        public virtual bool IsElementMirrorEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Horizontal mirror centre, scaled. For a cable with a right tail it is the middle of the
        /// part without the tail; for a left tail that middle is shifted by the tail length.
        /// Example: width 40, a left tail of 10 and scale 2 give 10 + 30 x 2 / 2 = 40.
        /// </summary>
        public virtual double MirrorCenterX
        {
            get
            {
                if (IsCable)
                {
                    if (TailDirection == TailDirection.Left)
                    {
                        return ActualTailLength + (RenderWidth - ActualTailLength) * LayoutScale / 2.0;
                    }
                    if (TailDirection == TailDirection.Right)
                    {
                        return (RenderWidth - ActualTailLength) * LayoutScale / 2.0;
                    }
                }
                return RenderWidth * LayoutScale / 2.0;
            }
        }

        /// <summary>
        /// Vertical counterpart of MirrorCenterX, using up and down tails and RenderHeight.
        /// </summary>
        public virtual double MirrorCenterY
        {
            get
            {
                if (IsCable)
                {
                    if (TailDirection == TailDirection.Up)
                    {
                        return ActualTailLength + (RenderHeight - ActualTailLength) * LayoutScale / 2.0;
                    }
                    if (TailDirection == TailDirection.Down)
                    {
                        return (RenderHeight - ActualTailLength) * LayoutScale / 2.0;
                    }
                }
                return RenderHeight * LayoutScale / 2.0;
            }
        }

        private bool _isInvertColor;
        public virtual bool IsInvertColor
        {
            get
            {
                return _isInvertColor;
            }
            set
            {
                if (_isInvertColor != value)
                {
                    _isInvertColor = value;
                    OnPropertyChanged("IsInvertColor");
                    RaiseVisualChangedEvent();
                }
            }
        }

        /// <summary>
        /// Tells the view to redraw. It is raised for element visual changes, page moves, colour
        /// inversion and ForceUpdateLayout.
        /// </summary>
        public event EventHandler DocumentVisualChanged;

        public void RaiseVisualChangedEvent()
        {
            if (DocumentVisualChanged != null)
            {
                DocumentVisualChanged(this, new EventArgs());
            }
        }

        private bool _isVerticalMirror;
        public bool IsVerticalMirror
        {
            get
            {
                return _isVerticalMirror;
            }
            set
            {
                if (_isVerticalMirror != value)
                {
                    _isVerticalMirror = value;
                    OnPropertyChanged("IsVerticalMirror");
                }
            }
        }

        public virtual bool IsShowCornerMask
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Corner marks are 12 long, 0.5 thick and 5 in from the edges, all times LayoutScale. Each
        /// Thickness draws only the two sides that meet at its corner.
        /// </summary>
        public virtual double CornerMaskLength
        {
            get
            {
                return 12 * LayoutScale;
            }
        }

        public virtual double CornerMaskThickness
        {
            get
            {
                return 0.5 * LayoutScale;
            }
        }

        public virtual Thickness LeftTopCornerMaskThickness
        {
            get
            {
                return new Thickness(CornerMaskThickness, CornerMaskThickness, 0, 0);
            }
        }

        public virtual Thickness RightTopCornerMaskThickness
        {
            get
            {
                return new Thickness(0, CornerMaskThickness, CornerMaskThickness, 0);
            }
        }

        public virtual Thickness LeftBottomCornerMaskThickness
        {
            get
            {
                return new Thickness(CornerMaskThickness, 0, 0, CornerMaskThickness);
            }
        }

        public virtual Thickness RightBottomCornerMaskThickness
        {
            get
            {
                return new Thickness(0, 0, CornerMaskThickness, CornerMaskThickness);
            }
        }

        public virtual Thickness LeftTopCornerMaskMargin
        {
            get
            {
                return new Thickness(5 * LayoutScale, 5 * LayoutScale, 0, 0);
            }
        }

        public virtual Thickness RightTopCornerMaskMargin
        {
            get
            {
                return new Thickness(0, 5 * LayoutScale, 5 * LayoutScale, 0);
            }
        }

        public virtual Thickness LeftBottomCornerMaskMargin
        {
            get
            {
                return new Thickness(5 * LayoutScale, 0, 0, 5 * LayoutScale);
            }
        }

        public virtual Thickness RightBottomCornerMaskMargin
        {
            get
            {
                return new Thickness(0, 0, 5 * LayoutScale, 5 * LayoutScale);
            }
        }

        /// <summary>
        /// Runs Dispose when the object is collected, which can be a second call after an explicit
        /// Dispose.
        /// </summary>
        ~DocumentViewModel()
        {
            Dispose();
        }

        /// <summary>
        /// 是否为异型件
        /// </summary>
        /// <returns></returns>
        public bool GetIsTubeSeriersJudge()
        {
            // Reads a bool property named IsTubeMarkingSeries from the runtime type by reflection;
            // a class named ParagraphViewModel counts as true without the lookup. Every other
            // concrete type this runs on must declare the property, since GetProperty otherwise
            // returns null.
            var cs = this.GetType();
            if (cs.Name == "ParagraphViewModel")
            {
                return true;
            }
            object value = cs.GetProperty("IsTubeMarkingSeries").GetValue(this, null);
            if (value.GetType() == typeof(bool))
            {
                return (bool)value;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 是否为网口TF980S系列打印机
        /// </summary>
        /// <returns></returns>
        public bool GetIsUsbNetTF980SSeriersJudge()
        {
            // Same reflection pattern and the same ParagraphViewModel rule, reading the series
            // property named below.
            var cs = this.GetType();
            if (cs.Name == "ParagraphViewModel")
            {
                return true;
            }
            object value = cs.GetProperty("IsUsbNetTF980Series").GetValue(this, null);
            if (value.GetType() == typeof(bool))
            {
                return (bool)value;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Tells each element that implements IIsAutoWidthChanged the new auto-width state,
        /// iterating a snapshot taken with ToList.
        /// </summary>
        protected virtual void OnIsAutoWidthChanged()
        {
            var elements = Elements.Where(x => x is IIsAutoWidthChanged).ToList();
            foreach (var item in elements)
            {
                (item as IIsAutoWidthChanged)!.OnIsAutoWidthChanged(IsAutoWidth);
            }
        }

        /// <summary>
        /// Hook after a margin change and the layout refresh; empty in this class.
        /// </summary>
        protected virtual void OnPageMarginChanged(double oldValue, double newValue)
        {

        }
        /// <summary>
        /// 关掉变量占位符时，需要检查其他变量的可用值
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        /// <returns></returns>
        public virtual bool CanChangeDataBindingType(DataBindingType oldValue, DataBindingType newValue)
        {
            // The base class allows every binding type change; overrides may refuse one.
            return true;
        }

        /// <summary>
        /// 设置内容边框
        /// </summary>
        /// <param name="contentBorder"></param>
        public void SetContentBorder(Norlenex.Document.Views.Documents.ContentBorder contentBorder)
        {
            // The document keeps the border (null takes it off); its view model draws it.
            Model.ContentBorder = contentBorder;
            // Assigning ContentBorder moves its change subscription and refreshes the layout and
            // margins through OnContentBorderChange.
            ContentBorder = contentBorder == null ? null : new ContentBorderViewModel(contentBorder, this);
        }

        /// <summary>
        /// Cell value for a zero-based record and a column name. Returns null when there is no
        /// table, no column name, no such column, or the index is at or past the row count.
        /// Example: 3 rows with index 3 give null.
        /// </summary>
        public virtual object? GetExternalDataBindingValue(int pageIndex, string columnName)
        {
            if (this.ExternalData != null && columnName != null && this.ExternalData.Rows.Count > pageIndex && this.ExternalData.Columns.Contains(columnName))
            {
                return this.ExternalData.Rows[pageIndex][columnName];
            }
            return null;
        }

        /// <summary>
        /// Whole column as strings in row order; null, not an empty list, when the table or column
        /// is missing.
        /// </summary>
        public virtual object? GetExternalDataBindingClumValues(string columnName)
        {
            List<string> values = new List<string>();
            if (this.ExternalData != null && columnName != null && this.ExternalData.Columns.Contains(columnName))
            {
                for (int count = 0; count < this.ExternalData.Rows.Count; count++)
                {
                    values.Add(this.ExternalData.Rows[count][columnName].ToString());
                }
                return values;
            }
            return null;
        }

        /// <summary>
        /// The setter re-announces and refits even when the same view model is set again. The old
        /// instance is unsubscribed first, so its changes no longer reach this document.
        /// </summary>
        public ContentBorderViewModel? ContentBorder
        {
            get
            {
                return _contentBorder;
            }
            set
            {
                if (_contentBorder != null)
                {
                    _contentBorder.PropertyChanged -= OnContentBorderPropertyChanged;
                }

                _contentBorder = value;
                if (_contentBorder != null)
                {
                    _contentBorder.PropertyChanged += OnContentBorderPropertyChanged;
                }

                OnPropertyChanged(nameof(ContentBorder));
                OnContentBorderChange();
            }
        }

        private ContentBorderViewModel? _contentBorder;

        /// <summary>
        /// 内容九宫格衬边
        /// </summary>
        public Thickness ContentBorderNinePatchPadding => ContentBorderBinding.GetNinePatchPadding(ContentBorder);

        public Avalonia.Media.Imaging.Bitmap ContentBorderOriginalBitmap => ContentBorderBinding.GetOriginalBitmap(ContentBorder);

        /// <summary>
        /// Only padding and bitmap changes, or a null name meaning all properties, affect the
        /// nine-patch bindings.
        /// </summary>
        private void OnContentBorderPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName is nameof(ContentBorderViewModel.NinePatchPadding) or nameof(ContentBorderViewModel.OriginalBitmap) or null)
            {
                OnPropertyChanged(nameof(ContentBorderNinePatchPadding));
                OnPropertyChanged(nameof(ContentBorderOriginalBitmap));
            }
        }

        /// <summary>
        /// A new border can change the recommended padding and margins, so the layout is refitted
        /// before they are announced.
        /// </summary>
        protected virtual void OnContentBorderChange()
        {
            UpdateLayout();

            OnPropertyChanged(nameof(RecommendPadding));
            OnPropertyChanged(nameof(ContentMargin));
            OnPropertyChanged(nameof(BorderMargin));
            OnPropertyChanged(nameof(ContentBounds));

            OnPropertyChanged(nameof(ContentBorderNinePatchPadding));
            OnPropertyChanged(nameof(ContentBorderOriginalBitmap));
        }

        #region 网格视图下的内容画布
        /// <summary>
        /// 画布视觉缩放
        /// </summary>
        /// <returns></returns>
        protected virtual double GetVisualScale()
        {
            // Fixed at 8 in this class; the content canvas width and height multiply by it.
            // Example: EditWidth 100 with content margins of 2 on both sides gives 8 x 96 = 768.
            return visualScale;
        }

        private double visualScale = 8;

        /// <summary>
        /// 网格视图下的内容画布-宽度
        /// </summary>
        public double VisualContentWidth => GetVisualScale() * (EditWidth - GetContentMarginRight() - GetContentMarginLeft());

        /// <summary>
        /// 网格视图下的内容画布-高度
        /// </summary>
        public double VisualContentHeight => GetVisualScale() * (EditHeight - GetContentMarginBottom() - GetContentMarginTop());

        #endregion

        public ICommand OpenLocalImageCommand
        {
            get
            {
                return new RelayCommand(OpenLocalImage);
            }
        }
        /// <summary>
        /// 打开本地图片
        /// </summary>
        public virtual void OpenLocalImage()
        {
            
        }

        /// <summary>
        /// The base class returns the given source unchanged.
        /// </summary>
        public virtual string DownloadImage(string? source)
        {
            return source;
        }

        public void addElementToast(object item)
        {

        }
    }
}
