/*
 * Holds the elements currently selected in a document editor and presents them to bindings as one
 * editable object. Each aggregate property reads the value the selected items share, or a fallback
 * when they disagree, and its setter writes the new value to every eligible item. Every write
 * snapshots an item's values with GetCurrentValues before changing it, pairs that snapshot with
 * the values after the change, and passes the batch to the owning document's AddOperationRecord as
 * one undoable step. Alignment and distribution commands work out a target edge from the
 * selection, the content area, or the column and row grid, and move only unlocked items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Utils.MVVM;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows;
using System.Linq.Expressions;
using Norlenex.Documents.ViewModels.Operations;
using System.Collections.Specialized;
using Utils;

namespace Norlenex.Documents.ViewModels
{
    /// <summary>
    /// 当前选中的项
    /// </summary>
    public class SelectedElementsViewModel : ObservableCollection<DocumentElementViewModel>
    {
        /// <summary>
        /// Backing field for OwnerDocument; the Owner property reads the same reference.
        /// </summary>
        private DocumentViewModel documentViewModel;
        /// <summary>
        /// Fallback returned by the FontSize getter when the selection has no text elements or
        /// their sizes differ.
        /// </summary>
        private const double _defaultFontSize = 12d;
        /// <summary>
        /// Setting OwnerDocument here already raises its change notices. The handler subscribes to
        /// this collection's own CollectionChanged, so every later add or remove keeps the per-item
        /// geometry listeners and SelectedRect up to date.
        /// </summary>
        public SelectedElementsViewModel(DocumentViewModel ownerDocument)
        {
            OwnerDocument = ownerDocument;
            this.CollectionChanged += SelectedElementsViewModel_CollectionChanged;
        }

        #region OwnerDocument

        public DocumentViewModel OwnerDocument
        {
            get { return this.documentViewModel; }
            // Only a different document triggers notices. "Owner" is raised because Owner returns
            // this same value. EditCommand, IsAnyAngleRotateEnabled and FontSizes are raised
            // because their values come from, or depend on, the owning document.
            protected set
            {
                if (object.Equals(this.documentViewModel, value))
                    return;
                this.documentViewModel = value;
                OnPropertyChanged("Owner");

                OnPropertyChanged("EditCommand");
                OnPropertyChanged("IsAnyAngleRotateEnabled");
                OnPropertyChanged("FontSizes");
                OnPropertyChanged("OwnerDocument");
            }
        }
        #endregion

        /// <summary>
        /// Any change to the selection can move its bounding box, so SelectedRect is re-announced
        /// first. New items get Item_PropertyChanged attached and removed items have it detached,
        /// which lets geometry edits on an item refresh SelectedRect while it stays selected.
        /// </summary>
        void SelectedElementsViewModel_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.OnPropertyChanged(() => SelectedRect);

            if (e.NewItems != null)
            {
                // Each added element is cast to INotifyPropertyChanged. The foreach performs this
                // cast on every element.
                foreach (INotifyPropertyChanged item in e.NewItems)
                {
                    if (item != null)
                    {
                        // Detaching before attaching means an item added twice, or re-added, holds
                        // a single subscription, so one item edit raises one SelectedRect notice.
                        item.PropertyChanged -= Item_PropertyChanged;
                        item.PropertyChanged += Item_PropertyChanged;
                    }
                }
            }
            if (e.OldItems != null)
            {
                foreach (INotifyPropertyChanged item in e.OldItems)
                {
                    if (item != null)
                    {
                        item.PropertyChanged -= Item_PropertyChanged;
                    }
                }
            }
        }

        public void OnResizeCompleted()
        {
        }

        /// <summary>
        /// Only size, position and rotation affect the bounding box shown for the selection, so
        /// only those property names re-raise SelectedRect. Other item property changes are ignored
        /// here.
        /// </summary>
        void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Width":
                case "Height":
                case "Left":
                case "Top":
                case "RotateAngle":
                    this.OnPropertyChanged(() => SelectedRect);
                    break;
            }
        }

        /// <summary>
        /// Raises every selected item's ZIndex by one. Each item's before and after values go into
        /// one operation list, so a single undo restores every item's previous Z order.
        /// </summary>
        public void LayerUp()
        {
            UpdatePropertysOperationList list = new UpdatePropertysOperationList();
            // The loop runs over a List copy of the selection rather than over the collection
            // itself.
            foreach (var item in this.ToList())
            {
                // The snapshot must be taken before ZIndex changes, because AddOperationRecord
                // reads the current values again to form the after-state.
                var oldValues = item.GetCurrentValues();
                item.ZIndex++;
                AddOperationRecord(list, item, oldValues);
            }
            this.Owner.AddOperationRecord(list);
        }

        /// <summary>
        /// Flattens the selection into text elements. A selected TextElementViewModel is taken
        /// directly, and a selected container that implements ITextElementViewModelCollection
        /// contributes the text elements it reports. Non-text items add nothing, so the text-style
        /// properties below act only on this flattened list.
        /// </summary>
        protected List<TextElementViewModel> GetTextElements()
        {
            List<TextElementViewModel> textItems = new List<TextElementViewModel>();
            foreach (var item in this.Items)
            {
                if (item is TextElementViewModel)
                    textItems.Add(item as TextElementViewModel);
                else if (item is ITextElementViewModelCollection)
                    textItems.AddRange((item as ITextElementViewModelCollection).GetTextElementViewModels());
            }
            return textItems;
        }

        /// <summary>
        /// Same object as OwnerDocument. Operation batches are submitted through this property.
        /// </summary>
        public DocumentViewModel Owner
        {
            get { return this.OwnerDocument; }
        }

        /// <summary>
        /// Mirror of LayerUp. Every selected item's ZIndex drops by one inside one undo batch.
        /// </summary>
        public void LayerDown()
        {
            UpdatePropertysOperationList list = new UpdatePropertysOperationList();
            foreach (var item in this.ToList())
            {
                var oldValues = item.GetCurrentValues();
                item.ZIndex--;
                AddOperationRecord(list, item, oldValues);
            }
            this.Owner.AddOperationRecord(list);
        }

        /// <summary>
        /// 设置Z轴索引值
        /// </summary>
        public void SetZindex(int index)
        {
            // Assigns the same ZIndex to every selected item, including locked ones, and records
            // one undo batch for all of them.
            UpdatePropertysOperationList list = new UpdatePropertysOperationList();
            foreach (var item in this.ToList())
            {
                var oldValues = item.GetCurrentValues();
                item.ZIndex = index;
                AddOperationRecord(list, item, oldValues);
            }
            this.Owner.AddOperationRecord(list);
        }

        #region Width

        /// <summary>
        /// The shared Width of the selection. It returns null when the selection is empty or any
        /// two items differ. For example, widths 40 and 40 give 40, while widths 40 and 50 give
        /// null, which a bound editor can show as a mixed value.
        /// </summary>
        public double? Width
        {
            get
            {
                if (this.Count > 0)
                {
                    var d = this[0].Width;

                    for (int i = 1; i < this.Count; i++)
                    {
                        if (d != this[i].Width)
                        {
                            return null;
                        }
                    }
                    return d;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Assigning the value that is already common does nothing. A null value records
                // nothing but still raises the change notices, so the UI re-reads the aggregate.
                if (Width == value)
                    return;
                if (value.HasValue)
                {
                    UpdatePropertysOperationList list = new UpdatePropertysOperationList();
                    foreach (var item in this.ToList())
                    {
                        // Items whose CanUpdateWidth is false keep their width and get no entry in
                        // the undo batch.
                        if (item.CanUpdateWidth)
                        {
                            var oldValues = item.GetCurrentValues();
                            item.Width = value.Value;
                            AddOperationRecord(list, item, oldValues);
                        }
                    }
                    this.Owner.AddOperationRecord(list);
                }
                this.OnPropertyChanged(() => Width);
                this.OnPropertyChanged("Width");
            }
        }

        /// <summary>
        /// True for an empty selection and true when items disagree. It is false only when every
        /// selected item reports false. For example, [false, false] gives false and [false, true]
        /// gives true. The Height setter still checks each item individually.
        /// </summary>
        public bool CanUpdateHeight
        {
            get
            {
                if (this.Count > 0)
                {
                    var list = this.Items.ToList();
                    var d = list[0].CanUpdateHeight;
                    for (int i = 1; i < list.Count; i++)
                    {
                        if (d != list[i].CanUpdateHeight)
                        {
                            return true;
                        }
                    }
                    return d;
                }
                return true;
            }
        }
        /// <summary>
        /// Same rule as CanUpdateHeight, applied to CanUpdateWidth: false only when every selected
        /// item says false, true when empty or mixed.
        /// </summary>
        public bool CanUpdateWidth
        {
            get
            {
                if (this.Count > 0)
                {
                    var list = this.Items.ToList();
                    var d = list[0].CanUpdateWidth;
                    for (int i = 1; i < list.Count; i++)
                    {
                        if (d != list[i].CanUpdateWidth)
                        {
                            return true;
                        }
                    }
                    return d;
                }
                return true;
            }
        }
        #endregion

        #region Height

        /// <summary>
        /// The shared Height, or null when the selection is empty or the heights differ. It is read
        /// the same way as Width.
        /// </summary>
        public double? Height
        {
            get
            {
                if (this.Count > 0)
                {
                    var d = this[0].Height;

                    for (int i = 1; i < this.Count; i++)
                    {
                        if (d != this[i].Height)
                        {
                            return null;
                        }
                    }
                    return d;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Equal values return early. Only a non-null value writes and records anything,
                // and only to items whose CanUpdateHeight is true.
                if (Height == value)
                    return;
                if (value.HasValue)
                {
                    UpdatePropertysOperationList list = new UpdatePropertysOperationList();
                    foreach (var item in this.ToList())
                    {
                        if (item.CanUpdateHeight)
                        {
                            var oldValues = item.GetCurrentValues();
                            item.Height = value.Value;
                            AddOperationRecord(list, item, oldValues);
                        }
                    }
                    this.Owner.AddOperationRecord(list);
                }
                this.OnPropertyChanged(() => Height);
                this.OnPropertyChanged("Height");
            }
        }
        #endregion

        #region Canvas.Left

        /// <summary>
        /// The shared Left coordinate of the selection, or null when empty or mixed. Setting it
        /// places every item at the same Left.
        /// </summary>
        public double? Left
        {
            get
            {
                if (this.Count > 0)
                {
                    var d = this[0].Left;

                    for (int i = 1; i < this.Count; i++)
                    {
                        if (d != this[i].Left)
                        {
                            return null;
                        }
                    }
                    return d;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Unlike Width and Height, Left is written to every selected item. Neither
                // IsLocked nor any CanUpdate flag is checked here.
                if (Left == value)
                    return;
                if (value.HasValue)
                {
                    UpdatePropertysOperationList list = new UpdatePropertysOperationList();
                    foreach (var item in this.ToList())
                    {
                        var oldValues = item.GetCurrentValues();
                        item.Left = value.Value;
                        AddOperationRecord(list, item, oldValues);
                    }
                    this.Owner.AddOperationRecord(list);
                }
                this.OnPropertyChanged(() => Left);
                this.OnPropertyChanged("Left");
            }
        }
        #endregion

        #region Canvas.Top

        /// <summary>
        /// The shared Top coordinate, or null when empty or mixed. The setter writes Top to every
        /// selected item and records one undo batch.
        /// </summary>
        public double? Top
        {
            get
            {
                if (this.Count > 0)
                {
                    var d = this[0].Top;

                    for (int i = 1; i < this.Count; i++)
                    {
                        if (d != this[i].Top)
                        {
                            return null;
                        }
                    }
                    return d;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (Top == value)
                    return;
                if (value.HasValue)
                {
                    UpdatePropertysOperationList list = new UpdatePropertysOperationList();
                    foreach (var item in this.ToList())
                    {
                        var oldValues = item.GetCurrentValues();
                        item.Top = value.Value;
                        AddOperationRecord(list, item, oldValues);
                    }
                    this.Owner.AddOperationRecord(list);
                }
                this.OnPropertyChanged(() => Top);
                this.OnPropertyChanged("Top");
            }
        }
        #endregion

        #region 旋转角度

        /// <summary>
        /// The shared rotation angle, or null when empty or mixed. Setting a value rotates every
        /// selected item to that absolute angle in one undo batch.
        /// </summary>
        public double? RotateAngle
        {
            get
            {
                if (this.Count > 0)
                {
                    var d = this[0].RotateAngle;

                    for (int i = 1; i < this.Count; i++)
                    {
                        if (d != this[i].RotateAngle)
                        {
                            return null;
                        }
                    }
                    return d;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (RotateAngle == value)
                    return;
                if (value.HasValue)
                {
                    UpdatePropertysOperationList list = new UpdatePropertysOperationList();
                    foreach (var item in this.ToList())
                    {
                        var oldValues = item.GetCurrentValues();
                        item.RotateAngle = value.Value;
                        AddOperationRecord(list, item, oldValues);
                    }
                    this.Owner.AddOperationRecord(list);
                }
                this.OnPropertyChanged(() => RotateAngle);
                this.OnPropertyChanged("RotateAngle");
            }
        }
        #endregion

        #region 字体大小

        /// <summary>
        /// The shared font size of the flattened text elements. It returns _defaultFontSize (12)
        /// both when no text element is selected and when sizes differ. For example, sizes 10 and
        /// 14 read as 12.
        /// </summary>
        public double FontSize
        {
            get
            {
                var list = GetTextElements();
                if (list.Count > 0)
                {
                    var d = list[0].FontSize;

                    for (int i = 1; i < list.Count; i++)
                    {
                        if (d != list[i].FontSize)
                        {
                            return _defaultFontSize;
                        }
                    }
                    return d;
                }
                else
                {
                    return _defaultFontSize;
                }
            }
            set
            {
                // The getter reports 12 for mixed sizes, so a plain equality test would block
                // setting 12 on a 10/14 selection. The extra All check lets that write through. It
                // returns early only when every text element already has the value. With no text
                // elements, All is true and setting 12 returns at once.
                if (FontSize == value && GetTextElements().All(t => t.FontSize == value))
                    return;
                var list = GetTextElements();
                var operationList = new UpdatePropertysOperationList();
                foreach (var item in list)
                {
                    var old = item.GetCurrentValues();
                    item.FontSize = value;
                    this.AddOperationRecord(operationList, item, old);
                }
                this.Owner.AddOperationRecord(operationList);
                this.OnPropertyChanged(() => FontSize);
                // EditCommand is re-raised because its getter builds a new command object on each
                // read.
                this.OnPropertyChanged("EditCommand");
                this.OnPropertyChanged("FontSize");
            }
        }
        #endregion

        #region 字体

        /// <summary>
        /// The shared FontFamily of the text elements, compared through ToString, so two distinct
        /// instances with the same family text count as equal. Returns null when empty or mixed.
        /// </summary>
        public FontFamily FontFamily
        {
            get
            {
                var list = GetTextElements();
                if (list.Count > 0)
                {
                    var d = list[0].FontFamily;
                    for (int i = 1; i < list.Count; i++)
                    {
                        if (d.ToString() != list[i].FontFamily.ToString())
                        {
                            return null;
                        }
                    }
                    return d;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // The early return uses object.Equals on the current aggregate. A mixed selection
                // reads as null, so assigning any non-null family always proceeds and sets it on
                // every text element.
                if (object.Equals(FontFamily, value))
                    return;
                var list = GetTextElements();
                var operationList = new UpdatePropertysOperationList();
                foreach (var item in list)
                {
                    var old = item.GetCurrentValues();
                    item.FontFamily = value;
                    this.AddOperationRecord(operationList, item, old);
                }
                this.Owner.AddOperationRecord(operationList);
                this.OnPropertyChanged(() => FontFamily);
                this.OnPropertyChanged("FontFamily");
            }
        }
        #endregion

        #region 是否锁定

        /// <summary>
        /// Mixed and empty selections both read as false rather than null. For example, one locked
        /// and one unlocked item shows as unlocked, and toggling through Edit-style negation would
        /// lock both.
        /// </summary>
        public bool? IsLocked
        {
            get
            {
                var list = this.ToList();
                if (list.Count > 0)
                {
                    var d = list[0].IsLocked;
                    // The loop bound uses this.Count while indexing the copied list. Both have the
                    // same length here.
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (d != list[i].IsLocked)
                        {
                            return false;
                        }
                    }
                    return d;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                // Non-null values are written to every selected item, not only text elements.
                // Locking is recorded in the undo batch like any other property.
                if (IsLocked == value)
                    return;
                if (value.HasValue)
                {
                    var list = this.ToList();
                    var operationList = new UpdatePropertysOperationList();
                    foreach (var item in list)
                    {
                        var old = item.GetCurrentValues();
                        item.IsLocked = value.Value;
                        this.AddOperationRecord(operationList, item, old);
                    }
                    this.Owner.AddOperationRecord(operationList);
                }
                this.OnPropertyChanged(() => IsLocked);
                this.OnPropertyChanged("IsLocked");
            }
        }
        #endregion

        #region 是否打印

        /// <summary>
        /// Unlike IsLocked, mixed and empty selections read as true here. For example, one
        /// printable and one non-printable item shows as printable.
        /// </summary>
        public bool? IsPrint
        {
            get
            {
                var list = this.ToList();
                if (list.Count > 0)
                {
                    var d = list[0].IsPrint;
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (d != list[i].IsPrint)
                        {
                            return true;
                        }
                    }
                    return d;
                }
                else
                {
                    return true;
                }
            }
            set
            {
                // A non-null value sets IsPrint on all selected items in one undo batch. A null
                // value only re-raises the notices.
                if (IsPrint == value)
                    return;
                if (value.HasValue)
                {
                    var list = this.ToList();
                    var operationList = new UpdatePropertysOperationList();
                    foreach (var item in list)
                    {
                        var old = item.GetCurrentValues();
                        item.IsPrint = value.Value;
                        this.AddOperationRecord(operationList, item, old);
                    }
                    this.Owner.AddOperationRecord(operationList);
                }
                this.OnPropertyChanged(() => IsPrint);
                this.OnPropertyChanged("IsPrint");
            }
        }
        #endregion

        #region 是否雕刻

        /// <summary>
        /// Mixed or empty selections read as null here, so a three-state control can show an
        /// indeterminate state. Edit has no toggle entry for this property.
        /// </summary>
        public bool? IsCarve
        {
            get
            {
                var list = this.ToList();
                if (list.Count > 0)
                {
                    var d = list[0].IsCarve;
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (d != list[i].IsCarve)
                        {
                            return null;
                        }
                    }
                    return d;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Applies the flag to every selected item regardless of IsCarvePropertyEnabled.
                // That check is exposed separately below for the UI.
                if (IsCarve == value)
                    return;
                if (value.HasValue)
                {
                    var list = this.ToList();
                    var operationList = new UpdatePropertysOperationList();
                    foreach (var item in list)
                    {
                        var old = item.GetCurrentValues();
                        item.IsCarve = value.Value;
                        this.AddOperationRecord(operationList, item, old);
                    }
                    this.Owner.AddOperationRecord(operationList);
                }
                this.OnPropertyChanged(() => IsCarve);
                this.OnPropertyChanged("IsCarve");
            }
        }

        /// <summary>
        /// True only when every selected item allows the carve property. An empty selection yields
        /// true because the loop never runs.
        /// </summary>
        public bool IsCarvePropertyEnabled
        {
            get
            {
                foreach (var item in this.ToList())
                {
                    if (!item.IsCarvePropertyEnabled)
                        return false;
                }
                return true;
            }
        }
        #endregion

        #region 是否为粗体

        /// <summary>
        /// The common bold state of the text elements. Mixed or empty reads as false, so Edit's
        /// toggle turns a mixed selection fully bold.
        /// </summary>
        public bool? IsBold
        {
            get
            {
                var list = GetTextElements();
                if (list.Count > 0)
                {
                    var d = list[0].IsBold;
                    for (int i = 1; i < list.Count; i++)
                    {
                        if (d != list[i].IsBold)
                        {
                            return false;
                        }
                    }
                    return d;

                }
                else
                {
                    return false;
                }
            }
            set
            {
                // Only the flattened text elements are changed. EditCommand is also re-raised
                // after the change.
                if (IsBold == value)
                    return;
                if (value.HasValue)
                {
                    var list = GetTextElements();
                    var operationList = new UpdatePropertysOperationList();
                    foreach (var item in list)
                    {
                        var old = item.GetCurrentValues();
                        item.IsBold = value.Value;
                        this.AddOperationRecord(operationList, item, old);
                    }
                    this.Owner.AddOperationRecord(operationList);
                }
                this.OnPropertyChanged(() => IsBold);

                this.OnPropertyChanged("EditCommand");
                this.OnPropertyChanged("IsBold");
            }
        }
        #endregion

        #region 是否有下划线

        /// <summary>
        /// The common underline state of the text elements, with mixed or empty reading as false.
        /// The setter applies a non-null value to every text element in one undo batch.
        /// </summary>
        public bool? IsUnderLine
        {
            get
            {
                var list = GetTextElements();
                if (list.Count > 0)
                {
                    var d = list[0].IsUnderLine;
                    for (int i = 1; i < list.Count; i++)
                    {
                        if (d != list[i].IsUnderLine)
                        {
                            return false;
                        }
                    }
                    return d;
                }
                else
                {
                    return false;
                }
            }
            // Equal values return early. A non-null value writes IsUnderLine to every flattened
            // text element and records one undo batch.
            set
            {
                if (IsUnderLine == value)
                    return;
                if (value.HasValue)
                {
                    var list = GetTextElements();
                    var operationList = new UpdatePropertysOperationList();
                    foreach (var item in list)
                    {
                        var old = item.GetCurrentValues();
                        item.IsUnderLine = value.Value;
                        this.AddOperationRecord(operationList, item, old);
                    }
                    this.Owner.AddOperationRecord(operationList);
                }
                this.OnPropertyChanged(() => IsUnderLine);

                this.OnPropertyChanged("EditCommand");
                this.OnPropertyChanged("IsUnderLine");
            }
        }
        #endregion

        #region 是否有删除线

        /// <summary>
        /// The common strikethrough state, with the same false fallback and the same toggle
        /// behaviour as IsBold.
        /// </summary>
        public bool? IsStrikethrough
        {
            get
            {
                var list = GetTextElements();
                if (list.Count > 0)
                {
                    var d = list[0].IsStrikethrough;
                    for (int i = 1; i < list.Count; i++)
                    {
                        if (d != list[i].IsStrikethrough)
                        {
                            return false;
                        }
                    }
                    return d;
                }
                else
                {
                    return false;
                }
            }
            // Equal values return early. A non-null value writes IsStrikethrough to every
            // flattened text element and records one undo batch.
            set
            {
                if (IsStrikethrough == value)
                    return;
                if (value.HasValue)
                {
                    var list = GetTextElements();
                    var operationList = new UpdatePropertysOperationList();
                    foreach (var item in list)
                    {
                        var old = item.GetCurrentValues();
                        item.IsStrikethrough = value.Value;
                        this.AddOperationRecord(operationList, item, old);
                    }
                    this.Owner.AddOperationRecord(operationList);
                }
                this.OnPropertyChanged(() => IsStrikethrough);

                this.OnPropertyChanged("EditCommand");
                this.OnPropertyChanged("IsStrikethrough");
            }
        }
        #endregion

        #region 是否反白打印

        /// <summary>
        /// Unlike the other text styles, this reads and writes every selected item, not only text
        /// elements. Mixed or empty reads as false.
        /// </summary>
        public bool? IsAntiWhite
        {
            get
            {
                var list = this.ToList();
                if (list.Count > 0)
                {
                    var d = list[0].IsAntiWhite;
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (d != list[i].IsAntiWhite)
                        {
                            return false;
                        }
                    }
                    return d;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                // A non-null value writes IsAntiWhite to every selected item and records one undo
                // batch.
                if (IsAntiWhite == value)
                    return;
                if (value.HasValue)
                {
                    var list = this.ToList();
                    var operationList = new UpdatePropertysOperationList();
                    foreach (var item in list)
                    {
                        var old = item.GetCurrentValues();
                        item.IsAntiWhite = value.Value;
                        this.AddOperationRecord(operationList, item, old);
                    }
                    this.Owner.AddOperationRecord(operationList);
                }
                this.OnPropertyChanged(() => IsAntiWhite);

                this.OnPropertyChanged("EditCommand");
                this.OnPropertyChanged("IsAntiWhite");
            }
        }
        #endregion

        #region 是否垂直镜像

        /// <summary>
        /// The common IsHorizontalMirror flag across all selected items. Mixed or empty reads as
        /// false.
        /// </summary>
        public bool? IsHorizontalMirror
        {
            get
            {
                var list = this.ToList();
                if (list.Count > 0)
                {
                    var d = list[0].IsHorizontalMirror;
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (d != list[i].IsHorizontalMirror)
                        {
                            return false;
                        }
                    }
                    return d;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                // Only items with CanFlip are changed. The batch is submitted only when at least
                // one item was flipped, so a selection of unflippable items leaves no undo entry.
                if (IsHorizontalMirror == value)
                    return;
                if (value.HasValue)
                {
                    var list = this.ToList();
                    var operationList = new UpdatePropertysOperationList();
                    foreach (var item in list)
                    {
                        if (item.CanFlip)
                        {
                            var old = item.GetCurrentValues();
                            item.IsHorizontalMirror = value.Value;
                            this.AddOperationRecord(operationList, item, old);
                        }
                    }
                    if (operationList.Count > 0)
                        this.Owner.AddOperationRecord(operationList);
                }
                this.OnPropertyChanged(() => IsHorizontalMirror);

                this.OnPropertyChanged("EditCommand");
                this.OnPropertyChanged("IsHorizontalMirror");
            }
        }
        #endregion

        #region 是否水平镜像

        /// <summary>
        /// The common IsVerticalMirror flag, with the same false fallback and the same CanFlip
        /// filtering as IsHorizontalMirror.
        /// </summary>
        public bool? IsVerticalMirror
        {
            get
            {
                var list = this.ToList();
                if (list.Count > 0)
                {
                    var d = list[0].IsVerticalMirror;
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (d != list[i].IsVerticalMirror)
                        {
                            return false;
                        }
                    }
                    return d;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                // Only items with CanFlip are changed, and the batch is submitted only when it
                // contains at least one operation.
                if (IsVerticalMirror == value)
                    return;
                if (value.HasValue)
                {
                    var list = this.ToList();
                    var operationList = new UpdatePropertysOperationList();
                    foreach (var item in list)
                    {
                        if (item.CanFlip)
                        {
                            var old = item.GetCurrentValues();
                            item.IsVerticalMirror = value.Value;
                            this.AddOperationRecord(operationList, item, old);
                        }
                    }
                    if (operationList.Count > 0)
                        this.Owner.AddOperationRecord(operationList);
                }
                this.OnPropertyChanged(() => IsVerticalMirror);

                this.OnPropertyChanged("EditCommand");
                this.OnPropertyChanged("IsVerticalMirror");
            }
        }
        #endregion

        #region 是否斜体

        /// <summary>
        /// The common italic state of the text elements. Mixed or empty reads as false, and the
        /// setter changes only text elements.
        /// </summary>
        public bool? IsItalics
        {
            get
            {
                var list = GetTextElements();
                if (list.Count > 0)
                {
                    var d = list[0].IsItalics;
                    for (int i = 1; i < list.Count; i++)
                    {
                        if (d != list[i].IsItalics)
                        {
                            return false;
                        }
                    }
                    return d;

                }
                else
                {
                    return false;
                }
            }
            set
            {
                // Equal values return early. A non-null value writes IsItalics to every flattened
                // text element and records one undo batch.
                if (IsItalics == value)
                    return;
                if (value.HasValue)
                {
                    var list = GetTextElements();
                    var operationList = new UpdatePropertysOperationList();
                    foreach (var item in list)
                    {
                        var old = item.GetCurrentValues();
                        item.IsItalics = value.Value;
                        this.AddOperationRecord(operationList, item, old);
                    }
                    this.Owner.AddOperationRecord(operationList);
                }
                this.OnPropertyChanged(() => IsItalics);

                this.OnPropertyChanged("EditCommand");
                this.OnPropertyChanged("IsItalics");
            }
        }
        #endregion

        #region 文字水平位置

        /// <summary>
        /// Inside this class the name TextAlignment refers to this property. That is why Edit
        /// writes the enum as System.Windows.TextAlignment. The getter returns null when no text
        /// element is selected or their alignments differ.
        /// </summary>
        public TextAlignment? TextAlignment
        {
            get
            {
                var list = GetTextElements();
                if (list.Count > 0)
                {
                    var d = list[0].TextAlignment;

                    for (int i = 1; i < list.Count; i++)
                    {
                        if (d != list[i].TextAlignment)
                        {
                            return null;
                        }
                    }
                    return d;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // A non-null alignment is written to every flattened text element and recorded as
                // one undo batch. A null value only re-raises the notices.
                if (TextAlignment == value)
                    return;
                if (value.HasValue)
                {
                    var list = GetTextElements();
                    var operationList = new UpdatePropertysOperationList();
                    foreach (var item in list)
                    {
                        var old = item.GetCurrentValues();
                        item.TextAlignment = value.Value;
                        this.AddOperationRecord(operationList, item, old);
                    }
                    this.Owner.AddOperationRecord(operationList);
                }
                this.OnPropertyChanged(() => TextAlignment);

                this.OnPropertyChanged("TextAlignment");
            }
        }
        #endregion

        /// <summary>
        /// Every read returns a new RelayCommand wrapping Edit. Raising a change for EditCommand
        /// therefore makes bindings fetch a fresh command object.
        /// </summary>
        public ICommand EditCommand
        {
            get
            {
                return new RelayCommand<string>(Edit);
            }
        }

        /// <summary>
        /// Dispatches a string command argument from the UI. Boolean styles are toggled by negating
        /// the aggregate, so a mixed reading of false becomes true for every item. Alignment
        /// strings go to the Set* methods, and unknown strings do nothing.
        /// </summary>
        public void Edit(string arg)
        {
            switch (arg)
            {
                case "IsBold":
                    // Negating a bool? keeps its HasValue, and IsBold never reads null, so the
                    // setter always receives a value here.
                    this.IsBold = !this.IsBold;
                    break;
                case "IsAntiWhite":
                    this.IsAntiWhite = !this.IsAntiWhite;
                    break;
                case "IsItalics":
                    this.IsItalics = !this.IsItalics;
                    break;
                case "IsStrikethrough":
                    this.IsStrikethrough = !this.IsStrikethrough;
                    break;
                case "IsUnderLine":
                    this.IsUnderLine = !this.IsUnderLine;
                    break;
                case "TextAlignment.Left":
                    this.TextAlignment = System.Windows.TextAlignment.Left;
                    break;
                case "TextAlignment.Right":
                    this.TextAlignment = System.Windows.TextAlignment.Right;
                    break;
                case "TextAlignment.Center":
                    this.TextAlignment = System.Windows.TextAlignment.Center;
                    break;
                case "TextAlignment.Justify":
                    this.TextAlignment = System.Windows.TextAlignment.Justify;
                    break;
                case "FontSize+":
                    this.UpdateFontSize(true);
                    break;
                case "FontSize-":
                    this.UpdateFontSize(false);
                    break;
                case "Alignment.Left":
                    this.SetAlignmentLeft();
                    break;
                case "Alignment.Right":
                    this.SetAlignmentRight();
                    break;
                case "Alignment.Top":
                    this.SetAlignmentTop();
                    break;
                case "Alignment.Bottom":
                    this.SetAlignmentBottom();
                    break;
                case "Alignment.HorizontalCenter":
                    this.SetAlignmentHorizontalCenter();
                    break;
                case "Alignment.VerticalCenter":
                    this.SetAlignmentVerticalCenter();
                    break;
                case "Alignment.HorizontalSplit":
                    this.SetAlignmentHorizontalSplit();
                    break;
                case "Alignment.VerticalSplit":
                    this.SetAlignmentVerticalSplit();
                    break;
                case "IsHorizontalMirror":
                    this.IsHorizontalMirror = !this.IsHorizontalMirror;
                    break;
                case "IsVerticalMirror":
                    this.IsVerticalMirror = !this.IsVerticalMirror;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Steps the font size to the neighbouring entry in FontSizes. When the current size is not
        /// in the list, the start index is the last entry not greater than it. For example, with
        /// FontSizes 8, 10, 12, 14 and a size of 11, the start index is 1 (10). Bigger moves to 12,
        /// smaller moves to 8.
        /// </summary>
        public void UpdateFontSize(bool isBigger)
        {
            var cs = this.FontSize;

            // IndexOf uses exact double equality, so only a size exactly matching an entry is
            // found directly.
            int index = FontSizes.IndexOf(cs);
            if (index < 0)
            {
                index = 0;
                // The scan stops at the first entry larger than the current size. If the very
                // first entry is larger, the index stays 0.
                for (int i = 0; i < FontSizes.Count; i++)
                {
                    if (FontSizes[i] > cs)
                    {
                        break;
                    }
                    else
                    {
                        index = i;
                    }
                }
            }
            if (isBigger)
                index++;
            else
                index--;
            // The index is clamped to the list bounds. Pressing bigger at the largest entry, or
            // smaller at the smallest, reapplies that same entry.
            if (index >= FontSizes.Count)
                index = FontSizes.Count - 1;
            else if (index < 0)
                index = 0;

            double size = FontSizes[index];
            // Setting through the FontSize property means the change goes through the
            // undo-recording setter.
            this.FontSize = size;
        }

        /// <summary>
        /// Replaces the collection's PropertyChanged event with this class's own. The
        /// OnPropertyChanged overloads below raise it.
        /// </summary>
        protected override event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Extracts the property name from a lambda such as () =&gt; Width and forwards it. The
        /// cast means the lambda body must be a plain member access; any other expression shape
        /// fails the cast.
        /// </summary>
        protected virtual void OnPropertyChanged<T>(Expression<Func<T>> changedProperty)
        {
            var body = changedProperty.Body;
            var name = ((MemberExpression)body).Member.Name;
            OnPropertyChanged(name);
        }

        /// <summary>
        /// After raising the event on the collection, the same property name is passed to each
        /// selected item that groups text elements. Those containers can then refresh views that
        /// reflect their inner text, for example after a font change applied through
        /// GetTextElements.
        /// </summary>
        protected virtual void OnPropertyChanged(string changedProperty)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(changedProperty));
            }

            foreach (var item in this)
            {
                if (item is ITextElementViewModelCollection)
                {
                    item?.OnPropertyChanged(changedProperty);
                }
            }
        }

        #region 左右上下移动
        /// <summary>
        /// Shifts every unlocked item left by value (Left -= value) as one undo batch. Locked items
        /// are skipped and get no record.
        /// </summary>
        public void MoveLeft(double value)
        {
            UpdatePropertysOperationList list = new UpdatePropertysOperationList();
            foreach (var item in this.ToList())
            {
                if (!item.IsLocked)
                {
                    var oldValues = item.GetCurrentValues();
                    item.Left -= value;
                    AddOperationRecord(list, item, oldValues);
                }
            }
            this.Owner.AddOperationRecord(list);
        }

        /// <summary>
        /// Moves unlocked items up by subtracting value from Top, recorded as one undo batch.
        /// </summary>
        public void MoveTop(double value)
        {
            UpdatePropertysOperationList list = new UpdatePropertysOperationList();
            foreach (var item in this.ToList())
            {
                if (!item.IsLocked)
                {
                    var oldValues = item.GetCurrentValues();
                    item.Top -= value;
                    AddOperationRecord(list, item, oldValues);
                }
            }
            this.Owner.AddOperationRecord(list);
        }

        /// <summary>
        /// Moves unlocked items right by adding value to Left.
        /// </summary>
        public void MoveRight(double value)
        {
            UpdatePropertysOperationList list = new UpdatePropertysOperationList();
            foreach (var item in this.ToList())
            {
                if (!item.IsLocked)
                {
                    var oldValues = item.GetCurrentValues();
                    item.Left += value;
                    AddOperationRecord(list, item, oldValues);
                }
            }
            this.Owner.AddOperationRecord(list);
        }

        /// <summary>
        /// Moves unlocked items down by adding value to Top.
        /// </summary>
        public void MoveBottom(double value)
        {
            UpdatePropertysOperationList list = new UpdatePropertysOperationList();
            foreach (var item in this.ToList())
            {
                if (!item.IsLocked)
                {
                    var oldValues = item.GetCurrentValues();
                    item.Top += value;
                    AddOperationRecord(list, item, oldValues);
                }
            }
            this.Owner.AddOperationRecord(list);
        }
        #endregion

        /// <summary>
        /// Completes one undo record. It reads the item's values again after the change and pairs
        /// them with the earlier snapshot in an UpdatePropertysOperation, appended to the batch.
        /// Callers must therefore take oldValues before modifying the item.
        /// </summary>
        private void AddOperationRecord(UpdatePropertysOperationList updatePropertysOperationList, DocumentElementViewModel item, Dictionary<string, object> oldValues)
        {
            var currentValues = item.GetCurrentValues();
            var updateOperation = new UpdatePropertysOperation(item, oldValues, currentValues);
            updatePropertysOperationList.Add(updateOperation);
        }

        #region 对齐操作
        /// <summary>
        /// 设置左边对齐
        /// </summary>
        public void SetAlignmentLeft()
        {
            // The operation list is created before the empty check, but an empty selection returns
            // before anything is recorded.
            UpdatePropertysOperationList list = new UpdatePropertysOperationList();
            var items = this.ToList();
            if (this.Count < 1) return;
            // Several items align to the leftmost DisplayLeft among them. A single item aligns to
            // the left of its column when the document has several edit columns, otherwise to 0.
            double edge = 0;
            if (items.Count > 1)
            {
                edge = items.Min(i => i.DisplayLeft);
            }
            else if (Owner.EditColumnCount > 1)
            {
                // GetLeftEdge picks the column that contains the item's current left side. For
                // example, with RenderWidth 100 and ColumnSpace 10, an item at 230 aligns to 220.
                edge = GetLeftEdge(this.Items.First().DisplayRect);
            }

            foreach (var item in items)
            {
                if (!item.IsLocked)
                {
                    var oldValues = item.GetCurrentValues();
                    item.DisplayLeft = edge;
                    AddOperationRecord(list, item, oldValues);
                }
            }

            // Nothing is recorded when every item was locked.
            if (list.Count <= 0)
                return;
            this.Owner.AddOperationRecord(list);
        }

        /// <summary>
        /// 设置右边对齐
        /// </summary>
        public void SetAlignmentRight()
        {
            if (this.Count < 1) return;
            UpdatePropertysOperationList list = new UpdatePropertysOperationList();

            // When the document auto-sizes its width along a left-to-right direction, the right
            // edge comes from all document elements, not only the selection. This branch does
            // nothing when the document holds one element or none.
            if (Owner.IsAutoWidth && Owner.IsDocumentDirectionEnabled && Owner.DocumentDirection == DocumentDirection.LeftToRight)
            {
                if (Owner.Elements.Count <= 1) return;
                var firstDoucment = this.First().OwnerDocument;
                var items = this.ToList();
                var edge = Owner.Elements.Max(e => e.DisplayRect.Right);
                foreach (var item in items)
                {
                    if (!item.IsLocked)
                    {
                        var oldValues = item.GetCurrentValues();
                        // Setting DisplayLeft to edge minus the item's width puts its right side
                        // on the edge. For example, edge 200 and width 50 give a left of 150.
                        item.DisplayLeft = edge - item.DisplayWidth;
                        AddOperationRecord(list, item, oldValues);
                    }
                }
            }
            else
            {
                var firstDoucment = this.First().OwnerDocument;
                var items = this.ToList();
                // By default the edge is the content width, which is the render width minus the
                // left and right content margins. Several selected items use their rightmost right
                // side instead. A single item in a multi-column layout uses its column's right
                // edge.
                var edge = firstDoucment.RenderWidth - firstDoucment.ContentMargin.Left - firstDoucment.ContentMargin.Right;

                if (items.Count > 1)
                {
                    edge = items.Max(i => i.DisplayRect.Right);
                }
                else if (Owner.EditColumnCount > 1)
                {
                    edge = GetRightEdge(items.First().DisplayRect);
                }


                foreach (var item in items)
                {
                    if (!item.IsLocked)
                    {
                        var oldValues = item.GetCurrentValues();
                        item.DisplayLeft = edge - item.DisplayWidth;
                        AddOperationRecord(list, item, oldValues);
                    }
                }
            }

            if (list.Count <= 0)
                return;
            this.Owner.AddOperationRecord(list);
        }

        /// <summary>
        /// 设置顶部对齐
        /// </summary>
        public void SetAlignmentTop()
        {
            // Same scheme as left alignment. Several items share the smallest DisplayTop, and a
            // single item goes to the top of its row when there are several edit rows, otherwise
            // to 0.
            if (this.Count < 1) return;
            UpdatePropertysOperationList list = new UpdatePropertysOperationList();
            var items = this.ToList();
            double edge = 0;
            if (items.Count > 1)
            {
                edge = items.Min(i => i.DisplayTop);
            }
            else if (Owner.EditRowCount > 1)
            {
                edge = GetTopEdge(Items.First().DisplayRect);
            }
            foreach (var item in items)
            {
                if (!item.IsLocked)
                {
                    var oldValues = item.GetCurrentValues();
                    item.DisplayTop = edge;
                    AddOperationRecord(list, item, oldValues);
                }
            }

            if (list.Count <= 0)
                return;
            this.Owner.AddOperationRecord(list);
        }

        /// <summary>
        /// 设置底部对齐
        /// </summary>
        public void SetAlignmentBottom()
        {
            if (this.Count < 1) return;
            UpdatePropertysOperationList list = new UpdatePropertysOperationList();

            // In auto-width documents running top to bottom, the bottom edge is the lowest bottom
            // of all document elements. This branch returns when the document has at most one
            // element.
            if (Owner.IsAutoWidth && Owner.IsDocumentDirectionEnabled && Owner.DocumentDirection == DocumentDirection.TopToBottom)
            {
                if (Owner.Elements.Count <= 1) return;
                var firstDoucment = this.First().OwnerDocument;
                var edge = Owner.Elements.Max(e => e.DisplayRect.Bottom);
                foreach (var item in this.ToList())
                {
                    if (!item.IsLocked)
                    {
                        var oldValues = item.GetCurrentValues();
                        // DisplayTop is set to edge minus the item's height so its bottom side
                        // lands on the edge.
                        item.DisplayTop = edge - item.DisplayHeight;
                        AddOperationRecord(list, item, oldValues);
                    }
                }
            }
            else
            {
                var firstDoucment = this.First().OwnerDocument;
                var items = this.ToList();
                // The default edge is the render height minus the top and bottom content margins.
                // Several selected items use their lowest bottom, and a single item with several
                // edit rows uses the bottom of its row.
                var edge = firstDoucment.RenderHeight - firstDoucment.ContentMargin.Top - firstDoucment.ContentMargin.Bottom;
                if (items.Count > 1)
                {
                    edge = items.Max(i => i.DisplayRect.Bottom);
                }
                else if (Owner.EditRowCount > 1)
                {
                    edge = GetBottomEdge(items.First().DisplayRect);
                }

                foreach (var item in this.ToList())
                {
                    if (!item.IsLocked)
                    {
                        var oldValues = item.GetCurrentValues();
                        item.DisplayTop = edge - item.DisplayHeight;
                        AddOperationRecord(list, item, oldValues);
                    }
                }
            }

            if (list.Count <= 0)
                return;
            this.Owner.AddOperationRecord(list);
        }

        /// <summary>
        /// 设置水平居中对齐
        /// </summary>
        public void SetAlignmentHorizontalCenter()
        {
            if (this.Count < 1) return;
            UpdatePropertysOperationList list = new UpdatePropertysOperationList();

            if (Owner.IsAutoWidth && Owner.IsDocumentDirectionEnabled && Owner.DocumentDirection == DocumentDirection.LeftToRight)
            {
                // In auto-width left-to-right documents, selected items are centred on the
                // horizontal span of the unselected elements' ActualRect. With no unselected
                // elements, nothing happens.
                var otherItems = Owner.Elements.Where(e => !this.Contains(e)).ToList();
                if (otherItems.Count < 1) return;
                double minx = double.MaxValue;
                double maxx = 0;
                foreach (var item in otherItems)
                {
                    var rect = item.ActualRect;
                    if (rect.Left < minx)
                    {
                        minx = rect.Left;
                    }
                    if (rect.Right > maxx)
                    {
                        maxx = rect.Right;
                    }
                }

                // minx + maxx is twice the span's midpoint, so (edge - width) / 2 gives a left
                // side that centres the item. For example, others spanning 20 to 180 give edge
                // 200, and an item 40 wide gets left 80, covering 80 to 120 around 100.
                var edge = minx + maxx;
                // This loop runs over the collection itself, not over a List copy.
                foreach (var item in this)
                {
                    if (!item.IsLocked)
                    {
                        var oldValues = item.GetCurrentValues();
                        item.DisplayLeft = (edge - item.DisplayWidth) / 2;
                        AddOperationRecord(list, item, oldValues);
                    }
                }
            }
            else
            {
                var firstDoucment2 = this.First().OwnerDocument;

                foreach (var item in this.ToList())
                {
                    if (!item.IsLocked)
                    {
                        var oldValues = item.GetCurrentValues();
                        double leftOffset = 0;
                        if (Owner.EditColumnCount > 1)
                        {
                            leftOffset = GetLeftEdge(item.DisplayRect);
                        }
                        // Centres each item in the content width, shifted by its column's left
                        // edge in multi-column layouts. For example, RenderWidth 300, margins 10
                        // and 10, and item width 80 give left (300 - 20 - 80) / 2 = 100 within the
                        // column.
                        item.DisplayLeft = leftOffset + (firstDoucment2.RenderWidth - firstDoucment2.ContentMargin.Left - firstDoucment2.ContentMargin.Right - item.DisplayWidth) / 2;
                        AddOperationRecord(list, item, oldValues);
                    }
                }
            }

            if (list.Count <= 0)
                return;
            this.Owner.AddOperationRecord(list);
        }

        /// <summary>
        /// 设置垂直居中对齐
        /// </summary>
        public void SetAlignmentVerticalCenter()
        {
            if (this.Count < 1) return;
            UpdatePropertysOperationList list = new UpdatePropertysOperationList();

            if (Owner.IsAutoWidth && Owner.IsDocumentDirectionEnabled && Owner.DocumentDirection == DocumentDirection.TopToBottom)
            {
                // Vertical counterpart of the auto-width branch above. Items are centred between
                // the topmost top and lowest bottom of the unselected elements, and nothing
                // happens if every element is selected.
                var otherItems = Owner.Elements.Where(e => !this.Contains(e)).ToList();
                if (otherItems.Count < 1) return;
                double miny = double.MaxValue;
                double maxy = 0;
                foreach (var item in otherItems)
                {
                    var rect = item.ActualRect;
                    if (rect.Top < miny)
                    {
                        miny = rect.Top;
                    }
                    if (rect.Bottom > maxy)
                    {
                        maxy = rect.Bottom;
                    }
                }

                var edge = miny + maxy;
                foreach (var item in this)
                {
                    if (!item.IsLocked)
                    {
                        var oldValues = item.GetCurrentValues();
                        // Because edge = miny + maxy is twice the midpoint, (edge - height) / 2
                        // puts the item's centre on that midpoint.
                        item.DisplayTop = (edge - item.DisplayHeight) / 2;
                        AddOperationRecord(list, item, oldValues);
                    }
                }

            }
            else
            {
                var firstDoucment2 = this.First().OwnerDocument;

                foreach (var item in this.ToList())
                {
                    if (!item.IsLocked)
                    {
                        var oldValues = item.GetCurrentValues();

                        double topOffset = 0;
                        if (Owner.EditRowCount > 1)
                        {
                            topOffset = GetTopEdge(item.DisplayRect);
                        }

                        // Centres each unlocked item in the content height, which is the render
                        // height minus the top and bottom margins, offset by the top of the row it
                        // sits in when there are several edit rows.
                        item.DisplayTop = topOffset + (firstDoucment2.RenderHeight - firstDoucment2.ContentMargin.Bottom - firstDoucment2.ContentMargin.Top - item.DisplayHeight) / 2;
                        AddOperationRecord(list, item, oldValues);

                    }
                }
            }

            if (list.Count <= 0)
                return;
            this.Owner.AddOperationRecord(list);
        }

        /// <summary>
        /// 设置横向分布对齐
        /// </summary>
        public void SetAlignmentHorizontalSplit()
        {
            if (this.Count <= 2) return; // 小于3个元素，左右对齐当普通操作处理
            UpdatePropertysOperationList list = new UpdatePropertysOperationList();
            // The anchor on the left is the item with the smallest right side. The anchor on the
            // right is the remaining item with the largest left side. Both anchors stay fixed and
            // only the items between them move.
            var items = this.ToList();
            var firstItem = items.First();
            foreach (var item in items)
            {
                if (item.DisplayRect.Right < firstItem.DisplayRect.Right)
                {
                    firstItem = item;
                }
            }
            items.Remove(firstItem);
            var lastItem = items.First();

            foreach (var item in items)
            {
                if (item.DisplayLeft > lastItem.DisplayLeft)
                {
                    lastItem = item;
                }
            }
            items.Remove(lastItem);

            // The gap between the anchors, less the middle items' widths, is split into count + 1
            // equal spaces. For example, first right 100, last left 400 and middle widths 50 and
            // 70 give (300 - 120) / 3 = 60, placing the middle items at 160 and 270.
            var spc = (lastItem.DisplayLeft - firstItem.DisplayRect.Right - items.Sum(i => i.DisplayWidth)) / (items.Count + 1);
            var totalx = firstItem.DisplayRect.Right;
            // Middle items are placed in their order in the selection, not sorted by position. A
            // locked item is left in place and does not advance the running position totalx.
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                if (!item.IsLocked)
                {
                    var oldValues = item.GetCurrentValues();
                    totalx = totalx + spc;
                    item.DisplayLeft = totalx;
                    totalx = totalx + items[i].DisplayWidth;
                    AddOperationRecord(list, item, oldValues);
                }
            }

            if (list.Count <= 0)
                return;
            this.Owner.AddOperationRecord(list);
        }

        /// <summary>
        /// 设置纵向分布对齐
        /// </summary>
        public void SetAlignmentVerticalSplit()
        {
            if (this.Count <= 2) return; // 小于3个元素，上下对齐当普通操作处理
            UpdatePropertysOperationList list = new UpdatePropertysOperationList();
            var items = this.ToList();
            // The top anchor is the item with the smallest bottom, and the bottom anchor is the
            // remaining item with the largest top. Both stay where they are.
            var firstItem = items.First();
            foreach (var item in items)
            {
                if (item.DisplayRect.Bottom < firstItem.DisplayRect.Bottom)
                {
                    firstItem = item;
                }
            }
            items.Remove(firstItem);
            var lastItem = items.First();

            foreach (var item in items)
            {
                if (item.DisplayTop > lastItem.DisplayTop)
                {
                    lastItem = item;
                }
            }
            items.Remove(lastItem);

            // Equal vertical spacing: (last top - first bottom - sum of middle heights) / (middle
            // count + 1). For example, 100, 400 and heights 50 and 70 give 60, so the middle items
            // start at 160 and 270.
            var spc = (lastItem.DisplayTop - firstItem.DisplayRect.Bottom - items.Sum(i => i.DisplayHeight)) / (items.Count + 1);
            var totaly = firstItem.DisplayRect.Bottom;
            // As in the horizontal version, items follow selection order, and a locked item
            // neither moves nor advances totaly.
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                if (!item.IsLocked)
                {
                    var oldValues = item.GetCurrentValues();
                    totaly = totaly + spc;
                    item.DisplayTop = totaly;
                    totaly = totaly + items[i].DisplayHeight;
                    AddOperationRecord(list, item, oldValues);
                }
            }

            if (list.Count <= 0)
                return;
            this.Owner.AddOperationRecord(list);
        }
        #endregion

        #region 是否包含文本对象

        /// <summary>
        /// True when the selection holds at least one text element, directly or inside a text
        /// container, as flattened by GetTextElements.
        /// </summary>
        public bool ContainsTextElement()
        {
            return this.GetTextElements().Count > 0;
        }
        #endregion

        /// <summary>
        /// Column pitch is RenderWidth + ColumnSpace. The column index is floor(left / pitch),
        /// clamped to 0 through EditColumnCount - 1, and the column's left side is returned. For
        /// example, RenderWidth 100, ColumnSpace 10, 3 columns and left 230 give floor(2.09) = 2,
        /// so 220. A left of -5 clamps to column 0. The result is 0 when there is a single column.
        /// </summary>
        public double GetLeftEdge(Rect elementRect)
        {
            if (Owner.EditColumnCount > 1)
            {
                double pw = Owner.RenderWidth + Owner.ColumnSpace;

                var index = Math.Floor(elementRect.Left / pw);
                index = Math.Max(0, index);
                index = Math.Min(Owner.EditColumnCount - 1, index);

                return index * pw;
            }
            return 0;
        }

        /// <summary>
        /// Uses ceil(right / pitch), clamped to 1 through EditColumnCount, then subtracts one
        /// ColumnSpace to get the right side of that column. For example, right 150 with pitch 110
        /// gives ceil(1.36) = 2, so 220 - 10 = 210, the end of the second column. The result is 0
        /// with a single column.
        /// </summary>
        public double GetRightEdge(Rect elementRect)
        {
            if (Owner.EditColumnCount > 1)
            {
                double pw = Owner.RenderWidth + Owner.ColumnSpace;
                var index = Math.Ceiling(elementRect.Right / pw);
                index = Math.Max(1, index);
                index = Math.Min(Owner.EditColumnCount, index);
                return index * pw - Owner.ColumnSpace;
            }
            return 0;
        }

        /// <summary>
        /// Row version of GetLeftEdge. The pitch is RenderHeight + RowSpace, the index is floor(top
        /// / pitch) clamped to 0 through EditRowCount - 1, and index times pitch is returned. The
        /// result is 0 when there is only one row.
        /// </summary>
        public double GetTopEdge(Rect elementRect)
        {
            if (Owner.EditRowCount > 1)
            {
                double ph = Owner.RenderHeight + Owner.RowSpace;
                var index = Math.Floor(elementRect.Top / ph);
                index = Math.Max(0, index);
                index = Math.Min(Owner.EditRowCount - 1, index);

                return index * ph;
            }
            return 0;
        }

        /// <summary>
        /// Row version of GetRightEdge. It takes ceil(bottom / pitch) clamped to 1 through
        /// EditRowCount, multiplies by the pitch and subtracts RowSpace. For example, bottom 150
        /// with RenderHeight 100 and RowSpace 10 gives 210.
        /// </summary>
        public double GetBottomEdge(Rect elementRect)
        {
            if (Owner.EditRowCount > 1)
            {
                double ph = Owner.RenderHeight + Owner.RowSpace;
                var index = Math.Ceiling(elementRect.Bottom / ph);
                index = Math.Max(1, index);
                index = Math.Min(Owner.EditRowCount, index);

                return index * ph - Owner.RowSpace;
            }
            return 0;
        }

        #region 选中矩形区

        /// <summary>
        /// The union of all selected DisplayRects, or null when nothing is selected. It is
        /// re-raised on selection changes and on item size, position or rotation changes.
        /// </summary>
        public Rect? SelectedRect
        {
            get
            {
                var list = this.ToList();
                if (list.Count == 0) return null;

                // The extremes start at the opposite infinite-like limits, so the first item
                // always replaces them. The right and bottom sides are computed as Left + Width
                // and Top + Height.
                double minLeft = double.MaxValue;
                double maxRight = double.MinValue;
                double minTop = double.MaxValue;
                double maxBottom = double.MinValue;

                foreach (var item in list)
                {
                    var rect = item.DisplayRect;
                    if (rect.Left < minLeft)
                        minLeft = rect.Left;
                    var left = rect.Left + rect.Width;
                    if (left > maxRight)
                        maxRight = left;
                    if (rect.Top < minTop)
                        minTop = rect.Top;
                    var top = rect.Top + rect.Height;
                    if (top > maxBottom)
                        maxBottom = top;
                }
                return new Rect(minLeft, minTop, maxRight - minLeft, maxBottom - minTop);
            }
        }
        #endregion        

        #region IsAnyAngleRotateEnabled

        /// <summary>
        /// Taken directly from the owning document. The OwnerDocument setter raises this name when
        /// the document changes.
        /// </summary>
        public virtual bool IsAnyAngleRotateEnabled
        {
            get
            {
                return this.OwnerDocument.IsAnyAngleRotateEnabled;
            }
        }
        #endregion

        /// <summary>
        /// Per-item Left and Top captured when a drag begins. It is null outside a drag and keyed
        /// by the item object.
        /// </summary>
        Dictionary<object, Dictionary<string, object>> _itemsPositions;

        /// <summary>
        /// Must be called before OnDragMoveEnd. During the drag, items are moved without per-step
        /// undo records, and this snapshot supplies the before-state for the single record made at
        /// the end.
        /// </summary>
        public void OnDragMoveStart()
        {
            _itemsPositions = new Dictionary<object, Dictionary<string, object>>();
            foreach (var item in this.ToList())
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic["Left"] = item.Left;
                dic["Top"] = item.Top;
                _itemsPositions[item] = dic;
            }
        }

        /// <summary>
        /// Builds one undo batch for the whole drag, containing only items whose Left or Top differ
        /// from the snapshot according to IsChanged. Items selected after the drag began have no
        /// snapshot and are skipped. Without a prior OnDragMoveStart, nothing is recorded.
        /// </summary>
        public void OnDragMoveEnd()
        {
            if (_itemsPositions != null)
            {
                UpdatePropertysOperationList list = new UpdatePropertysOperationList();

                foreach (var item in this.ToList())
                {
                    if (_itemsPositions.ContainsKey(item))
                    {
                        var oldValues = _itemsPositions[item];
                        Dictionary<string, object> newValues = new Dictionary<string, object>();
                        newValues["Left"] = item.Left;
                        newValues["Top"] = item.Top;
                        if (item.IsChanged(oldValues, newValues))
                        {
                            list.Add(new UpdatePropertysOperation(item, oldValues, newValues));
                        }
                    }
                }

                if (list.Count > 0)
                {
                    this.Owner.AddOperationRecord(list);
                }
            }
            // The snapshot is cleared in every case, so a second end call without a new start
            // records nothing.
            _itemsPositions = null;
        }

        #region FontSizes

        /// <summary>
        /// The size steps used by UpdateFontSize. Without an owning document, the shared
        /// DocumentViewModel.DefFontSizes is returned.
        /// </summary>
        public List<double> FontSizes
        {
            get
            {
                if (this.OwnerDocument == null)
                    return DocumentViewModel.DefFontSizes;
                return this.OwnerDocument.FontSizes;
            }
        }
        #endregion


        #region 文本方向

        /// <summary>
        /// The shared text direction of the text elements, or null when none are selected or their
        /// directions differ.
        /// </summary>
        public TextDirection? TextDirection
        {
            get
            {
                var list = GetTextElements();
                if (list.Count > 0)
                {
                    var d = list[0].TextDirection;

                    for (int i = 1; i < list.Count; i++)
                    {
                        if (d != list[i].TextDirection)
                        {
                            return null;
                        }
                    }
                    return d;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (TextDirection == value)
                    return;
                if (value.HasValue)
                {
                    var list = GetTextElements();
                    var operationList = new UpdatePropertysOperationList();
                    foreach (var item in list)
                    {
                        var old = item.GetCurrentValues();
                        item.TextDirection = value.Value;
                        this.AddOperationRecord(operationList, item, old);
                    }
                    this.Owner.AddOperationRecord(operationList);
                }
                this.OnPropertyChanged(() => TextDirection);
                // After a direction change, CanUpdateHeight and CanUpdateWidth are raised as well,
                // so bindings re-read the per-item resize permissions.
                this.OnPropertyChanged(() => CanUpdateHeight);
                this.OnPropertyChanged(() => CanUpdateWidth);
                this.OnPropertyChanged("TextDirection");
            }
        }
        #endregion
    }
}
