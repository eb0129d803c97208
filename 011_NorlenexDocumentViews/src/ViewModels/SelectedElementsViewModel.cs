/*
 * Keeps the set of currently selected document elements and presents it to the UI as one editable
 * object whose properties aggregate or broadcast the members' values. Each aggregate getter
 * reports the shared value when every member agrees and a fallback when they differ or the set is
 * empty; each setter writes the new value to the matching members. Every edit snapshots each
 * touched element with GetCurrentValues before and after, and pushes the batch to the owner
 * document as one UpdatePropertysOperationList, so one user action is one undo step. Alignment,
 * distribution, nudging, layering and drag methods work on the selection's display rectangles,
 * using the owner's column and row layout. Members are watched through their PropertyChanged
 * events, which are forwarded as changes of the aggregate properties.
 */
using Avalonia;
using Avalonia.Media;
using CommunityToolkit.Mvvm.Input;
using norlenex.Util;
using Norlenex.Document.Views.Operations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Norlenex.Documents.ViewModels;
using Norlenex.Documents;

namespace Norlenex.Document.Views.ViewModels
{
    public class SelectedElementsViewModel : ObservableCollection<DocumentElementViewModel>
    {
        /// <summary>
        /// Font size reported by FontSize when the selection has no text elements or the text
        /// elements hold different sizes.
        /// </summary>
        const double _defaultFontSize = 12;

        /// <summary>
        /// Left/Top snapshot per selected element, taken by OnDragMoveStart and used by
        /// OnDragMoveEnd to build the undo record; null outside a drag.
        /// </summary>
        Dictionary<object, Dictionary<string, object>> _itemsPositions;
        /// <summary>
        /// Subscribes to its own CollectionChanged so that every add or remove re-raises the
        /// aggregate properties and attaches or detaches the per-item property listener.
        /// </summary>
        public SelectedElementsViewModel(DocumentViewModel ownerDocument)
        {
            OwnerDocument = ownerDocument;
            CollectionChanged += this.SelectedElementsViewModel_CollectionChanged;
        }
        /// <summary>
        /// Document that receives the undo records and supplies layout data (columns, rows, render
        /// size, font sizes); the setter is protected so it is fixed after construction unless a
        /// subclass changes it.
        /// </summary>
        public DocumentViewModel OwnerDocument { get; protected set; }

        /// <summary>
        /// Runs on every collection change; any add or remove can change the bounding rectangle and
        /// the shared text style, so both are re-raised before the item listeners are updated.
        /// </summary>
        void SelectedElementsViewModel_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(() => SelectedRect);
            NotifyTextStylePropertysChanged();
            // New items get Item_PropertyChanged so later edits made directly on an element still
            // refresh the selection's aggregate properties.
            if (e.NewItems != null)
            {
                foreach (INotifyPropertyChanged item in e.NewItems)
                {
                    if (item != null)
                    {
                        // Detaching before attaching keeps one subscription per item even if the
                        // same item is reported as new more than once.
                        item.PropertyChanged -= Item_PropertyChanged;
                        item.PropertyChanged += Item_PropertyChanged;
                    }
                }
            }
            // Removed items are detached so elements that leave the selection no longer raise
            // notifications on it.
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
        /// <summary>
        /// Re-raises every text-style aggregate at once, used when membership changes and any of
        /// them may now resolve to a different shared value.
        /// </summary>
        void NotifyTextStylePropertysChanged()
        {
            OnPropertyChanged(() => FontFamily);
            OnPropertyChanged(() => FontSize);
            OnPropertyChanged(() => IsBold);
            OnPropertyChanged(() => IsItalics);
            OnPropertyChanged(() => IsUnderLine);
            OnPropertyChanged(() => IsStrikethrough);
            OnPropertyChanged(() => IsAntiWhite);
            OnPropertyChanged(() => TextAlignment);
            OnPropertyChanged(() => TextDirection);
        }

        public void OnResizeCompleted()
        {
        }

