/*
 * Represents one terminal cell of a terminal panel. Its binding column and binding type are stored
 * on the panel, so every terminal shows and changes the same values. UpdateTerminal fills all of
 * the panel's cells in order from the document's external data rows, starting at PageStartNumber.
 * Changing the column or the page numbers runs it again. The first time a column is chosen, the
 * panel's ColumnCount is resized to the number of data rows.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Norlenex.Document.Views.DataBindings;
using Norlenex.Document.Views.ViewModels.Tables;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.Elements.Tables;
using Norlenex.Document.Views.Elements.Terminals;
using norlenex.Util;
using System;
using System.Linq;
using Norlenex.Documents.DataBindings;

namespace Norlenex.Document.Views.ViewModels.Terminals
{
    public class TerminalViewModel : TableCellViewModel
    {
        /// <summary>
        /// 1-based start row. UpdateTerminal subtracts one to get the first data row index.
        /// </summary>
        public int _PageStartNumber = 1;
        /// <summary>
        /// Overwritten with the external data row count on each data-filling pass of
        /// UpdateTerminal.
        /// </summary>
        private int _PageEndNumber =1;
        /// <summary>
        /// Kept on the panel, so this binding type is shared by every terminal of that panel.
        /// </summary>
        DataBindingType BindingType { get => Parent.TerminalBindingType; set => Parent.TerminalBindingType = value; }

        public TerminalViewModel(Terminal terminal, TerminalPanelViewModel parent)
            : base(terminal, parent)
        {
        }



        /// <summary>
        /// The column name is stored only when the document has external data. Because the name is
        /// shared on the panel, this affects every terminal.
        /// </summary>
        public override void DataBindingExcel(string value)
        {
                if (this.Parent.Parent.ExternalData != null)
                {
                    this.DataBindingColumnName = value;

                }

        }
        /// <summary>
        /// 终端打印输出方式
        /// </summary>
      public DataBindingType TerminalTextDataBindingType
        {
            // Reading also copies the shared BindingType into the panel's TerminalTextData. The
            // panel's ColumnCount setter checks that field.
            get
            {
                Parent.TerminalTextData = BindingType;
                return BindingType;
            }
            // When the document has a serial-number element, only AutoIncrease is stored into the
            // shared BindingType. Any other value only updates TerminalTextData and leaves
            // BindingType unchanged. Without a serial number, any value is stored.
            // OnDataBindingChanged runs between the two notifications.
            set
            {
                if (this.OwnerDocument.First<SerialNumberViewModel>() != null)
                {
                    if(value == DataBindingType.AutoIncrease)
                    {

                        BindingType = value;
                        Parent.TerminalTextData = value;
                        this.OnPropertyChanged(nameof(TerminalTextDataBindingType));
                        OnDataBindingChanged();
                        this.OnPropertyChanged(nameof(TerminalTextDataBindingType));
                    }
                    else
                    {
                        Parent.TerminalTextData = value;
                    }
                }
                else
                {
                    BindingType = value;
                    Parent.TerminalTextData = value;
                    this.OnPropertyChanged(nameof(TerminalTextDataBindingType));
                    OnDataBindingChanged();
                    this.OnPropertyChanged(nameof(TerminalTextDataBindingType));
                }


            }
        }

        public override string DataBindingColumnName
        {
            // Returns the panel's shared selection, so every terminal reports the same column, or
            // null when none is chosen.
            get
            {
               
                if (Parent.selctColumn != null)
                {
                    return Parent.selctColumn;
                }

                return null;

            }
            // Stores the new column on the panel, announces it and refills every cell through
            // UpdateTerminal.
            set
            {
           
                var previousColumn = Parent.selctColumn;
            

                Parent.selctColumn = value;

                this.OnPropertyChanged(nameof(DataBindingColumnName));
                UpdateTerminal();

                // Only the first change from no column to a column resizes the panel. For example,
                // 30 data rows give 30 columns, and the panel caps this at 80. The panel's setter
                // then passes the same name back through its first cell, which refills the cells
                // again.
                if (previousColumn == null && value != null)
                {
                    this.Parent.ColumnCount = this.Parent.Parent.ExternalData.Rows.Count;
                }



            }
        }

        /// <summary>
        /// Example: with PageStartNumber 3, 10 data rows and 12 cells, rows 2 to 9 fill the first 8
        /// cells and the last 4 cells get empty text.
        /// </summary>
        public void UpdateTerminal()
        {
            if (Parent.selctColumn == null)
            {
                return;
            }
            if (Parent.Parent.ExternalData != null)
            {


                // A start of 0 or below is treated as the first row.
                int startNumber = Math.Max(PageStartNumber-1, 0);
                // If this changes the end number, its setter runs UpdateTerminal again before this
                // loop continues.
                PageEndNumber = Parent.Parent.ExternalData.Rows.Count;
                foreach (TableCellViewModel columnValue in Parent.Cells)
                {
                    if (startNumber > PageEndNumber - 1)
                    {
                        columnValue.SetCurrentValue("");
                        continue;
                    }
                        columnValue.SetCurrentValue(Parent.Parent.ExternalData.Rows[startNumber][Parent.selctColumn].ToString());
                    startNumber++;

                }

            }
        }

        /// <summary>
        /// 起始页码
        /// </summary>
        public int PageStartNumber
        {
            get => _PageStartNumber;
            set
            {
                if (value.GetType().ToString() != "System.Int32")
                {
                    return;
                }
                // Only a real change is announced, and it refills the cells from the new start
                // row.
                if (_PageStartNumber != value)
                {
                    _PageStartNumber = value;
                    this.OnPropertyChanged(nameof(PageStartNumber));
                    UpdateTerminal();



                }

            }
        }
        /// <summary>
        /// 截取结束页面
        /// </summary>
        public int PageEndNumber
        {
            get => _PageEndNumber;
            set
            {
                if (value.GetType().ToString() != "System.Int32")
                {
                    return;
                }
                // Only a real change is announced, and it triggers another fill.
                if (_PageEndNumber != value)
                {

                    _PageEndNumber = value;
                    this.OnPropertyChanged(nameof(PageEndNumber));
                    UpdateTerminal();
                }

            }
        }


        /// <summary>
        /// Typed view of the base parent. It is null if this cell does not belong to a
        /// TerminalPanelViewModel.
        /// </summary>
        public new TerminalPanelViewModel Parent => base.Parent as TerminalPanelViewModel;

        public override Thickness Margin => new Thickness(1);

        /// <summary>
        /// Reads this terminal's own column width. Setting it gives only that column a pixel-unit
        /// width, then asks the panel to resize to the sum of its columns.
        /// </summary>
        public double TerminalWidth
        {
            get => this.Parent.Columns[this.Column].Width.Value;
            set
            {
                if (TerminalWidth != value)
                {
                    this.Parent.Columns[this.Column].Width = new GridLength(value);
                    this.Parent.OnTerminalWidthChanged();

                    this.OnPropertyChanged(nameof(TerminalWidth));


                }
            }
        }
    }
}
