/*
 * Table cell control. A left click without Ctrl marks the cell's TableCellViewModel as selected
 * and editing after a delay, while Ctrl clicks are left to other handlers. It also creates
 * horizontal and vertical grid splitters, exposed through read-only properties.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Norlenex.Documents.ViewModels.Tables;
using System.Windows.Automation;
using Utils;

namespace Norlenex.Documents.Views
{
    /// <summary>
    /// 表格单元格
    /// </summary>
    public partial class TableCellView : UserControl
    {
       
        public TableCellView()
        {
            this.InitializeComponent();

            HorizontalGridSplitter = new HorizontalGridSplitter();
            VerticalGridSplitter = new VerticalGridSplitter();

            // The preview (tunneling) event reaches the cell before its child elements can handle
            // the click.
            this.PreviewMouseLeftButtonDown += TableCellView_MouseLeftButtonDown;
        }


        void TableCellView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if((Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                TableCellViewModel cellViewModel = this.DataContext as TableCellViewModel;
                // 点击一次就选中   会与选择单元格起冲突
                if (cellViewModel != null)
                {
                    // The lambda captures the view model found at click time, so a DataContext
                    // change during the 100 delay does not redirect the update.
                    UIAction.DelayRun(
                        () => 
                        {
                            cellViewModel.IsSelected = true; 
                            cellViewModel.IsEditing = true;
                        }, 100);                    
                }

            }
        }


        /// <summary>
        /// Created once in the constructor; the private setters stop outside code from replacing
        /// them.
        /// </summary>
        public GridSplitter HorizontalGridSplitter { get; private set; }

        public GridSplitter VerticalGridSplitter{ get;private set; }
    }

}
