/*
 * Shows a popup grid of cells for picking the size of a new table. Each time it opens, the grid is
 * rebuilt to at most 12 rows by 10 columns, or fewer when the editing label sets lower limits.
 * Hovering a cell highlights the rectangle from the top-left cell to it and shows its size as
 * text. A left press closes the popup and asks the editing paragraph to draw a table of that size,
 * and the button draws a 3 by 3 table.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using norlenex.Editor.ViewModels;


namespace norlenex.Editor.Tools;

public partial class TableCreateView : Popup
{
    /// <summary>
    /// Only stops the Loaded handler from building the grid a second time, because OnOpened
    /// rebuilds it on every open anyway.
    /// </summary>
    private bool isInit = false;
    #region initTable

    private int row = 0; //获取当前鼠标选择行数
    private int column = 0;

    private const int ViewRowsMaxCount = 12; //默认最大行数
    private const int ViewColumnsMaxCount = 10;//默认最大列数

    /// <summary>
    /// Uses 12 when no label is being edited, and otherwise the label's row limit capped at 12. For
    /// example, a limit of 30 gives 12 and a limit of 5 gives 5.
    /// </summary>
    private int RowsMaxCount
    {
        get
        {
            if(ViewModels.AppViewModel.Instance.EditingLabel == null)
            {
                return ViewRowsMaxCount;
            }
            var maxCount = ViewModels.AppViewModel.Instance.EditingLabel.TableRowCountMaxValue;
            if(maxCount > ViewRowsMaxCount)
            {
                maxCount = ViewRowsMaxCount;
            }
            return maxCount;
        }
    }
    /// <summary>
    /// Same rule for columns, with a cap of 10.
    /// </summary>
    private int ColumnsMaxCount
    {
        get
        {
            if(ViewModels.AppViewModel.Instance.EditingLabel == null)
            {
                return ViewColumnsMaxCount;
            }
            var maxCount = ViewModels.AppViewModel.Instance.EditingLabel.TableColumnCountMaxValue;
            if(maxCount > ViewColumnsMaxCount)
            {
                maxCount = ViewColumnsMaxCount;
            }
            return maxCount;
        }
    }

    #endregion
    public TableCreateView()
    {
        InitializeComponent();
        Loaded += InsertPanel_Loaded;
        Opened += OnOpened;
    }
    #region initTable


    private void InsertPanel_Loaded(object sender, RoutedEventArgs e)
    {
        // 面板加载完成时初始化表格
        if (!isInit)
        {
            initTableGrid();
            isInit = true;
        }
    }

    /// <summary>
    /// Reads RowsMaxCount and ColumnsMaxCount each time it runs, so the grid follows the limits of
    /// whichever label is being edited at that moment.
    /// </summary>
    private void initTableGrid()
    {
        // Handlers are removed from the old cells before they are cleared, since the grid is
        // rebuilt on every open.
        foreach (var o in tablePanel1.Children)
        {
            o.PointerEntered -= R_MouseEnter;
            o.PointerExited -= R_MouseLeave;
            o.PointerPressed -= R_MouseLeftButtonDown;//左键按下选中行列
        }
        tablePanel1.ColumnDefinitions.Clear();
        tablePanel1.RowDefinitions.Clear();
        tablePanel1.Children.Clear();

        //设置行，列
        for (int i = 0; i < RowsMaxCount; i++)
        {
            RowDefinition row = new RowDefinition();
            row.Height = GridLength.Auto;
            tablePanel1.RowDefinitions.Add(row);
        }
        for (int i = 0; i < ColumnsMaxCount; i++)
        {
            ColumnDefinition col = new ColumnDefinition();
            col.Width = GridLength.Auto;
            tablePanel1.ColumnDefinitions.Add(col);
        }

        var dyBrush = this.FindResource("Tool.Button.Foreground") as Brush;

        for (int i = 0; i < tablePanel1.RowDefinitions.Count; i++)
        {
            for (int j = 0; j < tablePanel1.ColumnDefinitions.Count; j++)
            {
                Border border = new Border();
                border.Margin = new Thickness(1, 1, 1, 1); // 设置边框间距为1像素
                border.BorderThickness = new Thickness(1, 1, 1, 1);
                border.Background = Brushes.Transparent;
                border.BorderBrush = dyBrush;
                border.SetValue(Grid.RowProperty, i);
                border.SetValue(Grid.ColumnProperty, j);

                // The outer 20 by 20 border carries the grid position and the pointer handlers,
                // and the inner border is the part that gets recoloured.
                Border border2 = new Border();
                border2.Width = 20;
                border2.Height = 20;
                border2.Margin = new Thickness(2.5);
                border2.Background = Brushes.Transparent;
                border2.BorderBrush = dyBrush;
                border2.SetValue(Grid.RowProperty, i);
                border2.SetValue(Grid.ColumnProperty, j);
                border2.PointerEntered += R_MouseEnter;
                border2.PointerExited += R_MouseLeave;
                border2.PointerPressed += R_MouseLeftButtonDown;//左键按下选中行列
                border2.Child = border;
                // Cells are added in row-major order. The hover and reset code rely on this when
                // they find a cell at index row times column count plus column.
                tablePanel1.Children.Add(border2);
            }
        }

    }

    private void R_MouseLeftButtonDown(object? sender, PointerPressedEventArgs e)
    {
        // Right and middle presses are ignored and leave the popup open.
        if(e.Properties.IsLeftButtonPressed == false)
        {
            return;
        }
        var border = (Border)sender;
        // Grid positions start at 0, so 1 is added to turn them into counts. Pressing the cell at
        // row 2, column 3 draws a table with 3 rows and 4 columns.
        row = Convert.ToInt32(border.GetValue(Grid.RowProperty)) + 1;
        column = Convert.ToInt32(border.GetValue(Grid.ColumnProperty)) + 1;
        // The popup is closed before the table is drawn. The press lets the pointer go first: the
        // closed popup's cell kept it (its release never came), and took the next click on the label.
        e.Pointer.Capture(null);
        IsOpen = false;
        DrawTable(row, column);
    }
    private void DrawTable(int row, int column)
    {
        // When no paragraph is being edited, nothing is drawn, but the popup has already closed.
        AppViewModel.Instance.EditingParagraph?.DrawTable(row,column);
    }
    private void R_MouseEnter(object? sender, PointerEventArgs e)
    {
        var dyBrushMouseOverBrush = this.FindResource("Tool.Button.Foreground.MouseOver") as Brush;
        var forColortransparent = this.FindResource("Tool.Button.Foreground.MouseOver.Tranparent") as Brush;

        var border = (Border)sender;
        var row = Convert.ToInt32(border.GetValue(Grid.RowProperty));
        var column = Convert.ToInt32(border.GetValue(Grid.ColumnProperty));
        // Both bounds are inclusive, so every cell from the top-left one to the hovered cell is
        // highlighted. Hovering row 1, column 2 highlights 2 by 3 cells.
        for (int i = 0; i <= row; i++)
        {
            for (int j = 0; j <= column; j++)
            {
                Border border2 =
                (Border)((Border)tablePanel1.Children[i * tablePanel1.ColumnDefinitions.Count + j]).Child;
                border2.BorderBrush = dyBrushMouseOverBrush;
                border2.Background = forColortransparent;
                border2.Margin = new Thickness(.5);
            }
        }
        //显示表格信息
        tableInfos.Text = (row + 1) + "*" + (column + 1);
    }

    private void R_MouseLeave(object? sender, PointerEventArgs e)
    {
        ResetTablesColor();
    }

    /// <summary>
    /// Returns every inner border to the normal brush, a transparent background and a margin of 1,
    /// which undoes a hover highlight.
    /// </summary>
    private void ResetTablesColor()
    {
        var dyBrush = this.FindResource("Tool.Button.Foreground") as Brush;
        var forColortransparent = Brushes.Transparent;

        for (int i = 0; i < tablePanel1.RowDefinitions.Count; i++)
        {
            for (int j = 0; j < tablePanel1.ColumnDefinitions.Count; j++)
            {
                Border border2 =
                (Border)((Border)tablePanel1.Children[i * tablePanel1.ColumnDefinitions.Count + j]).Child;
                border2.BorderBrush = dyBrush;
                border2.Background = forColortransparent;
                border2.Margin = new Thickness(1);
            }
        }
    }

    #endregion  
    /// <summary>
    /// Gives a fixed 3 by 3 table without a cell being chosen.
    /// </summary>
    private void TableButton_Click(object? sender, RoutedEventArgs e)
    {
        IsOpen = false;
        DrawTable(3, 3);
    }

    /// <summary>
    /// The grid is rebuilt first and then reset, so no highlight from a previous opening is still
    /// shown.
    /// </summary>
    protected void OnOpened(object? sender, EventArgs e)
    {
        initTableGrid();
        ResetTablesColor();
    }
}
