/*
 * Presents the selected table cells as a single formatting target, so one control can read and set
 * font size, family, bold, italics, underline, strikethrough, anti-white and alignment for all of
 * them at once. Each getter compares every selected cell with the first one and returns a fallback
 * when they differ or nothing is selected. Each setter writes the value to every cell and then
 * raises one change notification. UpdateTextProperty maps string command parameters onto these
 * setters, and UpdateFontSize steps through the owner document's font-size list. Notifications go
 * through this class's own PropertyChanged event, which overrides the base collection's event.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using norlenex.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Norlenex.Document.Views.ViewModels.Tables
{
    public class SelectedCellsViewModel : System.Collections.ObjectModel.ObservableCollection<TableCellViewModel>
    {
        /// <summary>
        /// FontSize returns this when the selection is empty or the cells have different sizes. It
        /// is only a display fallback and is never written to the cells.
        /// </summary>
        private const double _defaultFontSize = 12;
        /// <summary>
        /// The owner table is set once here. OwnerDocument and FontSizes both reach the document
        /// through it.
        /// </summary>
        public SelectedCellsViewModel(TableViewModel table)
        {
            this.OwnerTable = table;
        }

        public DocumentViewModel OwnerDocument => this.OwnerTable.OwnerDocument;
        public TableViewModel OwnerTable { get; private set; }

        /// <summary>
        /// Cells at 12, 12 and 12 give 12. Cells at 12 and 14 also give the fallback 12, so a mixed
        /// selection looks the same as a uniform size-12 one.
        /// </summary>
        public double FontSize
        {
            get
            {
                if (this.Count > 0)
                {
                    var fontSize = this[0].FontSize;
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (fontSize != this[i].FontSize)
                        {
                            return _defaultFontSize;
                        }
                    }

                    return fontSize;

                }

                return _defaultFontSize;
            }
            set
            {
                // Walks a copy of the selection, so the loop is not disturbed if the collection
                // changes while the cells are being updated.
                foreach (var para in this.ToList())
                {
                    para.FontSize = value;
                }
                // Raised once, after every cell has been updated. The expression overload turns
                // the lambda into the name "FontSize".
                this.OnPropertyChanged(() => FontSize);
            }
        }

        /// <summary>
        /// Families are compared by their ToString text, so two different FontFamily objects with
        /// the same text count as equal. A mixed or empty selection gives null.
        /// </summary>
        public FontFamily FontFamily
        {
            get
            {
                if (this.Count > 0)
                {
                    var value = this[0].FontFamily;
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (value.ToString() != this[i].FontFamily.ToString())
                        {
                            return null;
                        }
                    }

                    return value;

                }

                return null;
            }
            set
            {
                foreach (var para in this.ToList())
                {
                    para.FontFamily = value;
                }
                this.OnPropertyChanged(() => FontFamily);
            }
        }

        /// <summary>
        /// A mixed or empty selection reads as false rather than null. Toggling through
        /// UpdateTextProperty therefore makes a mixed selection entirely bold.
        /// </summary>
        public bool? IsBold
        {
            get
            {
                if (this.Count > 0)
                {
                    var value = this[0].IsBold;
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (value != this[i].IsBold)
                        {
                            return false;
                        }
                    }

                    return value;

                }

                return false;
            }
            set
            {
                // A null value changes no cell but still raises the notification, so bound
                // controls read the current state again.
                if (value.HasValue)
                {
                    foreach (var para in this.ToList())
                    {
                        para.IsBold = value.Value;
                    }
                }

                this.OnPropertyChanged(() => IsBold);
            }
        }

        /// <summary>
        /// Uses the same rules as IsBold: a mixed or empty selection reads as false, and writing
        /// null changes no cell.
        /// </summary>
        public bool? IsUnderLine
        {
            get
            {
                if (this.Count > 0)
                {
                    var value = this[0].IsUnderLine;
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (value != this[i].IsUnderLine)
                        {
                            return false;
                        }
                    }

                    return value;

                }

                return false;
            }
            set
            {
                if (value.HasValue)
                {
                    foreach (var para in this.ToList())
                    {
                        para.IsUnderLine = value.Value;
                    }
                }

                this.OnPropertyChanged(() => IsUnderLine);
            }
        }

        public bool? IsStrikethrough
        {
            get
            {
                if (this.Count > 0)
                {
                    var value = this[0].IsStrikethrough;
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (value != this[i].IsStrikethrough)
                        {
                            return false;
                        }
                    }

                    return value;

                }

                return false;
            }
            set
            {
                if (value.HasValue)
                {
                    foreach (var para in this.ToList())
                    {
                        para.IsStrikethrough = value.Value;
                    }
                }

                this.OnPropertyChanged(() => IsStrikethrough);
            }
        }

        /// <summary>
        /// Uses the IsBold pattern. UpdateTextProperty has no case for this property, so it changes
        /// only when set directly.
        /// </summary>
        public bool? IsAntiWhite
        {
            get
            {
                if (this.Count > 0)
                {
                    var value = this[0].IsAntiWhite;
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (value != this[i].IsAntiWhite)
                        {
                            return false;
                        }
                    }

                    return value;

                }

                return false;
            }
            set
            {
                if (value.HasValue)
                {
                    foreach (var para in this.ToList())
                    {
                        para.IsAntiWhite = value.Value;
                    }
                }

                this.OnPropertyChanged(() => IsAntiWhite);
            }
        }

        public bool? IsItalics
        {
            get
            {
                if (this.Count > 0)
                {
                    var value = this[0].IsItalics;
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (value != this[i].IsItalics)
                        {
                            return false;
                        }
                    }

                    return value;

                }

                return false;
            }
            set
            {
                if (value.HasValue)
                {
                    foreach (var para in this.ToList())
                    {
                        para.IsItalics = value.Value;
                    }
                }

                this.OnPropertyChanged(() => IsItalics);
            }
        }

        /// <summary>
        /// Unlike the boolean properties, a mixed or empty selection yields null here. Callers can
        /// therefore tell a mixed selection apart from a real alignment.
        /// </summary>
        public TextAlignment? TextAlignment
        {
            get
            {
                if (this.Count > 0)
                {
                    var value = this[0].TextAlignment;
                    for (int i = 1; i < this.Count; i++)
                    {
                        if (value != this[i].TextAlignment)
                        {
                            return null;
                        }
                    }

                    return value;

                }

                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    foreach (var para in this.ToList())
                    {
                        para.TextAlignment = value.Value;
                    }
                }



                this.OnPropertyChanged(() => TextAlignment);
            }
        }

        /// <summary>
        /// A new RelayCommand is built each time this is read. Its string parameter is passed
        /// straight to UpdateTextProperty.
        /// </summary>
        public ICommand UpdateTextPropertyCommand => new RelayCommand<string>(UpdateTextProperty);
        /// <summary>
        /// Style names toggle the matching property. The "TextAlignment.*" strings set that
        /// alignment on every cell, and "FontSize+" or "FontSize-" step the size. Any other string
        /// does nothing. The nameof labels stay equal to the cell property names.
        /// </summary>
        public void UpdateTextProperty(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(TableCellViewModel.IsBold):
                    // With a mixed selection IsBold reads false, so this toggle sets every cell to
                    // bold.
                    IsBold = !IsBold;
                    break;
                case nameof(TableCellViewModel.IsItalics):
                    IsItalics = !IsItalics;
                    break;
                case nameof(TableCellViewModel.IsStrikethrough):
                    IsStrikethrough = !IsStrikethrough;
                    break;
                case nameof(TableCellViewModel.IsUnderLine):
                    IsUnderLine = !IsUnderLine;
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
                case "FontSize+":
                    this.UpdateFontSize(true);
                    break;
                case "FontSize-":
                    this.UpdateFontSize(false);
                    break;
            }
        }

        /// <summary>
        /// Finds the current size in FontSizes and moves one entry up or down, clamped to the ends
        /// of the list. The result is written to every cell through the FontSize setter. A mixed
        /// selection reads as 12, so stepping starts from 12.
        /// </summary>
        public void UpdateFontSize(bool isBigger)
        {
            double fontSize = this.FontSize;
            int currentIndex = this.FontSizes.IndexOf(fontSize);
            // IndexOf needs an exact double match. A size not in the list starts from the largest
            // entry not above it, and the scan assumes the list is ascending. With [8, 10, 12, 14]
            // and size 11, the scan stops at 12 and leaves index 1 (10). Bigger then gives 12 and
            // smaller gives 8. A size below every entry stays at index 0.
            if (currentIndex < 0)
            {
                currentIndex = 0;
                //找到真正的起始字号
                for (int i = 0; i < this.FontSizes.Count; i++)
                {
                    if (this.FontSizes[i] > fontSize)
                    {
                        break;
                    }
                    currentIndex = i;
                }
            }

            var newIndex = currentIndex;
            if (isBigger)
            {
                newIndex = newIndex + 1;
            }
            else
            {
                newIndex = newIndex - 1;
            }

            // Clamping makes the first and last entries the limits, so "FontSize+" at the largest
            // size leaves the size unchanged.
            if (newIndex >= this.FontSizes.Count)
            {
                newIndex = this.FontSizes.Count - 1;
            }
            else if (newIndex < 0)
            {
                newIndex = 0;
            }


            var newFontSize = this.FontSizes[newIndex];

            this.FontSize = newFontSize;
        }

        /// <summary>
        /// Overriding the event sends this class's notifications and the base collection's Count
        /// and indexer notifications to the same subscribers. The base notifications arrive through
        /// the overridden OnPropertyChanged below.
        /// </summary>
        protected override event PropertyChangedEventHandler PropertyChanged;

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            this.PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Reads the property name from a lambda such as () =&gt; FontSize. The body must be a
        /// plain member access, or the cast throws. Nothing is built when no handler is attached.
        /// </summary>
        protected virtual void OnPropertyChanged<T>(Expression<Func<T>> changedProperty)
        {
            if (this.PropertyChanged != null)
            {
                var propertyName = ((MemberExpression)changedProperty.Body).Member.Name;
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Virtual hook. This class reports no anti-white support.
        /// </summary>
        public virtual bool CanAntiWhite()
        {
            return false;
        }

        public void OnPropertyChanged()
        {
        }
        /// <summary>
        /// Falls back to DocumentViewModel.DefFontSizes when the table has no owner document, so
        /// font-size stepping always has a list.
        /// </summary>
        public List<double> FontSizes => this.OwnerDocument == null ? DocumentViewModel.DefFontSizes : this.OwnerDocument.FontSizes;
    }
}
