/*
 * Table-size picker popup built as a grid of small square cells. Hovering a cell highlights the
 * rectangle from the top-left cell to the pointer and shows its size. Clicking closes the popup
 * and asks the paragraph being edited to draw a table of that many rows and columns. The grid is
 * rebuilt on every open, sized from the edited label's limits capped at 12 rows by 10 columns.
 * Cells are added row by row, and the hover and reset code finds a cell at index row * columns +
 * column.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using Utils;
using System.Windows.Controls.Primitives;
using Norlenex.Documents.ViewModels;
using Norlenex.ViewModels;

namespace Norlenex.Views.Tools
{
    /// <summary>
    /// 表格创建视图
    /// </summary>
    public partial class TableCreateView : Popup
    {
        /// <summary>
        /// Guards the Loaded handler so the grid is built at most once there. OnOpened still
        /// rebuilds it on every open.
        /// </summary>
        private bool isInit = false;
        private int row;
        private int column;
        /// <summary>
        /// Upper bounds for the picker itself, whatever larger limits the edited label allows.
        /// </summary>
        private const int ViewRowsMaxCount = 12;
        private const int ViewColumnsMaxCount = 10;
        public TableCreateView()
        {
            InitializeComponent();
            this.Loaded += InsertPanel_Loaded;
        }
        private void InsertPanel_Loaded(object sender, RoutedEventArgs e)
        {
            if (!isInit)
            {
                initTableGrid();
                isInit = true;
            }
        }

        /// <summary>
        /// With no label being edited the picker uses 12. Otherwise it uses the label's own limit
        /// capped at 12: a limit of 20 gives 12, a limit of 5 gives 5, and a limit of 0 or less
        /// builds no rows.
        /// </summary>
        private int RowsMaxCount
        {
            get
            {
                if (AppViewModel.Instance.EditingLabel == null)
                    return ViewRowsMaxCount;
                var viewMaxValue = AppViewModel.Instance.EditingLabel.TableRowCountMaxValue;
                if (viewMaxValue > ViewRowsMaxCount)
                    viewMaxValue = ViewRowsMaxCount;
                return viewMaxValue;
            }
        }
        /// <summary>
        /// Columns follow the same rule with a cap of 10, so a label limit of 4 gives 4 columns.
        /// </summary>
        private int ColumnsMaxCount
        {
            get
            {
                if (AppViewModel.Instance.EditingLabel == null)
                    return ViewColumnsMaxCount;
                var viewMaxValue = AppViewModel.Instance.EditingLabel.TableColumnCountMaxValue;
                if (viewMaxValue > ViewColumnsMaxCount)
                    viewMaxValue = ViewColumnsMaxCount;
                return viewMaxValue;
            }
        }
        private void initTableGrid()
        {
            // Handlers are detached from the old cells before they are cleared, so discarded cells
            // no longer call back into this popup.
            foreach (UIElement item in tablePanel1.Children)
            {
                item.MouseEnter -= new MouseEventHandler(R_MouseEnter);
                item.MouseLeave -= new MouseEventHandler(R_MouseLeave);
                item.MouseLeftButtonDown -= new MouseButtonEventHandler(R_MouseLeftButtonDown);
            }
            tablePanel1.ColumnDefinitions.Clear();
            tablePanel1.RowDefinitions.Clear();
            tablePanel1.Children.Clear();
            for (int i = 0; i < RowsMaxCount; i++)
            {
                RowDefinition rd = new RowDefinition() { Height = GridLength.Auto };
                tablePanel1.RowDefinitions.Add(rd);
            }
            for (int i = 0; i < ColumnsMaxCount; i++)
            {
                ColumnDefinition cd = new ColumnDefinition() { Width = GridLength.Auto };
                tablePanel1.ColumnDefinitions.Add(cd);
            }
            Brush brush = FindResource("Tool.Button.Foreground") as Brush;
            for (int i = 0; i < tablePanel1.RowDefinitions.Count; i++)
            {
                for (int j = 0; j < tablePanel1.ColumnDefinitions.Count; j++)
                {
                    // This inner square is the one drawn and recolored. Only the outer cell is
                    // added to the grid, so the outer cell's Grid.Row and Grid.Column are the ones
                    // used for placement and lookup.
                    Border border = new Border();
                    border.Margin = new Thickness(1);
                    border.BorderThickness = new Thickness(1);
                    border.Background = Brushes.Transparent;
                    border.BorderBrush = brush;
                    border.SetValue(Grid.RowProperty, i);
                    border.SetValue(Grid.ColumnProperty, j);

                    Border cell = new Border();
                    cell.Width = 20;
                    cell.Height = 20;
                    cell.Margin = new Thickness(2.5);
                    cell.Background = Brushes.Transparent;//用于触发鼠标事件的元素
                    cell.BorderBrush = brush;
                    cell.SetValue(Grid.RowProperty, i);
                    cell.SetValue(Grid.ColumnProperty, j);
                    cell.MouseEnter -= new MouseEventHandler(R_MouseEnter);
                    cell.MouseEnter += new MouseEventHandler(R_MouseEnter);
                    cell.MouseLeave -= new MouseEventHandler(R_MouseLeave);
                    cell.MouseLeave += new MouseEventHandler(R_MouseLeave);
                    cell.MouseLeftButtonDown -= new MouseButtonEventHandler(R_MouseLeftButtonDown);
                    cell.MouseLeftButtonDown += new MouseButtonEventHandler(R_MouseLeftButtonDown);
                    // Cells are added row by row, so cell (i, j) lands at index i * columns + j.
                    // With 10 columns, row 2 column 3 is child 23.
                    cell.Child = border;
                    //加入到表格中
                    tablePanel1.Children.Add(cell);
                }
            }
        }

        void R_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var border1 = (Border)sender;
            // Grid positions are zero-based, so one is added to get counts: clicking row 2, column
            // 4 draws a table of 3 rows and 5 columns.
            row = Convert.ToInt32(border1.GetValue(Grid.RowProperty)) + 1;
            column = Convert.ToInt32(border1.GetValue(Grid.ColumnProperty)) + 1;
            IsOpen = false;
            DrawTable(row, column);
        }

        private void DrawTable(int row, int column)
        {
            // With no paragraph being edited, the click only closes the popup and nothing is
            // drawn.
            if (AppViewModel.Instance.EditingParagraph != null)
            {
                AppViewModel.Instance.EditingParagraph.DrawTable(row, column);
            }
        }

        private void R_MouseEnter(object sender, MouseEventArgs e)
        {
            // FindResource throws when a key is missing, so both highlight brushes must exist in
            // the resources.
            Brush brush1 = FindResource("Tool.Button.Foreground.MouseOver") as Brush;
            Brush brush2 = FindResource("Tool.Button.Foreground.MouseOver.Tranparent") as Brush;
            var border = (Border)sender;
            int row = Convert.ToInt32(border.GetValue(Grid.RowProperty));
            int col = Convert.ToInt32(border.GetValue(Grid.ColumnProperty));
            //用于把被选择的表格进行高亮显示
            for (int i = 0; i <= row; i++)
            {
                for (int j = 0; j <= col; j++)
                {
                    // The index uses initTableGrid's row-by-row order. Hovering row 1, column 2
                    // colors rows 0 to 1 and columns 0 to 2, six cells in all, and the caption
                    // reads 2*3.
                    Border borderBack = (Border)((Border)tablePanel1.Children[i * tablePanel1.ColumnDefinitions.Count + j]).Child;
                    borderBack.BorderBrush = brush1;
                    borderBack.Background = brush2;
                    borderBack.Margin = new Thickness(0.5);
                }
            }
            //把行，列传递到标题栏
            tableInfos.Text = (row + 1) + "*" + (col + 1);
        }
        private void R_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving any cell clears every highlight, and entering the next cell paints the new
            // rectangle, so R_MouseEnter never has to clear cells outside it.
            ResetTablesColor();
        }
        /// <summary>
        /// Puts every inner square back to the brush, transparent background and margin 1 that
        /// initTableGrid gave it.
        /// </summary>
        private void ResetTablesColor()
        {
            Brush defBack = FindResource("Tool.Button.Foreground") as Brush;
            SolidColorBrush defFore = Brushes.Transparent;
            for (int i = 0; i < tablePanel1.RowDefinitions.Count; i++)
            {
                for (int j = 0; j < tablePanel1.ColumnDefinitions.Count; j++)
                {
                    Border borderBack = (Border)((Border)tablePanel1.Children[i * tablePanel1.ColumnDefinitions.Count + j]).Child;
                    borderBack.BorderBrush = defBack;
                    borderBack.Background = defFore;
                    borderBack.Margin = new Thickness(1);
                }
            }
        }
        private void tablePanel1_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Shortcut button that closes the popup and draws a default table of 3 rows and 3 columns.
        /// </summary>
        private void TableButton_Click(object sender, RoutedEventArgs e)
        {
            IsOpen = false;
            DrawTable(3, 3);
        }
        /// <summary>
        /// Rebuilds the grid on every open so its size follows the label being edited at that
        /// moment, then resets every cell to its default look.
        /// </summary>
        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            initTableGrid();
            ResetTablesColor();
        }

    }
}
