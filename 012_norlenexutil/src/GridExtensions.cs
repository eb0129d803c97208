/*
 * Gives a Grid columns and rows whose size follows a property on a data object. Each call adds a
 * plain definition, binds the named property to a separate proxy object, and swaps in a new
 * definition at the same index whenever the proxy's size changes. The proxies are stored in
 * collections attached to the grid, one for columns and one for rows.
 */
using System;
using Avalonia.Controls;
using Avalonia.Data;

namespace norlenex.util
{
    public static class GridExtensions
    {
        /// <summary>
        /// Adds a column with default width. The returned instance is only current until the first
        /// width change, which replaces it in the grid.
        /// </summary>
        public static ColumnDefinition AddColumnWithBinding(
    this Grid grid,
    object dataContext,
    string widthProperty,
    BindingMode mode = BindingMode.TwoWay,
    Avalonia.Data.Converters.IValueConverter converter = null)
{
    var columnDef = new ColumnDefinition();
    grid.ColumnDefinitions.Add(columnDef);

    // 创建一个可观察的列定义对象来建立绑定
    var bindableColumn = new BindableColumnDefinition
    {
        DataContext = dataContext
    };
    
    var binding = new Avalonia.Data.Binding(widthProperty)
    {
        Source = dataContext,
        Mode = mode,
        Converter = converter
    };
    // Binds the proxy's Width to the path named by widthProperty on dataContext, using the given
    // mode and converter.
    bindableColumn.Bind(BindableColumnDefinition.WidthProperty, binding);
    
    // 监听变化
    bindableColumn.PropertyChanged += (s, e) =>
    {
        if (e.PropertyName == "Width")
        {
            // 更新实际列定义
            int index = grid.ColumnDefinitions.IndexOf(columnDef);
            // The index is -1 once the column has been removed from the grid, so later changes are
            // then ignored.
            if (index >= 0)
            {
                // The captured variable is reassigned so the next change finds the replacement
                // rather than the removed definition.
                columnDef = new ColumnDefinition(bindableColumn.Width);
                grid.ColumnDefinitions[index] = columnDef;
            }
        }
    };
    
    // 存储到网格的附加属性中
    var attachedColumns = grid.GetValue(GridBindings.BindableColumnsProperty);
    // The first call on a grid creates the collection; later calls append to it.
    if (attachedColumns == null)
    {
        attachedColumns = new System.Collections.ObjectModel.ObservableCollection<BindableColumnDefinition>();
        grid.SetValue(GridBindings.BindableColumnsProperty, attachedColumns);
    }
    // Storing the proxy here means the grid holds a reference to it and its handler.
    attachedColumns.Add(bindableColumn);
    
    return columnDef;
}

public static RowDefinition AddRowWithBinding(
    this Grid grid,
    object dataContext,
    string heightProperty,
    BindingMode mode = BindingMode.TwoWay,
    Avalonia.Data.Converters.IValueConverter converter = null)
{
    var rowDef = new RowDefinition();
    grid.RowDefinitions.Add(rowDef);

    var bindableRow = new BindableRowDefinition
    {
        DataContext = dataContext
    };
    
    var binding = new Avalonia.Data.Binding(heightProperty)
    {
        Source = dataContext,
        Mode = mode,
        Converter = converter
    };
    bindableRow.Bind(BindableRowDefinition.HeightProperty, binding);
    
    bindableRow.PropertyChanged += (s, e) =>
    {
        // Mirrors the column logic: a Height change replaces the row at its current index.
        if (e.PropertyName == "Height")
        {
            int index = grid.RowDefinitions.IndexOf(rowDef);
            if (index >= 0)
            {
                rowDef = new RowDefinition(bindableRow.Height);
                grid.RowDefinitions[index] = rowDef;
            }
        }
    };
    
    var attachedRows = grid.GetValue(GridBindings.BindableRowsProperty);
    if (attachedRows == null)
    {
        attachedRows = new System.Collections.ObjectModel.ObservableCollection<BindableRowDefinition>();
        grid.SetValue(GridBindings.BindableRowsProperty, attachedRows);
    }
    attachedRows.Add(bindableRow);
    
    // Like the column method, this returns the first definition, which is stale after the first
    // height change.
    return rowDef;
}
    }
}