        /// <summary>
        /// Maps an element's property name to the selection property that depends on it; names not
        /// listed fall to the default and are ignored.
        /// </summary>
        private void Item_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Any change to an element's position, size or rotation can move the union
                // rectangle, so only SelectedRect is re-raised for these five names.
                case "Width":
                case "Height":
                case "Left":
                case "Top":
                case "RotateAngle":
                    OnPropertyChanged(() => SelectedRect);
                    break;
                case "FontSize":
                    OnPropertyChanged(() => FontSize);
                    break;
                case "FontFamily":
                    OnPropertyChanged(() => FontFamily);
                    break;
                case "IsBold":
                    OnPropertyChanged(() => IsBold);
                    break;
                case "IsItalics":
                    OnPropertyChanged(() => IsItalics);
                    break;
                case "IsUnderLine":
                    OnPropertyChanged(() => IsUnderLine);
                    break;
                case "IsStrikethrough":
                    OnPropertyChanged(() => IsStrikethrough);
                    break;
                case "IsAntiWhite":
                    OnPropertyChanged(() => IsAntiWhite);
                    break;
                case "TextAlignment":
                    OnPropertyChanged(() => TextAlignment);
                    break;
                case "TextDirection":
                    OnPropertyChanged(() => TextDirection);
                    break;
                default:
                    break;
            }
        }

        #region Z Index
        /// <summary>
        /// Raises every selected element one step in Z order, including locked ones, and records
        /// all of them as a single undo step.
        /// </summary>
        public void LayerUp()
        {
            UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
            // ToList copies the selection so the loop is not affected if a property change on an
            // item alters the collection.
            foreach (var item in this.ToList())
            {
                Dictionary<string, object> oldValues = item.GetCurrentValues();
                item.ZIndex++;
                AddOperationRecord(updatePropertysOperationList, item, oldValues);
            }
            Owner.AddOperationRecord(updatePropertysOperationList);
        }
        /// <summary>
        /// Collects the text elements the text-style properties act on: direct TextElementViewModel
        /// members, plus the text elements returned by any member implementing
        /// ITextElementViewModelCollection; other members contribute nothing, so the list can be
        /// empty even when the selection is not.
        /// </summary>
        protected List<TextElementViewModel> GetTextElements()
        {
            List<TextElementViewModel> textElementViewModels = new List<TextElementViewModel>();
            foreach (var item in Items)
            {
                if (item is TextElementViewModel)
                {
                    textElementViewModels.Add(item as TextElementViewModel);
                }
                else if (item is ITextElementViewModelCollection)
                {
                    // Members that contain text elements are flattened here, so style edits reach
                    // the nested text rather than the container itself.
                    textElementViewModels.AddRange((item as ITextElementViewModelCollection).GetTextElementViewModels());
                }
            }
            return textElementViewModels;
        }
        /// <summary>
        /// Same object as OwnerDocument; the undo and layout code goes through this name.
        /// </summary>
        public DocumentViewModel Owner => OwnerDocument;
        /// <summary>
        /// Lowers every selected element one step in Z order, locked ones included, as one undo
        /// step.
        /// </summary>
        public void LayerDown()
        {
            UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
            foreach (var item in this.ToList())
            {
                Dictionary<string, object> oldValues = item.GetCurrentValues();
                item.ZIndex--;
                AddOperationRecord(updatePropertysOperationList, item, oldValues);
            }
            Owner.AddOperationRecord(updatePropertysOperationList);
        }
        /// <summary>
        /// Puts every selected element on the same Z index, so their relative stacking among
        /// themselves is no longer ordered by Z index.
        /// </summary>
        public void SetZindex(int index)
        {
            UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
            foreach (var item in this.ToList())
            {
                Dictionary<string, object> oldValues = item.GetCurrentValues();
                item.ZIndex = index;
                AddOperationRecord(updatePropertysOperationList, item, oldValues);
            }
            Owner.AddOperationRecord(updatePropertysOperationList);
        }
        #endregion

        #region Size
        /// <summary>
        /// Shared width of the selection: the first item's width if every item matches exactly,
        /// otherwise null; an empty selection also gives null.
        /// </summary>
        public double? Width
        {
            get
            {
                if (this.Count > 0)
                {
                    var w = this[0].Width;
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (w != this[i].Width)
                        {
                            return null;
                        }
                    }
                    return w;
                }
                return null;
            }
            set
            {
                // A null value (the mixed state echoed back from the UI) changes nothing, but the
                // notification below still fires so the binding re-reads the real state.
                if (value != null)
                {
                    UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
                    foreach (var item in this.ToList())
                    {
                        // Elements that cannot be resized in width are skipped and get no undo
                        // entry.
                        if (item.CanUpdateWidth)
                        {
                            var oldValues = item.GetCurrentValues();
                            item.Width = value.Value;
                            AddOperationRecord(updatePropertysOperationList, item, oldValues);
                        }
                    }
                    Owner.AddOperationRecord(updatePropertysOperationList);
                }
                OnPropertyChanged(() => Width);
            }
        }

        /// <summary>
        /// True when the selection is empty or its members disagree, so the height editor stays
        /// enabled for mixed selections; only when all members report false does it return false.
        /// </summary>
        public bool CanUpdateHeight
        {
            get
            {
                if (this.Count > 0)
                {
                    var itemList = this.Items.ToList();
                    var ret = itemList[0].CanUpdateHeight;
                    for (int i = 1; i < itemList.Count; i++)
                    {
                        // A disagreement returns true at once without checking the rest.
                        if (ret != itemList[i].CanUpdateHeight)
                        {
                            return true;
                        }
                    }
                    return ret;
                }
                return true;
            }
        }

        /// <summary>
        /// Same rule as CanUpdateHeight for width: empty or mixed gives true, unanimous gives the
        /// shared value.
        /// </summary>
        public bool CanUpdateWidth
        {
            get
            {
                if (this.Count > 0)
                {
                    var itemList = this.Items.ToList();
                    var ret = itemList[0].CanUpdateWidth;
                    for (int i = 1; i < itemList.Count; i++)
                    {
                        if (ret != itemList[i].CanUpdateWidth)
                        {
                            return true;
                        }
                    }
                    return ret;
                }
                return true;
            }
        }

        /// <summary>
        /// Shared height: the first item's height if all items match, otherwise null; empty gives
        /// null.
        /// </summary>
        public double? Height
        {
            get
            {
                if (this.Count > 0)
                {
                    var w = this[0].Height;

                    for (int i = 1; i < this.Count; i++)
                    {
                        if (w != this[i].Height)
                        {
                            return null;
                        }
                    }
                    return w;
                }
                return null;
            }
            // Writes the height only to members that allow it; a null value skips the write but
            // still raises the notification.
            set
            {
                if (value != null)
                {
                    UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
                    foreach (var item in this.ToList())
                    {
                        if (item.CanUpdateHeight)
                        {
                            var oldValues = item.GetCurrentValues();
                            item.Height = value.Value;
                            AddOperationRecord(updatePropertysOperationList, item, oldValues);
                        }
                    }
                    Owner.AddOperationRecord(updatePropertysOperationList);
                }
                OnPropertyChanged(() => Height);
            }
        }
        /// <summary>
        /// Shared Left: the first item's Left if all items share it, otherwise null; empty gives
        /// null.
        /// </summary>
        public double? Left
        {
            get
            {
                if (this.Count > 0)
                {
                    var val = this[0].Left;
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (val != this[i].Left)
                        {
                            return null;
                        }
                    }
                    return val;
                }
                return null;
            }
            // Moves every member to the same Left, locked ones included, as one undo step.
            set
            {
                if (value != null)
                {
                    UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
                    foreach (var item in this.ToList())
                    {
                        var oldValues = item.GetCurrentValues();
                        item.Left = value.Value;
                        AddOperationRecord(updatePropertysOperationList, item, oldValues);
                    }
                    Owner.AddOperationRecord(updatePropertysOperationList);
                }
                OnPropertyChanged(() => Left);
            }
        }
        /// <summary>
        /// Shared Top, resolved like Left: equal values give the value, mixed or empty give null.
        /// </summary>
        public double? Top
        {
            get
            {
                if (this.Count > 0)
                {
                    var val = this[0].Top;
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (val != this[i].Top)
                        {
                            return null;
                        }
                    }
                    return val;
                }
                return null;
            }
            // Sets every member's Top, ignoring IsLocked, and records the batch as one undo entry.
            set
            {
                if (value != null)
                {
                    UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
                    foreach (var item in this.ToList())
                    {
                        var oldValues = item.GetCurrentValues();
                        item.Top = value.Value;
                        AddOperationRecord(updatePropertysOperationList, item, oldValues);
                    }
                    Owner.AddOperationRecord(updatePropertysOperationList);
                }
                OnPropertyChanged(() => Top);
            }
        }


        /// <summary>
        /// Shared rotation angle: the first item's angle if all members agree, otherwise null.
        /// </summary>
        public double? RotateAngle
        {
            get
            {
                if (this.Count > 0)
                {
                    var val = this[0].RotateAngle;
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (val != this[i].RotateAngle)
                        {
                            return null;
                        }
                    }
                    return val;
                }
                return null;
            }
            // Rotates every member to the same absolute angle rather than adding to each one's
            // current angle.
            set
            {
                if (value != null)
                {
                    UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
                    foreach (var item in this.ToList())
                    {
                        var oldValues = item.GetCurrentValues();
                        item.RotateAngle = value.Value;
                        AddOperationRecord(updatePropertysOperationList, item, oldValues);
                    }
                    Owner.AddOperationRecord(updatePropertysOperationList);
                }
                OnPropertyChanged(() => RotateAngle);
            }
        }
        #endregion

        #region Font
        /// <summary>
        /// Reads only text elements, nested ones included; for example sizes 12, 12 give 12, while
        /// 12 and 14 give the 12 fallback, the same value as a uniform 12.
        /// </summary>
        public double FontSize
        {
            get
            {
                var items = GetTextElements();
                if (items.Count > 0)
                {
                    var val = items[0].FontSize;
                    for (int i = 1; i < items.Count; i++)
                    {
                        if (val != items[i].FontSize)
                        {
                            return _defaultFontSize;
                        }
                    }
                    return val;
                }
                return _defaultFontSize;
            }
            // Unlike most setters there is no null guard, since the value is a plain double; the
            // batch is pushed to the owner even when the selection holds no text elements.
            set
            {
                var items = GetTextElements();
                UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
                foreach (TextElementViewModel item in items)
                {
                    Dictionary<string, object> oldValues = item.GetCurrentValues();
                    item.FontSize = value;
                    AddOperationRecord(updatePropertysOperationList, item, oldValues);
                }
                Owner.AddOperationRecord(updatePropertysOperationList);
                OnPropertyChanged(() => FontSize);
            }
        }
        /// <summary>
        /// Shared font family of the text elements, or null when they differ or there are none.
        /// </summary>
        public FontFamily? FontFamily
        {
            get
            {
                var items = GetTextElements();
                if (items.Count > 0)
                {
                    var val = items[0].FontFamily;
                    for (int i = 1; i < items.Count; i++)
                    {
                        // Families are compared by their string form, so two distinct FontFamily
                        // instances with the same text count as equal.
                        if (val.ToString() != items[i].FontFamily.ToString())
                        {
                            return null;
                        }
                    }
                    return val;
                }
                return null;
            }
            // Passes the value straight to each text element, so a null value is written to the
            // items as well.
            set
            {
                var items = GetTextElements();
                UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
                foreach (TextElementViewModel item in items)
                {
                    Dictionary<string, object> oldValues = item.GetCurrentValues();
                    item.FontFamily = value;
                    AddOperationRecord(updatePropertysOperationList, item, oldValues);
                }
                Owner.AddOperationRecord(updatePropertysOperationList);
                OnPropertyChanged(() => FontFamily);
            }
        }
        #endregion

        #region State
        /// <summary>
        /// Shared lock state; a mixed or empty selection reads as false, never null, so a toggle
        /// bound to it shows unlocked.
        /// </summary>
        public bool? IsLocked
        {
            get
            {
                var itemList = this.ToList();
                if (itemList.Count > 0)
                {
                    var val = itemList[0].IsLocked;
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (val != itemList[i].IsLocked)
                        {
                            // Disagreement ends the scan and reports false.
                            return false;
                        }
                    }
                    return val;
                }
                return false;
            }
            // Locks or unlocks every member; a null value writes nothing but still raises the
            // notification.
            set
            {
                if (value != null)
                {
                    var itemList = this.ToList();
                    UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
                    foreach (var item in itemList)
                    {
                        Dictionary<string, object> oldValues = item.GetCurrentValues();
                        item.IsLocked = value.Value;
                        AddOperationRecord(updatePropertysOperationList, item, oldValues);
                    }
                    Owner.AddOperationRecord(updatePropertysOperationList);
                }
                OnPropertyChanged(() => IsLocked);

            }
        }

        /// <summary>
        /// Shared print flag; a mixed or empty selection reads as true, unlike the lock state which
        /// falls back to false.
        /// </summary>
        public bool? IsPrint
        {
            get
            {
                var itemList = this.ToList();
                if (itemList.Count > 0)
                {
                    var val = itemList[0].IsPrint;
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (val != itemList[i].IsPrint)
                        {
                            return true;
                        }
                    }
                    return val;
                }
                return true;
            }
            // Sets the print flag on every member as one undo step when a non-null value is given.
            set
            {
                if (value != null)
                {
                    var itemList = this.ToList();
                    UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
                    foreach (var item in itemList)
                    {
                        Dictionary<string, object> oldValues = item.GetCurrentValues();
                        item.IsPrint = value.Value;
                        AddOperationRecord(updatePropertysOperationList, item, oldValues);
                    }
                    Owner.AddOperationRecord(updatePropertysOperationList);
                }
                OnPropertyChanged(() => IsPrint);
            }
        }

        /// <summary>
        /// Shared carve flag; unlike IsLocked and IsPrint this returns null for a mixed or empty
        /// selection, giving a three-state display.
        /// </summary>
        public bool? IsCarve
        {
            get
            {
                var itemList = this.ToList();
                if (itemList.Count > 0)
                {
                    var val = itemList[0].IsCarve;
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (val != itemList[i].IsCarve)
                        {
                            return null;
                        }
                    }
                    return val;
                }
                return null;
            }
            // Writes the carve flag to every member, without consulting IsCarvePropertyEnabled.
            set
            {
                if (value != null)
                {
                    var itemList = this.ToList();
                    UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
                    foreach (var item in itemList)
                    {
                        Dictionary<string, object> oldValues = item.GetCurrentValues();
                        item.IsCarve = value.Value;
                        AddOperationRecord(updatePropertysOperationList, item, oldValues);
                    }
                    Owner.AddOperationRecord(updatePropertysOperationList);
                }
                OnPropertyChanged(() => IsCarve);

            }
        }
        /// <summary>
        /// True only when no member has the carve property disabled, so an empty selection gives
        /// true.
        /// </summary>
        public bool IsCarvePropertyEnabled
        {
            get
            {
                var itemList = this.ToList();
                foreach (var item in itemList)
                {
                    if (!item.IsCarvePropertyEnabled )
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        #region Text
        /// <summary>
        /// Shared bold flag across text elements, nested ones included; mixed or none reads as
        /// false, so the Edit toggle turns a mixed selection bold.
        /// </summary>
        public bool? IsBold
        {
            get
            {
                var itemList = GetTextElements();
                if (itemList.Count > 0)
                {
                    var val = itemList[0].IsBold;
                    for (int i = 1; i < itemList.Count; i++)
                    {
                        if (val != itemList[i].IsBold)
                        {
                            return false;
                        }
                    }
                    return val;
                }
                return false;
            }
            // Applies bold to every text element, so a container's nested text is changed rather
            // than the container.
            set
            {
                if (value != null)
                {
                    var itemList = GetTextElements();
                    UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
                    foreach (var item in itemList)
                    {
                        Dictionary<string, object> oldValues = item.GetCurrentValues();
                        item.IsBold = value.Value;
                        AddOperationRecord(updatePropertysOperationList, item, oldValues);
                    }
                    Owner.AddOperationRecord(updatePropertysOperationList);
                }
                OnPropertyChanged(() => IsBold);

            }
        }
        /// <summary>
        /// Underline state of the text elements, false when mixed or when there are none.
        /// </summary>
        public bool? IsUnderLine
        {
            get
            {
                var itemList = GetTextElements();
                if (itemList.Count > 0)
                {
                    var val = itemList[0].IsUnderLine;
                    for (int i = 1; i < itemList.Count; i++)
                    {
                        if (val != itemList[i].IsUnderLine)
                        {
                            return false;
                        }
                    }
                    return val;
                }
                return false;
            }
            // Sets underline on each text element and records the batch as one undo entry.
            set
            {
                if (value != null)
                {
                    var itemList = GetTextElements();
                    UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
                    foreach (var item in itemList)
                    {
                        Dictionary<string, object> oldValues = item.GetCurrentValues();
                        item.IsUnderLine = value.Value;
                        AddOperationRecord(updatePropertysOperationList, item, oldValues);
                    }
                    Owner.AddOperationRecord(updatePropertysOperationList);
                }
                OnPropertyChanged(() => IsUnderLine);

            }
        }
        /// <summary>
        /// Strikethrough state resolved like IsBold: unanimous value, otherwise false.
        /// </summary>
        public bool? IsStrikethrough
        {
            get
            {
                var itemList = GetTextElements();
                if (itemList.Count > 0)
                {
                    var val = itemList[0].IsStrikethrough;
                    for (int i = 1; i < itemList.Count; i++)
                    {
                        if (val != itemList[i].IsStrikethrough)
                        {
                            return false;
                        }
                    }
                    return val;
                }
                return false;
            }
            // Sets strikethrough on each text element when a non-null value is given.
            set
            {
                if (value != null)
                {
                    var itemList = GetTextElements();
                    UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
                    foreach (var item in itemList)
                    {
                        Dictionary<string, object> oldValues = item.GetCurrentValues();
                        item.IsStrikethrough = value.Value;
                        AddOperationRecord(updatePropertysOperationList, item, oldValues);
                    }
                    Owner.AddOperationRecord(updatePropertysOperationList);
                }
                OnPropertyChanged(() => IsStrikethrough);
            }
        }
        /// <summary>
        /// Unlike the other text flags this reads every selected element, not just text elements;
        /// mixed or empty gives false.
        /// </summary>
        public bool? IsAntiWhite
        {
            get
            {
                var itemList = this.ToList();
                if (itemList.Count > 0)
                {
                    var val = itemList[0].IsAntiWhite;
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (val != itemList[i].IsAntiWhite)
                        {
                            return false;
                        }
                    }
                    return val;
                }
                return false;
            }
            // Writes to all members of the selection, text or not.
            set
            {
                if (value != null)
                {
                    var itemList = this.ToList();
                    UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
                    foreach (var item in itemList)
                    {
                        Dictionary<string, object> oldValues = item.GetCurrentValues();
                        item.IsAntiWhite = value.Value;
                        AddOperationRecord(updatePropertysOperationList, item, oldValues);
                    }
                    Owner.AddOperationRecord(updatePropertysOperationList);
                }
                OnPropertyChanged(() => IsAntiWhite);

            }
        }

        /// <summary>
        /// Shared horizontal mirror state of all members; mixed or empty reads as false.
        /// </summary>
        public bool? IsHorizontalMirror
        {
            get
            {
                var itemList = this.ToList();
                if (itemList.Count > 0)
                {
                    var ret = itemList[0].IsHorizontalMirror;
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (ret != itemList[i].IsHorizontalMirror)
                        {
                            return false;
                        }
                    }
                    return ret;
                }
                return false;
            }
            // Only elements with CanFlip are mirrored; the others keep their state and get no undo
            // entry.
            set
            {
                if (value != null)
                {
                    var itemList = this.ToList();
                    UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
                    foreach (var item in itemList)
                    {
                        if (item.CanFlip)
                        {
                            Dictionary<string, object> oldValues = item.GetCurrentValues();
                            item.IsHorizontalMirror = value.Value;
                            AddOperationRecord(updatePropertysOperationList, item, oldValues);
                        }
                    }
                    // When no member can flip, the method returns here, so neither an undo record
                    // nor the IsHorizontalMirror notification is produced.
                    if (updatePropertysOperationList.Count == 0)
                    {
                        return;
                    }
                    Owner.AddOperationRecord(updatePropertysOperationList);
                }
                OnPropertyChanged(() => IsHorizontalMirror);

            }
        }

        /// <summary>
        /// Shared vertical mirror state, resolved like IsHorizontalMirror.
        /// </summary>
        public bool? IsVerticalMirror
        {
            get
            {
                var itemList = this.ToList();
                if (itemList.Count > 0)
                {
                    var ret = itemList[0].IsVerticalMirror;
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (ret != itemList[i].IsVerticalMirror)
                        {
                            return false;
                        }
                    }
                    return ret;
                }
                return false;
            }
            // Mirrors only CanFlip members and, when none can flip, returns before recording or
            // notifying.
            set
            {
                if (value != null)
                {
                    var itemList = this.ToList();
                    UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
                    foreach (var item in itemList)
                    {
                        if (item.CanFlip)
                        {
                            Dictionary<string, object> oldValues = item.GetCurrentValues();
                            item.IsVerticalMirror = value.Value;
                            AddOperationRecord(updatePropertysOperationList, item, oldValues);
                        }
                    }
                    if (updatePropertysOperationList.Count == 0)
                    {
                        return;
                    }
                    Owner.AddOperationRecord(updatePropertysOperationList);
                }
                OnPropertyChanged(() => IsVerticalMirror);

            }
        }
        /// <summary>
        /// Shared italic flag over text elements; mixed or none reads as false.
        /// </summary>
        public bool? IsItalics
        {
            get
            {
                var itemList = GetTextElements();
                if (itemList.Count > 0)
                {
                    var ret = itemList[0].IsItalics;
                    for (int i = 1; i < itemList.Count; i++)
                    {
                        if (ret != itemList[i].IsItalics)
                        {
                            return false;
                        }
                    }
                    return ret;
                }
                return false;
            }
            // Applies italic to each text element as one undo step.
            set
            {
                if (value != null)
                {
                    var itemList = GetTextElements();
                    UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
                    foreach (var item in itemList)
                    {
                        Dictionary<string, object> oldValues = item.GetCurrentValues();
                        item.IsItalics = value.Value;
                        AddOperationRecord(updatePropertysOperationList, item, oldValues);
                    }
                    Owner.AddOperationRecord(updatePropertysOperationList);
                }
                OnPropertyChanged(() => IsItalics);
            }
        }

        /// <summary>
        /// Shared text alignment, or null when the text elements differ or there are none.
        /// </summary>
        public TextAlignment? TextAlignment
        {
            get
            {
                var itemList = GetTextElements();
                if (itemList.Count > 0)
                {
                    var ret = itemList[0].TextAlignment;
                    for (int i = 1; i < itemList.Count; i++)
                    {
                        if (ret != itemList[i].TextAlignment)
                        {
                            return null;
                        }
                    }
                    return ret;
                }
                return null;
            }
            // Sets the same alignment on every text element; null writes nothing.
            set
            {
                if (value != null)
                {
                    var itemList = GetTextElements();
                    UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
                    foreach (var item in itemList)
                    {
                        Dictionary<string, object> oldValues = item.GetCurrentValues();
                        item.TextAlignment = value.Value;
                        AddOperationRecord(updatePropertysOperationList, item, oldValues);
                    }
                    Owner.AddOperationRecord(updatePropertysOperationList);
                }
                OnPropertyChanged(() => TextAlignment);
            }
        }
        #endregion
        #endregion
        /// <summary>
        /// Each read builds a new RelayCommand bound to Edit; the command parameter string picks
        /// the action.
        /// </summary>
        public ICommand EditCommand
        {
            get { return new RelayCommand<string>(Edit); }
        }
        /// <summary>
        /// Dispatches a command string to a property toggle or alignment method; strings not listed
        /// do nothing.
        /// </summary>
        public void Edit(string? arg)
        {

            switch (arg)
            {
                #region Text
                case "IsBold":
                    // Toggles read the aggregate with null treated as false, so a mixed selection
                    // (which reads as false) is switched on for all members.
                    IsBold = !(IsBold??false);
                    break;
                case "IsAntiWhite":
                    IsAntiWhite = !(IsAntiWhite??false);
                    break;
                case "IsItalics":
                    IsItalics = !(IsItalics ?? false);
                    break;
                case "IsStrikethrough":
                    IsStrikethrough = !(IsStrikethrough?? false);
                    break;
                case "IsUnderLine":
                    IsUnderLine = !(IsUnderLine ?? false);
                    break;
                case "TextAlignment.Left":
                    TextAlignment = Avalonia.Media.TextAlignment.Left;
                    break;
                case "TextAlignment.Right":
                    TextAlignment = Avalonia.Media.TextAlignment.Right;
                    break;
                case "TextAlignment.Center":
                    TextAlignment = Avalonia.Media.TextAlignment.Center;
                    break;
                case "TextAlignment.Justify":
                    TextAlignment = Avalonia.Media.TextAlignment.Justify;
                    break;
                // Steps the font size one entry up or down the FontSizes list rather than by a
                // fixed amount.
                case "FontSize+":
                    UpdateFontSize(true);
                    break;
                case "FontSize-":
                    UpdateFontSize(false);
                    break;
                #endregion
                #region Alignment
                // Arranges the selected elements relative to each other or to the page or column
                // edge; see the matching method.
                case "Alignment.Left":
                    SetAlignmentLeft();
                    break;
                case "Alignment.Right":
                    SetAlignmentRight();
                    break;
                case "Alignment.Top":
                    SetAlignmentTop();
                    break;
                case "Alignment.Bottom":
                    SetAlignmentBottom();
                    break;
                case "Alignment.HorizontalCenter":
                    SetAlignmentHorizontalCenter();
                    break;
                case "Alignment.VerticalCenter":
                    SetAlignmentVerticalCenter();
                    break;
                case "Alignment.HorizontalSplit":
                    SetAlignmentHorizontalSplit();
                    break;
                case "Alignment.VerticalSplit":
                    SetAlignmentVerticalSplit();
                    break;
                // Mirroring toggles share the mixed-reads-as-false rule, so a partly mirrored
                // selection becomes fully mirrored.
                case "IsHorizontalMirror":
                    IsHorizontalMirror = !(IsHorizontalMirror??false);
                    break;
                case "IsVerticalMirror":
                    IsVerticalMirror = !(IsVerticalMirror??false);
                    break;
                    #endregion
            }
        }
        /// <summary>
        /// Moves to the next or previous entry in FontSizes; the list is expected to be in
        /// ascending order and non-empty, since an empty list leaves the index at -1 for the
        /// lookup.
        /// </summary>
        public void UpdateFontSize(bool isBigger)
        {
            var size = FontSize;
            // An exact match uses its own position; otherwise the nearest entry at or below the
            // current size is found below.
            var cursorPointer = FontSizes.IndexOf(size);
            // Example with sizes 8, 10, 12, 14, 18 and a current 13: the scan stops at 14, leaving
            // cursor 2 (12), so bigger gives 14 and smaller gives 10.
            if (cursorPointer < 0)
            {
                cursorPointer = 0;
                //从小到大遍历各级字号，但不要超过当前
                for (int i = 0; i < FontSizes.Count; i++)
                {
                    if (FontSizes[i] > size)
                    {
                        break;
                    }
                    else
                    {
                        cursorPointer = i;
                    }
                }
            }
            // A size below every entry leaves the cursor at 0, so shrinking stays at the smallest
            // size after clamping.
            var index = cursorPointer;
            if (isBigger)
            {
                index++;
            }
            else
            {
                index--;
            }
            // Clamping keeps the index inside the list, so at the largest size growing re-applies
            // that size instead of failing.
            if (index >= FontSizes.Count)
            {
                index = FontSizes.Count - 1;
            }
            else if (index < 0)
            {
                index = 0;
            }
            // Setting FontSize writes every text element and records one undo step.
            var newSize = FontSizes[index];
            FontSize = newSize;
        }

        /// <summary>
        /// Replaces the collection's PropertyChanged event; OnPropertyChanged(string) below raises
        /// this event.
        /// </summary>
        protected override event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Turns a lambda such as () =&gt; FontSize into the name "FontSize"; the lambda body must
        /// be a plain member access or the cast throws.
        /// </summary>
        protected virtual void OnPropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> changedProperty)
        {
            var propertyName = ((System.Linq.Expressions.MemberExpression)changedProperty.Body).Member.Name;
            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Raises PropertyChanged only when there is at least one handler.
        /// </summary>
        protected virtual void OnPropertyChanged(string changedProperty)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(changedProperty));
            }
        }

        #region Alignment

        /// <summary>
        /// Nudges every unlocked member left by value (Left decreases); locked members are skipped
        /// and get no undo entry.
        /// </summary>
        public void MoveLeft(double value)
        {
            UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
            foreach (var item in this.ToList())
            {
                if (!item.IsLocked)
                {
                    Dictionary<string, object> oldValues = item.GetCurrentValues();
                    item.Left -= value;
                    AddOperationRecord(updatePropertysOperationList, item, oldValues);
                }
            }
            Owner.AddOperationRecord(updatePropertysOperationList);
        }
        /// <summary>
        /// Nudges unlocked members up by value, decreasing Top.
        /// </summary>
        public void MoveTop(double value)
        {
            UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
            foreach (var item in this.ToList())
            {
                if (!item.IsLocked)
                {
                    Dictionary<string, object> oldValues = item.GetCurrentValues();
                    item.Top -= value;
                    AddOperationRecord(updatePropertysOperationList, item, oldValues);
                }
            }
            Owner.AddOperationRecord(updatePropertysOperationList);
        }
        /// <summary>
        /// Nudges unlocked members right by value, increasing Left.
        /// </summary>
        public void MoveRight(double value)
        {
            UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
            foreach (var item in this.ToList())
            {
                if (!item.IsLocked)
                {
                    Dictionary<string, object> oldValues = item.GetCurrentValues();
                    item.Left += value;
                    AddOperationRecord(updatePropertysOperationList, item, oldValues);
                }
            }
            Owner.AddOperationRecord(updatePropertysOperationList);
        }
        /// <summary>
        /// Nudges unlocked members down by value, increasing Top.
        /// </summary>
        public void MoveBottom(double value)
        {
            UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
            foreach (var item in this.ToList())
            {
                if (!item.IsLocked)
                {
                    Dictionary<string, object> oldValues = item.GetCurrentValues();
                    item.Top += value;
                    AddOperationRecord(updatePropertysOperationList, item, oldValues);
                }
            }
            Owner.AddOperationRecord(updatePropertysOperationList);
        }
        /// <summary>
        /// Second half of every edit: snapshots the element after the change and pairs it with the
        /// snapshot taken before, so the recorded operation holds both states.
        /// </summary>
        void AddOperationRecord(UpdatePropertysOperationList updatePropertysOperationList, DocumentElementViewModel item, Dictionary<string, object> oldValues)
        {
            Dictionary<string, object> newValues = item.GetCurrentValues();
            UpdatePropertysOperation operation = new UpdatePropertysOperation(item, oldValues, newValues);
            updatePropertysOperationList.Add(operation);
        }
        /// <summary>
        /// Aligns unlocked members' left edges: to the leftmost member when several are selected,
        /// otherwise to the page's left (0) or, with multiple columns, to the left edge of the
        /// column holding the single element.
        /// </summary>
        public void SetAlignmentLeft()
        {
            UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
            var list = this.ToList();
            // An empty selection does nothing.
            if (this.Count < 1)
            {
                return;
            }
            // 0 is the page's left edge and is the target when one element is selected in a
            // single-column layout.
            double pos = 0;
            if (list.Count > 1)
            {
                // With several members the target is the smallest DisplayLeft among them, so the
                // leftmost element stays put.
                pos = list.Min(i => i.DisplayLeft);
            }
            else if (Owner.EditColumnCount > 1)
            {
                // Single element in a multi-column layout snaps to the left edge of its own
                // column.
                pos = GetLeftEdge(this.Items.First().DisplayRect);
            }
            foreach (var item in list)
            {
                if (!item.IsLocked)
                {
                    Dictionary<string, object> oldValues = item.GetCurrentValues();
                    item.DisplayLeft = pos;
                    AddOperationRecord(updatePropertysOperationList, item, oldValues);
                }
            }
            // When all members are locked nothing was recorded, and no empty undo step is pushed.
            if (updatePropertysOperationList.Count <= 0)
            {
                return;
            }
            Owner.AddOperationRecord(updatePropertysOperationList);
        }
        /// <summary>
        /// Aligns right edges to the rightmost member, the content's right edge or the current
        /// column's right edge, depending on layout and selection size.
        /// </summary>
        public void SetAlignmentRight()
        {
            if (this.Count < 1)
            {
                return;
            }
            UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
            // In auto-width documents laid out horizontally the target is the right edge of all
            // document elements, selected or not.
            if (Owner.IsAutoWidth && Owner.IsDocumentDirectionEnabled && Owner.DocumentDirection == DocumentDirection.Horizontal)
            {
                // With one or no element in the document there is nothing to align against.
                if (Owner.Elements.Count <= 1)
                {
                    return;
                }
                var list = this.ToList();
                var pos = Owner.Elements.Max(i => i.DisplayRect.Right);
                foreach (var item in list)
                {
                    if (!item.IsLocked)
                    {
                        Dictionary<string, object> oldValues = item.GetCurrentValues();
                        // Places the element so its right edge meets pos; no minimum is applied in
                        // this branch.
                        item.DisplayLeft = pos - item.DisplayWidth;
                        AddOperationRecord(updatePropertysOperationList, item, oldValues);
                    }
                }
            }
            else
            {
                // The content width is taken from the first selected element's OwnerDocument, not
                // from Owner.
                var win = this.First().OwnerDocument;
                var list = this.ToList();
                // Example: RenderWidth 100 with margins 5 and 5 gives a target right edge of 90.
                double pos = win.RenderWidth - win.ContentMargin.Left - win.ContentMargin.Right;
                // Several members align to the largest right edge among them, so the rightmost
                // element does not move.
                if (list.Count > 1)
                {
                    pos = list.Max(i => i.DisplayRect.Right);
                }
                else if (Owner.EditColumnCount > 1)
                {
                    // A single element in a multi-column layout aligns to the right edge of its
                    // own column.
                    pos = GetRightEdge(list.First().DisplayRect);
                }
                foreach (var item in list)
                {
                    if (!item.IsLocked)
                    {
                        Dictionary<string, object> oldValues = item.GetCurrentValues();
                        // minLeft is the leftmost allowed position: 0, or the column's left edge
                        // for a single element in a multi-column layout.
                        double minLeft = 0;
                        if (list.Count == 1 && Owner.EditColumnCount > 1)
                        {
                            minLeft = GetLeftEdge(item.DisplayRect);
                        }
                        // A single element wider than the space between minLeft and pos is first
                        // shrunk to fit, if it can change width; example: target 90, minLeft 0,
                        // width 120 becomes 90.
                        if (list.Count == 1)
                        {
                            var minWidth = pos - minLeft;
                            if (minWidth > 0 && item.CanUpdateWidth && item.Width > minWidth)
                            {
                                item.Width = minWidth;
                            }
                        }
                        // Example: pos 90, width 30 gives DisplayLeft 60; the Max keeps an element
                        // that is still too wide from crossing minLeft.
                        item.DisplayLeft = Math.Max(minLeft, pos - item.DisplayWidth);
                        AddOperationRecord(updatePropertysOperationList, item, oldValues);
                    }
                }
            }
            if (updatePropertysOperationList.Count <= 0)
            {
                return;
            }
            Owner.AddOperationRecord(updatePropertysOperationList);
        }

        /// <summary>
        /// Aligns top edges: to the topmost member when several are selected, otherwise to 0 or,
        /// with multiple rows, to the top of the element's row.
        /// </summary>
        public void SetAlignmentTop()
        {
            if (this.Count < 1)
            {
                return;
            }
            UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
            var list = this.ToList();
            // 0 is the page top and is the target for one element in a single-row layout.
            double pos = 0;
            if (list.Count > 1)
            {
                pos = list.Min(i => i.DisplayTop);
            }
            else if (Owner.EditRowCount > 1)
            {
                pos = GetTopEdge(list.First().DisplayRect);
            }
            foreach (var item in list)
            {
                if (!item.IsLocked)
                {
                    Dictionary<string, object> oldValues = item.GetCurrentValues();
                    item.DisplayTop = pos;
                    AddOperationRecord(updatePropertysOperationList, item, oldValues);
                }
            }
            if (updatePropertysOperationList.Count <= 0)
            {
                return;
            }
            Owner.AddOperationRecord(updatePropertysOperationList);
        }

        /// <summary>
        /// Aligns bottom edges, mirroring SetAlignmentRight on the vertical axis.
        /// </summary>
        public void SetAlignmentBottom()
        {
            if (this.Count < 1)
            {
                return;
            }
            UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
            // In auto-width vertical documents the target is the lowest bottom edge of all
            // document elements, and tops are clamped at 0.
            if (Owner.IsAutoWidth && Owner.IsDocumentDirectionEnabled && Owner.DocumentDirection == DocumentDirection.Vertical)
            {
                if (Owner.Elements.Count <= 1)
                {
                    return;
                }
                var pos = Owner.Elements.Max(e => e.DisplayRect.Bottom);
                foreach (var item in this.ToList())
                {
                    if (!item.IsLocked)
                    {
                        Dictionary<string, object> oldValues = item.GetCurrentValues();
                        item.DisplayTop = Math.Max(0, pos - item.DisplayHeight);
                        AddOperationRecord(updatePropertysOperationList, item, oldValues);
                    }
                }
            }
            else
            {
                var win = this.First().OwnerDocument;
                var list = this.ToList();
                // Default target is the content height: RenderHeight minus top and bottom margins
                // of the first selected element's document.
                double pos = win.RenderHeight - win.ContentMargin.Top - win.ContentMargin.Bottom;
                if (list.Count > 1)
                {
                    pos = list.Max(i => i.DisplayRect.Bottom);
                }
                else if (Owner.EditRowCount > 1)
                {
                    pos = GetBottomEdge(list.First().DisplayRect);
                }
                foreach (var item in this.ToList())
                {
                    if (!item.IsLocked)
                    {
                        Dictionary<string, object> oldValues = item.GetCurrentValues();
                        double minTop = 0;
                        if (list.Count == 1 && Owner.EditRowCount > 1)
                        {
                            minTop = GetTopEdge(item.DisplayRect);
                        }
                        // A lone element taller than the space between minTop and pos is shrunk to
                        // fit when its height can change.
                        if (list.Count == 1)
                        {
                            var minHeight = pos - minTop;
                            if (minHeight > 0 && item.CanUpdateHeight && item.Height > minHeight)
                            {
                                item.Height = minHeight;
                            }
                        }
                        // Puts the bottom edge on pos, but never above minTop.
                        item.DisplayTop = Math.Max(minTop, pos - item.DisplayHeight);
                        AddOperationRecord(updatePropertysOperationList, item, oldValues);
                    }
                }
            }
            if (updatePropertysOperationList.Count <= 0)
            {
                return;
            }
            Owner.AddOperationRecord(updatePropertysOperationList);
        }

        /// <summary>
        /// Centers unlocked members horizontally, either between the other document elements or
        /// within the content width of the page or column.
        /// </summary>
        public void SetAlignmentHorizontalCenter()
        {
            if (this.Count < 1)
            {
                return;
            }
            UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
            // Auto-width horizontal documents center on the span of the elements outside the
            // selection; if there are none, nothing happens.
            if (Owner.IsAutoWidth && Owner.IsDocumentDirectionEnabled && Owner.DocumentDirection == DocumentDirection.Horizontal)
            {
                // Selected elements are excluded so their own positions do not shift the center
                // they are moved to.
                var elements = Owner.Elements.Where(e => !this.Contains(e)).ToList();
                if (elements.Count < 1)
                {
                    return;
                }
                // Running minimum and maximum over the others' ActualRect; maxRight starts at 0,
                // so right edges are measured from 0 upward.
                var minLeft = double.MaxValue;
                var maxRight = 0.0;
                foreach (var element in elements)
                {
                    var eRect = element.ActualRect;
                    if (eRect.Left < minLeft)
                    {
                        minLeft = eRect.Left;
                    }
                    if (eRect.Right > maxRight)
                    {
                        maxRight = eRect.Right;
                    }
                }
                // center holds minLeft + maxRight, twice the midpoint, and is halved below.
                var center = minLeft + maxRight;
                foreach (var item in this.ToList())
                {
                    if (!item.IsLocked)
                    {
                        Dictionary<string, object> oldValues = item.GetCurrentValues();
                        // Example: others spanning 10 to 110 give 120; an element 20 wide gets
                        // DisplayLeft (120 - 20) / 2 = 50, so it spans 50 to 70 around midpoint
                        // 60.
                        item.DisplayLeft = (center - item.DisplayWidth) / 2;
                        AddOperationRecord(updatePropertysOperationList, item, oldValues);
                    }
                }
            }
            else
            {
                // Otherwise each element is centered on its own within the content width of the
                // first selected element's document.
                var win = this.First().OwnerDocument;
                foreach (var item in this.ToList())
                {
                    if (!item.IsLocked)
                    {
                        Dictionary<string, object> oldValues = item.GetCurrentValues();
                        double left = 0;
                        // With several columns the element is centered inside its current column,
                        // offset by that column's left edge.
                        if (Owner.EditColumnCount > 1)
                        {
                            left = GetLeftEdge(item.DisplayRect);
                        }
                        // Example: RenderWidth 200, margins 10 and 10, width 40, one column gives
                        // 0 + (180 - 40) / 2 = 70.
                        item.DisplayLeft = left + (win.RenderWidth - win.ContentMargin.Left - win.ContentMargin.Right - item.DisplayWidth) / 2;
                        AddOperationRecord(updatePropertysOperationList, item, oldValues);
                    }
                }
            }
            if (updatePropertysOperationList.Count <= 0)
            {
                return;
            }
            Owner.AddOperationRecord(updatePropertysOperationList);
        }

        /// <summary>
        /// Centers unlocked members vertically, the vertical counterpart of
        /// SetAlignmentHorizontalCenter.
        /// </summary>
        public void SetAlignmentVerticalCenter()
        {
            if (this.Count < 1)
            {
                return;
            }
            UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
            // Auto-width vertical documents center on the vertical span of the unselected
            // elements; with none, the method returns.
            if (Owner.IsAutoWidth && Owner.IsDocumentDirectionEnabled && Owner.DocumentDirection == DocumentDirection.Vertical)
            {
                var elements = Owner.Elements.Where(e => !this.Contains(e)).ToList();
                if (elements.Count < 1)
                {
                    return;
                }
                var minTop = double.MaxValue;
                var maxBottom = 0.0;
                foreach (var element in elements)
                {
                    var eRect = element.ActualRect;
                    if (eRect.Top < minTop)
                    {
                        minTop = eRect.Top;
                    }
                    if (eRect.Bottom > maxBottom)
                    {
                        maxBottom = eRect.Bottom;
                    }
                }
                // Sum of top and bottom, halved when placing each element, so its middle lands on
                // the midpoint.
                var center = minTop + maxBottom;
                foreach (var item in this.ToList())
                {
                    if (!item.IsLocked)
                    {
                        Dictionary<string, object> oldValues = item.GetCurrentValues();
                        item.DisplayTop = (center - item.DisplayHeight) / 2;
                        AddOperationRecord(updatePropertysOperationList, item, oldValues);
                    }
                }
            }
            else
            {
                var win = this.First().OwnerDocument;
                foreach (var item in this.ToList())
                {
                    if (!item.IsLocked)
                    {
                        Dictionary<string, object> oldValues = item.GetCurrentValues();
                        double top = 0;
                        if (Owner.EditRowCount > 1)
                        {
                            top = GetTopEdge(item.DisplayRect);
                        }
                        // Centers inside the content height, offset by the row's top edge when
                        // there are several rows.
                        item.DisplayTop = top + (win.RenderHeight - win.ContentMargin.Bottom - win.ContentMargin.Top - item.DisplayHeight) / 2;
                        AddOperationRecord(updatePropertysOperationList, item, oldValues);
                    }
                }
            }
            if (updatePropertysOperationList.Count <= 0)
            {
                return;
            }
            Owner.AddOperationRecord(updatePropertysOperationList);
        }

        /// <summary>
        /// Spreads the middle members evenly between the two outer ones so every gap is equal;
        /// needs at least three members.
        /// </summary>
        public void SetAlignmentHorizontalSplit()
        {
            // With two or fewer there are no inner elements to move.
            if (this.Count <= 2)
            {
                return;
            }
            UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
            var list = this.ToList();
            // The left anchor is the member with the smallest right edge.
            DocumentElementViewModel left = list.First();
            foreach (var item in list)
            {
                if (item.DisplayRect.Right < left.DisplayRect.Right)
                {
                    left = item;
                }
            }
            list.Remove(left);
            // The right anchor is, among the rest, the member with the largest DisplayLeft; both
            // anchors stay where they are.
            DocumentElementViewModel right = list.First();
            foreach (var item in list)
            {
                if (item.DisplayLeft > right.DisplayLeft)
                {
                    right = item;
                }
            }
            list.Remove(right);
            // Free space between the anchors minus the middle widths, split into count + 1 gaps;
            // example: anchors at 100 and 400 with two 50-wide items give (300 - 100) / 3 ≈ 66.67.
            var space = (right.DisplayLeft - left.DisplayRect.Right - list.Sum(i => i.DisplayWidth)) / (list.Count + 1);

            // Middle items are placed in selection order, not sorted by position; continuing the
            // example they land at 166.67 and 283.33.
            var eleRight = left.DisplayRect.Right;
            for (int i = 0; i < list.Count; i++)
            {
                var item = list[i];
                // A locked middle item is skipped and neither its gap nor its width is added, so
                // the next item takes its place in the sequence.
                if (!item.IsLocked)
                {
                    Dictionary<string, object> oldValues = item.GetCurrentValues();
                    eleRight += space;
                    item.DisplayLeft = eleRight;
                    eleRight += list[i].DisplayWidth;
                    AddOperationRecord(updatePropertysOperationList, item, oldValues);
                }
            }
            if (updatePropertysOperationList.Count <= 0)
            {
                return;
            }
            Owner.AddOperationRecord(updatePropertysOperationList);
        }

        /// <summary>
        /// Vertical version of SetAlignmentHorizontalSplit: the member with the smallest bottom and
        /// the one with the largest top anchor, and the rest are stacked with equal gaps.
        /// </summary>
        public void SetAlignmentVerticalSplit()
        {
            if (this.Count <= 2)
            {
                return;
            }
            UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
            var list = this.ToList();
            DocumentElementViewModel top = list.First();
            foreach (var item in list)
            {
                if (item.DisplayRect.Bottom < top.DisplayRect.Bottom)
                {
                    top = item;
                }
            }
            list.Remove(top);
            DocumentElementViewModel bottom = list.First();
            foreach (var item in list)
            {
                if (item.DisplayTop > bottom.DisplayTop)
                {
                    bottom = item;
                }
            }
            list.Remove(bottom);
            // Gap is the space between the anchors left after the middle heights, divided by count
            // + 1.
            var space = (bottom.DisplayTop - top.DisplayRect.Bottom - list.Sum(i => i.DisplayHeight)) / (list.Count + 1);
            var eleBottom = top.DisplayRect.Bottom;
            for (int i = 0; i < list.Count; i++)
            {
                var item = list[i];
                if (!item.IsLocked)
                {
                    Dictionary<string, object> oldValues = item.GetCurrentValues();
                    eleBottom += space;
                    item.DisplayTop = eleBottom;
                    eleBottom += list[i].DisplayHeight;
                    AddOperationRecord(updatePropertysOperationList, item, oldValues);
                }
            }
            if (updatePropertysOperationList.Count <= 0)
            {
                return;
            }
            Owner.AddOperationRecord(updatePropertysOperationList);
        }
        #endregion

        #region reset info
        /// <summary>
        /// True when the selection holds any text element, directly or inside a member exposing
        /// text elements.
        /// </summary>
        public bool ContainsTextElement()
        {
            var texts = GetTextElements();
            return texts.Count > 0;
        }
        #endregion

        #region RotateAngle

        /// <summary>
        /// Left edge of the column containing the rectangle's left side, or 0 in a single-column
        /// layout.
        /// </summary>
        public double GetLeftEdge(Avalonia.Rect elementRect)
        {
            if (Owner.EditColumnCount > 1)
            {
                // A column's stride is its render width plus the space after it.
                var columnWidth = Owner.RenderWidth + Owner.ColumnSpace;
                // Example: RenderWidth 100, ColumnSpace 20, three columns: left 250 gives
                // floor(250 / 120) = 2, so the edge is 240; the index is clamped to 0 through
                // count - 1.
                var columnIndex = Math.Floor(elementRect.Left / columnWidth);
                columnIndex = Math.Max(0, columnIndex);
                columnIndex = Math.Min(Owner.EditColumnCount - 1, columnIndex);
                return columnIndex * columnWidth;
            }
            return 0;
        }
        /// <summary>
        /// Right edge of the column containing the rectangle's right side, excluding the trailing
        /// column space; 0 in a single-column layout.
        /// </summary>
        public double GetRightEdge(Avalonia.Rect elementRect)
        {
            if (Owner.EditColumnCount > 1)
            {
                var columnWidth = Owner.RenderWidth + Owner.ColumnSpace;
                // Ceiling picks the column the right side ends in; the index is clamped to 1
                // through the column count.
                var columnIndex = Math.Ceiling(elementRect.Right / columnWidth);
                columnIndex = Math.Max(1, columnIndex);
                columnIndex = Math.Min(Owner.EditColumnCount, columnIndex);
                // Example: stride 120, space 20: right 130 gives ceiling 2, so the edge is 240 -
                // 20 = 220.
                return columnIndex * columnWidth - Owner.ColumnSpace;
            }
            return 0;
        }
        /// <summary>
        /// Top edge of the row containing the rectangle's top, computed like GetLeftEdge with
        /// RenderHeight and RowSpace; 0 with one row.
        /// </summary>
        public double GetTopEdge(Avalonia.Rect elementRect)
        {
            if (Owner.EditRowCount > 1)
            {
                var rowHeight = Owner.RenderHeight + Owner.RowSpace;
                var rowIndex = Math.Floor(elementRect.Top / rowHeight);
                rowIndex = Math.Max(0, rowIndex);
                rowIndex = Math.Min(Owner.EditRowCount - 1, rowIndex);
                return rowIndex * rowHeight;
            }
            return 0;
        }
        /// <summary>
        /// Bottom edge of the row containing the rectangle's bottom, excluding RowSpace, computed
        /// like GetRightEdge; 0 with one row.
        /// </summary>
        public double GetBottomEdge(Avalonia.Rect elementRect)
        {
            if (Owner.EditRowCount > 1)
            {
                var rowHeight = Owner.RenderHeight + Owner.RowSpace;
                var rowIndex = Math.Ceiling(elementRect.Bottom / rowHeight);
                rowIndex = Math.Max(1, rowIndex);
                rowIndex = Math.Min(Owner.EditRowCount, rowIndex);
                return rowIndex * rowHeight - Owner.RowSpace;
            }
            return 0;
        }

        /// <summary>
        /// Bounding rectangle of all members' DisplayRect values, or null for an empty selection.
        /// </summary>
        public Avalonia.Rect? SelectedRect
        {
            get
            {
                var itemList = this.ToList();
                if (itemList.Count == 0)
                {
                    return null;
                }
                // Starting from the extreme values makes the first rectangle set all four bounds.
                double left = double.MaxValue;
                double right = double.MinValue;
                double top = double.MaxValue;
                double bottom = double.MinValue;
                foreach (var item in itemList)
                {
                    var rect = item.DisplayRect;
                    if (rect.Left < left)
                    {
                        left = rect.Left;
                    }
                    // Right and bottom are computed as origin plus size.
                    var r = rect.Left + rect.Width;
                    if (r > right)
                    {
                        right = r;
                    }
                    if (rect.Top < top)
                    {
                        top = rect.Top;
                    }
                    var b = rect.Top + rect.Height;
                    if (b > bottom)
                    {
                        bottom = b;
                    }
                }
                return new Avalonia.Rect(left, top, right - left, bottom - top);
            }
        }
        /// <summary>
        /// Forwarded from the owner document, so the selection allows free rotation exactly when
        /// the document does.
        /// </summary>
        public virtual Boolean IsAnyAngleRotateEnabled => OwnerDocument.IsAnyAngleRotateEnabled;

        #endregion

        #region Drag
        /// <summary>
        /// Records each member's Left and Top at the start of a drag; must be called before
        /// OnDragMoveEnd, which needs this snapshot.
        /// </summary>
        public void OnDragMoveStart()
        {
            // A fresh map per drag discards any snapshot left over from an earlier drag.
            _itemsPositions = new Dictionary<object, Dictionary<string, object>>();
            foreach (var item in this.ToList())
            {
                Dictionary<string, object> propertys = new Dictionary<string, object>();
                propertys["Left"] = item.Left;
                propertys["Top"] = item.Top;
                _itemsPositions[item] = propertys;
            }
        }
        /// <summary>
        /// Turns the drag into one undo step holding only the members whose Left or Top actually
        /// changed; without a prior start it records nothing.
        /// </summary>
        public void OnDragMoveEnd()
        {
            if (_itemsPositions != null)
            {
                UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
                foreach (var item in this.ToList())
                {
                    // Members added to the selection after the drag began have no snapshot and are
                    // left out.
                    if (_itemsPositions.ContainsKey(item))
                    {
                        var propertys = _itemsPositions[item];
                        Dictionary<string, object> newPropertys = new Dictionary<string, object>();
                        newPropertys["Left"] = item.Left;
                        newPropertys["Top"] = item.Top;
                        // IsChanged compares the before and after values, so elements that did not
                        // move add no entry.
                        if (item.IsChanged(propertys, newPropertys))
                        {
                            updatePropertysOperationList.Add(new UpdatePropertysOperation(item, propertys, newPropertys));
                        }
                    }
                }
                // A drag that moved nothing pushes no undo record.
                if (updatePropertysOperationList.Count > 0)
                {
                    Owner.AddOperationRecord(updatePropertysOperationList);
                }
            }
            // Clears the snapshot so a later end without a start records nothing.
            _itemsPositions = null;
        }
        #endregion
        /// <summary>
        /// Size ladder used by UpdateFontSize: the owner's list, or the static
        /// DocumentViewModel.DefFontSizes when there is no owner.
        /// </summary>
        public List<double> FontSizes
        {
            get
            {
                if (OwnerDocument == null)
                {
                    return DocumentViewModel.DefFontSizes;
                }
                return OwnerDocument.FontSizes;
            }
        }
        /// <summary>
        /// Shared text direction of the text elements, null when they differ or there are none.
        /// </summary>
        public norlenex.Util.TextDirection? TextDirection
        {
            get
            {
                var items = GetTextElements();
                if (items.Count > 0)
                {
                    var val = items[0].TextDirection;
                    for (int i = 1; i < items.Count; i++)
                    {
                        if (val != items[i].TextDirection)
                        {
                            return null;
                        }
                    }
                    return val;
                }
                return null;
            }
            set
            {
                if (value != null)
                {
                    var items = GetTextElements();
                    UpdatePropertysOperationList updatePropertysOperationList = new UpdatePropertysOperationList();
                    foreach (TextElementViewModel item in items)
                    {
                        Dictionary<string, object> oldValues = item.GetCurrentValues();
                        item.TextDirection = value.Value;
                        AddOperationRecord(updatePropertysOperationList, item, oldValues);
                    }
                    Owner.AddOperationRecord(updatePropertysOperationList);
                }
                OnPropertyChanged(() => TextDirection);
                // After a direction change the width and height edit flags are re-raised too, so
                // bound editors re-read them.
                OnPropertyChanged(() => CanUpdateHeight);
                OnPropertyChanged(() => CanUpdateWidth);
            }
        }
    }
}
