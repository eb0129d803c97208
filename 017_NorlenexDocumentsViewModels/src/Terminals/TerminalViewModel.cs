/*
 * Represents one terminal cell of a terminal panel and fills the panel's cells from the document's
 * external data table. The binding type and the selected data column live on the parent
 * TerminalPanelViewModel, so all terminals of a panel share them. Changing PageStartNumber or
 * PageEndNumber calls UpdateTerminal, which writes one data row into each cell in order. Changing
 * TerminalWidth resizes this terminal's column and then the panel.
 */
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Windows;
using Norlenex.Documents;
using Norlenex.Documents.DataBindings;
using Norlenex.Documents.Elements;
using Norlenex.Documents.Elements.Terminals;
using Norlenex.Documents.SerialNumbers;
using Norlenex.Documents.ViewModels.SerialNumbers;
using Norlenex.Documents.ViewModels.Tables;
using Norlenex.Languages;
using Utils;

namespace Norlenex.Documents.ViewModels.Terminals
{
    public class TerminalViewModel : Norlenex.Documents.ViewModels.Tables.TableCellViewModel
    {
        /// <summary>
        /// Kept on the panel, so one binding type is shared by every terminal cell of that panel.
        /// The getter also copies it to the parent's TerminalTextData.
        /// </summary>
        private DataBindingType BindingType { get => Parent.TerminalBindingType; set => Parent.TerminalBindingType = value; }
        /// <summary>
        /// First data row, counted from 1, that UpdateTerminal puts into the panel's first cell.
        /// </summary>
        public int _PageStartNumber = 1;
        /// <summary>
        /// Set by UpdateTerminal to the number of rows in the external data.
        /// </summary>
        private int _PageEndNumber = 1;
        public TerminalViewModel(Terminal terminal, TerminalPanelViewModel parent)
            : base(terminal, parent)
        {

        }
        public override void DataBindingExcel(string value)
        {
            // Only kept when the document holding the panel has external data.
            if (Parent.Parent.ExternalData != null)
            {
                this.DataBindingColumnName = value;
            }
        }
        public DataBindingType TerminalTextDataBindingType
        {
            get
            {
                // Reading this also copies the shared binding type into the panel's
                // TerminalTextData.
                Parent.TerminalTextData = BindingType;
                return BindingType;
            }
            set
            {
                if (TerminalTextDataBindingType == value)
                {
                    return;
                }
                // While the document has no serial number view model, any type is accepted; with
                // one present, only None is.
                if (OwnerDocument.First<SerialNumberViewModel>() == null)
                {
                    BindingType = value;
                    Parent.TerminalTextData = value;
                    OnPropertyChanged(() => TerminalTextDataBindingType);
                    this.OnDataBindingChanged();
                    OnPropertyChanged(() => TerminalTextDataBindingType);
                }
                else if (value == DataBindingType.None)
                {
                    BindingType = value;
                    Parent.TerminalTextData = value;
                    OnPropertyChanged(() => TerminalTextDataBindingType);
                    this.OnDataBindingChanged();
                    OnPropertyChanged(() => TerminalTextDataBindingType);
                }
                else
                {
                    // Rejected: only TerminalTextData takes the value and a toast is shown, while
                    // the shared binding type stays as it was; the getter copies it back over
                    // TerminalTextData when next read.
                    Parent.TerminalTextData = value;
                    ToastUtil.ShowInformation(ResourceUtil.GetString("DataBindingTypeChange.Toast.CheckSerialNumber.Failed"));
                }
                // Always raised, so after a rejection the bound control re-reads and shows the
                // unchanged type.
                OnPropertyChanged("TerminalTextDataBindingType");
            }
        }
        public override string DataBindingColumnName
        {
            get
            {
                // Every terminal of the panel reports the panel's selected column, or null when
                // none is chosen.
                if (Parent.selctColumn != null)
                {
                    return Parent.selctColumn;
                }
                return null;
            }

        }
        public void UpdateTerminal()
        {
            if (Parent.selctColumn == null)
            {
                return;
            }
            if (Parent.Parent.ExternalData != null)
            {
                // Data rows are zero-based, so PageStartNumber 1 maps to row 0.
                int row = this.PageStartNumber - 1;
                // Setting PageEndNumber can call UpdateTerminal again; that nested call sets the
                // same count, returns at the equality check and does not recurse further.
                PageEndNumber = Parent.Parent.ExternalData.Rows.Count;
                // Cells are taken in panel order, one row each. With PageStartNumber 3, five data
                // rows and four cells, the cells get rows 2, 3 and 4, and the fourth cell (row 5)
                // is cleared.
                foreach (TableCellViewModel cell in Parent.Cells)
                {
                    if (row < 0 || row > (PageEndNumber - 1))
                    {
                        // Cells outside the data rows are cleared.
                        cell.SetCurrentValue("");
                    }
                    else
                    {
                        // Reads the column named by selctColumn in that row.
                        cell.SetCurrentValue(Parent.Parent.ExternalData.Rows[row][Parent.selctColumn].ToString());
                    }
                   row++;
                }
            }
        }
        public int PageStartNumber
        {
            get
            {
                return _PageStartNumber;
            }
            set
            {
                if (_PageStartNumber == value)
                {
                    return;
                }
                else if (value.GetType().ToString() == "System.Int32")
                {
                    if (_PageStartNumber != value)
                    {
                        // Every accepted change fills all cells of the panel again.
                        _PageStartNumber = value;
                        OnPropertyChanged("PageStartNumber");
                        UpdateTerminal();
                    }
                }
            }
        }

        public int PageEndNumber
        {
            get
            {
                return _PageEndNumber;
            }
            set
            {
                if (_PageEndNumber == value)
                {
                    return;
                }
                else if (value.GetType().ToString() == "System.Int32")
                {
                    if (_PageEndNumber != value)
                    {
                        _PageEndNumber = value;
                        OnPropertyChanged("PageEndNumber");
                        UpdateTerminal();
                    }
                }
            }
        }

        public new TerminalPanelViewModel Parent
        {
            get
            {
                // Null if the parent is not a terminal panel.
                return base.Parent as TerminalPanelViewModel;
            }
        }

        public override Thickness Margin
        {
            get { return new Thickness(1); }
        }
        public double TerminalWidth
        {
            get
            {
                // Width of this terminal's column in the parent panel.
                return Parent.Columns[this.Column].Width.Value;
            }
            set
            {
                if (TerminalWidth != value)
                {
                    // Sets an absolute width on this column only; the panel then sets its width to
                    // the sum of all columns.
                    Parent.Columns[this.Column].Width = new GridLength(value);
                    Parent.OnTerminalWidthChanged();
                    OnPropertyChanged(() => TerminalWidth);
                }

                OnPropertyChanged("TerminalWidth");
            }
        }
    }
}
