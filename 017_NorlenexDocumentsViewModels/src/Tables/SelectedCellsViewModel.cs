/*
 * Holds the cells currently selected in one table and presents them to the view as a single
 * text-formatting target. Each getter reads the matching property of every cell. It reports a
 * common value only when all cells agree, and otherwise a fallback: 12 for size, null for font and
 * alignment, false for the flags. Each setter writes the value into a copy of the cell list and
 * then raises change notifications through the expression-based OnPropertyChanged helper.
 * UpdateTextPropertyCommand passes toolbar strings to UpdateTextProperty, which toggles a flag,
 * sets an alignment or steps the font size through FontSizes.
 */
namespace Norlenex.Documents.ViewModels.Tables
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using Norlenex.Documents.Elements;
    using Norlenex.Documents.ViewModels.DataBindings;
    using Utils.MVVM;

    /// <summary>
    /// 选中的单元格集合
    /// </summary>
    public class SelectedCellsViewModel : ObservableCollection<TableCellViewModel>
    {
        /// <summary>
        /// Table whose selection this is; its OwnerDocument supplies the document and the font size
        /// list.
        /// </summary>
        private TableViewModel _ownerTable;
        /// <summary>
        /// Size reported when nothing is selected or the selected cells differ in size;
        /// UpdateFontSize then steps from this value.
        /// </summary>
        private const double _defaultFontSize = 12;

        /// <summary>
        /// 初始化选中单元格容器。
        /// </summary>
        /// <param name="table"></param>
        public SelectedCellsViewModel(TableViewModel table)
        {
            // Goes through the property setter so the properties that depend on the owner table
            // raise change notifications.
            this.OwnerTable = table;
        }

        /// <summary>
        /// 单元格所在文档
        /// </summary>
        public DocumentViewModel OwnerDocument
        {
            get
            {
                // Reads through OwnerTable, so OwnerTable must be set before this is read.
                return this.OwnerTable.OwnerDocument;
            }
        }

        /// <summary>
        /// 单元格所在表格
        /// </summary>
        public TableViewModel OwnerTable
        {
            get
            {
                return _ownerTable;
            }

            private set
            {
                // Assigning the same table again returns early and raises no notifications.
                if (Equals(_ownerTable, value))
                {
                    return;
                }

                _ownerTable = value;
                // OwnerDocument, FontSizes, UpdateTextPropertyCommand and ShowMergeSplit all
                // depend on the owner table, so each is announced after the field changes.
                this.OnPropertyChanged(() => this.OwnerDocument);
                this.OnPropertyChanged(() => this.FontSizes);
                this.OnPropertyChanged(() => this.UpdateTextPropertyCommand);
                this.OnPropertyChanged(() => this.ShowMergeSplit);
                this.OnPropertyChanged(() => this.OwnerTable);
            }
        }

        /// <summary>
        /// 是否显示 合并表格，拆分表格 菜单项
        /// </summary>
        public bool ShowMergeSplit
        {
            get
            {
                // False only when the owner table is a terminal panel, which hides the merge and
                // split menu entries for it.
                return !(this.OwnerTable is Terminals.TerminalPanelViewModel);
            }
        }

        /// <summary>
        /// 选中的字体大小
        /// </summary>
        public double FontSize
        {
            get
            {
                if (this.Count > 0)
                {
                    double fs = this[0].FontSize;
                    for (int i = 1; i < this.Count; i++)
                    {
                        // Every cell is compared with the first, and the first mismatch ends the
                        // scan with the default: sizes 12, 14, 12 report 12, and so do 10, 14,
                        // even though neither selection is uniform.
                        if (fs != this[i].FontSize)
                        {
                            return _defaultFontSize;
                        }
                    }

                    return fs;
                }

                // An empty selection also reports the default size.
                return _defaultFontSize;
            }

            set
            {
                // Returns when every cell already has the value; on an empty selection All is
                // true, so nothing is written or announced.
                if (this.All(c => c.FontSize == value))
                {
                    return;
                }

                // Iterates a ToList copy, so the loop does not enumerate the live collection while
                // cell setters run.
                foreach (TableCellViewModel cell in this.ToList())
                {
                    cell.FontSize = value;
                }

                // The command is announced along with the value; its getter builds a new
                // RelayCommand, so bindings receive a fresh instance.
                this.OnPropertyChanged(() => this.FontSize);
                this.OnPropertyChanged(() => this.UpdateTextPropertyCommand);
                this.OnPropertyChanged(() => this.FontSize);
            }
        }

        /// <summary>
        /// 选中的字体
        /// </summary>
        public FontFamily FontFamily
        {
            get
            {
                if (this.Count > 0)
                {
                    FontFamily f = this[0].FontFamily;
                    for (int i = 1; i < this.Count; i++)
                    {
                        // Fonts are compared by their string form, so two distinct FontFamily
                        // objects with the same text count as equal; any mismatch yields null.
                        if (f.ToString() != this[i].FontFamily.ToString())
                        {
                            return null;
                        }
                    }

                    return f;
                }

                // Null stands for both an empty and a mixed selection.
                return null;
            }

            set
            {
                // Compares against the combined getter value, so with a mixed selection (null) any
                // non-null font is written to every cell.
                if (Equals(this.FontFamily, value))
                {
                    return;
                }

                foreach (TableCellViewModel cell in this.ToList())
                {
                    cell.FontFamily = value;
                }

                this.OnPropertyChanged(() => this.FontFamily);
                this.OnPropertyChanged(() => this.FontFamily);
            }
        }

        /// <summary>
        /// 选中字体是否加粗
        /// </summary>
        public bool? IsBold
        {
            get
            {
                if (this.Count > 0)
                {
                    bool f = this[0].IsBold;
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (f != this[i].IsBold)
                        {
                            // A mixed selection reports false, not null, so a toggle through
                            // UpdateTextProperty turns bold on for every cell: one bold cell and
                            // one plain cell give false, and !false sets both bold.
                            return false;
                        }
                    }

                    return f;
                }

                // An empty selection also reports false, which UpdateTextProperty turns into true;
                // with no cells the setter then writes nothing.
                return false;
            }

            set
            {
                if (Equals(this.IsBold, value))
                {
                    return;
                }

                // The getter never returns null, so a null value always passes the check above;
                // the cells are then left unchanged, but notifications are still raised.
                if (value != null)
                {
                    foreach (TableCellViewModel cell in this.ToList())
                    {
                        cell.IsBold = (bool)value;
                    }
                }

                this.OnPropertyChanged(() => this.IsBold);
                this.OnPropertyChanged(() => this.UpdateTextPropertyCommand);
                this.OnPropertyChanged(() => this.IsBold);
            }
        }

        /// <summary>
        /// 选中字体是否下划线
        /// </summary>
        public bool? IsUnderLine
        {
            get
            {
                if (this.Count > 0)
                {
                    bool f = this[0].IsUnderLine;
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (f != this[i].IsUnderLine)
                        {
                            // Same rule as IsBold: a mixed selection reports false, so toggling
                            // underlines every cell.
                            return false;
                        }
                    }

                    return f;
                }

                return false;
            }

            set
            {
                if (Equals(this.IsUnderLine, value))
                {
                    return;
                }

                // A null value leaves every cell as it is and only raises notifications.
                if (value != null)
                {
                    foreach (TableCellViewModel cell in this.ToList())
                    {
                        cell.IsUnderLine = (bool)value;
                    }
                }

                this.OnPropertyChanged(() => this.IsUnderLine);
                this.OnPropertyChanged(() => this.UpdateTextPropertyCommand);
                this.OnPropertyChanged(() => this.IsUnderLine);
            }
        }

        /// <summary>
        /// 选中字体是否有删除线
        /// </summary>
        public bool? IsStrikethrough
        {
            get
            {
                if (this.Count > 0)
                {
                    bool f = this[0].IsStrikethrough;
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (f != this[i].IsStrikethrough)
                        {
                            // A mixed selection reports false, so toggling strikes through every
                            // cell.
                            return false;
                        }
                    }

                    return f;
                }

                return false;
            }

            set
            {
                if (Equals(this.IsStrikethrough, value))
                {
                    return;
                }

                if (value != null)
                {
                    foreach (TableCellViewModel cell in this.ToList())
                    {
                        cell.IsStrikethrough = (bool)value;
                    }
                }

                this.OnPropertyChanged(() => this.IsStrikethrough);
                this.OnPropertyChanged(() => this.UpdateTextPropertyCommand);
                this.OnPropertyChanged(() => this.IsStrikethrough);
            }
        }

        /// <summary>
        /// 选中字体是否反白
        /// </summary>
        public bool? IsAntiWhite
        {
            get
            {
                if (this.Count > 0)
                {
                    bool f = this[0].IsAntiWhite;
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (f != this[i].IsAntiWhite)
                        {
                            // A mixed or empty selection reports false, as for the other flags.
                            return false;
                        }
                    }

                    return f;
                }

                return false;
            }

            set
            {
                if (Equals(this.IsAntiWhite, value))
                {
                    return;
                }

                if (value != null)
                {
                    foreach (TableCellViewModel cell in this.ToList())
                    {
                        cell.IsAntiWhite = (bool)value;
                    }
                }

                // Unlike the other flags, this setter does not announce UpdateTextPropertyCommand
                // again.
                this.OnPropertyChanged(() => this.IsAntiWhite);
                this.OnPropertyChanged(() => this.IsAntiWhite);
            }
        }

        /// <summary>
        /// 选中字体是否斜体
        /// </summary>
        public bool? IsItalics
        {
            get
            {
                if (this.Count > 0)
                {
                    bool f = this[0].IsItalics;
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (f != this[i].IsItalics)
                        {
                            // A mixed selection reports false, so toggling makes every cell
                            // italic.
                            return false;
                        }
                    }

                    return f;
                }

                return false;
            }

            set
            {
                if (Equals(this.IsItalics, value))
                {
                    return;
                }

                if (value != null)
                {
                    foreach (TableCellViewModel cell in this.ToList())
                    {
                        cell.IsItalics = (bool)value;
                    }
                }

                this.OnPropertyChanged(() => this.IsItalics);
                this.OnPropertyChanged(() => this.UpdateTextPropertyCommand);
                this.OnPropertyChanged(() => this.IsItalics);
            }
        }

        /// <summary>
        /// 选中对齐
        /// </summary>
        public TextAlignment? TextAlignment
        {
            get
            {
                if (this.Count > 0)
                {
                    // Alignment reports null for both an empty and a mixed selection, unlike the
                    // flags, which report false.
                    var f = this[0].TextAlignment;
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (f != this[i].TextAlignment)
                        {
                            return null;
                        }
                    }

                    return f;
                }

                return null;
            }

            set
            {
                if (Equals(this.TextAlignment, value))
                {
                    return;
                }

                // A null value keeps each cell's alignment and only raises notifications.
                if (null != value)
                {
                    foreach (TableCellViewModel cell in this.ToList())
                    {
                        cell.TextAlignment = value.Value;
                    }
                }

                this.OnPropertyChanged(() => this.TextAlignment);
                this.OnPropertyChanged(() => this.TextAlignment);
            }
        }

        /// <summary>
        /// A command for update text property(include FontWeight, TextDecorations and etc).
        /// </summary>
        public ICommand UpdateTextPropertyCommand
        {
            get
            {
                // A new RelayCommand is created on each read; its string parameter is the name
                // that UpdateTextProperty switches on.
                return new RelayCommand<string>(this.UpdateTextProperty);
            }
        }

        /// <summary>
        /// Update text property.
        /// </summary>
        /// <param name="propertyName"></param>
        public void UpdateTextProperty(string propertyName)
        {
            // Flags are toggled from the combined value, alignments are set outright, and
            // FontSize+ and FontSize- step through the size list; other names, including null,
            // fall to the default branch and do nothing.
            switch (propertyName)
            {
                case "IsBold":
                    // The getter never returns null, so the negation is never null either, and the
                    // setter always writes the cells.
                    this.IsBold = !this.IsBold;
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
                default:
                    break;
            }
        }

        /// <summary>
        /// 更新字体大小
        /// </summary>
        /// <param name="isBigger">是否增加字体大小</param>
        public void UpdateFontSize(bool isBigger)
        {
            double currentSize = this.FontSize;
            // Looks for the current size in the list; when it is absent, the loop below picks the
            // last entry that is not larger.
            int index = this.FontSizes.IndexOf(currentSize);
            if (index < 0)
            {
                index = 0;
                // For a list 8, 10, 12, 14 and a current size of 11: IndexOf gives -1, the scan
                // stops at 12 and leaves index 1 (10), so growing gives 12 and shrinking gives 8.
                // A size below every entry leaves index 0.
                for (int i = 0; i < this.FontSizes.Count; i++)
                {
                    if (this.FontSizes[i] > currentSize)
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

            // Clamps to the ends, so growing at the largest size or shrinking at the smallest
            // keeps that size; the indexing below needs at least one entry in the list.
            if (newIndex >= this.FontSizes.Count)
            {
                newIndex = this.FontSizes.Count - 1;
            }
            else if (newIndex < 0)
            {
                newIndex = 0;
            }

            double newSize = this.FontSizes[newIndex];
            // Goes through the FontSize setter, which writes every selected cell and raises the
            // notifications.
            this.FontSize = newSize;
        }

        #region INotifyPropertyChanged members

        /// <summary>
        /// Event that raised when property was changed.
        /// </summary>
        protected override event PropertyChangedEventHandler PropertyChanged
        {
            // Forwards to the collection's own event, so subscribers receive both the collection's
            // notifications and those raised by the helper below.
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }

        /// <summary>
        /// This method for support 'property changed'. The calling implementation with a typical callback example:
        /// <code>
        /// this.OnPropertyChanged(() => this.MyProperty);
        /// </code>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="changedProperty">The changed property.</param>
        protected virtual void OnPropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> changedProperty)
        {
            {
                // Takes the member name from the lambda body, so the argument must be a direct
                // property access such as () => this.FontSize; any other expression fails this
                // cast.
                string propName = ((System.Linq.Expressions.MemberExpression)changedProperty.Body).Member.Name;
                base.OnPropertyChanged(new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// 选中的单元格是否可以设置反白
        /// </summary>
        /// <returns>能够设置反白返回true，否则返回false</returns>
        public virtual bool CanAntiWhite()
        {
            // Returns false unconditionally; derived types can override it.
            return false;
        }

        public void OnPropertyChanged()
        {
        }
        #endregion

        /// <summary>
        /// 字体大小集合
        /// </summary>
        public List<double> FontSizes
        {
            get
            {
                if (this.OwnerDocument == null)
                {
                    // Without an owning document, the document type's default size list is used.
                    return DocumentViewModel.DefFontSizes;
                }
                else
                {
                    return this.OwnerDocument.FontSizes;
                }
            }
        }
    }
}
