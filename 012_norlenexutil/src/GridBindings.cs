/*
 * Lets a Grid's columns and rows be driven from an ObservableCollection of bindable definitions,
 * assigned through the BindableColumns or BindableRows attached property. Assigning a collection
 * rebuilds the grid's ColumnDefinitions or RowDefinitions from it, copying each entry's Width or
 * Height into a fresh definition. After that, a size change on one entry replaces only the grid
 * definition at that entry's index. An add, remove or reorder in the collection rebuilds the whole
 * list. Columns and rows follow identical but separate code paths.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace norlenex.util
{
    /// <summary>
    /// Holds a column width as an Avalonia styled property and re-raises its changes through this
    /// class's own PropertyChanged event, which GridBindings listens to.
    /// </summary>
    public class BindableColumnDefinition : AvaloniaObject
    {
        public static readonly StyledProperty<GridLength> WidthProperty =
            AvaloniaProperty.Register<BindableColumnDefinition, GridLength>(
                nameof(Width),
                defaultValue: GridLength.Auto,
                defaultBindingMode: BindingMode.OneWay);

        static BindableColumnDefinition()
        {
            // Runs for every Width change on any instance, including changes made by bindings, and
            // turns it into a PropertyChanged call named "Width".
            WidthProperty.Changed.AddClassHandler<BindableColumnDefinition>((x, _) => x.OnPropertyChanged(nameof(Width)));
        }

        public GridLength Width
        {
            get => GetValue(WidthProperty);
            set
            {
                SetValue(WidthProperty, value);
            }
        }

        public object? DataContext { get; set; }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Row counterpart of BindableColumnDefinition, carrying Height instead of Width with the same
    /// change plumbing.
    /// </summary>
    public class BindableRowDefinition : AvaloniaObject
    {
        public static readonly StyledProperty<GridLength> HeightProperty =
            AvaloniaProperty.Register<BindableRowDefinition, GridLength>(
                nameof(Height),
                defaultValue: GridLength.Auto,
                defaultBindingMode: BindingMode.OneWay);

        static BindableRowDefinition()
        {
            HeightProperty.Changed.AddClassHandler<BindableRowDefinition>((x, _) => x.OnPropertyChanged(nameof(Height)));
        }

        public GridLength Height
        {
            get => GetValue(HeightProperty);
            set
            {
                SetValue(HeightProperty, value);
            }
        }

        public object? DataContext { get; set; }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public static class GridBindings
    {
        /// <summary>
        /// Default value null, not inherited, one-way binding by default; the static constructor
        /// attaches the change handler for every Grid.
        /// </summary>
        public static readonly AttachedProperty<ObservableCollection<BindableColumnDefinition>>
            BindableColumnsProperty =
            AvaloniaProperty.RegisterAttached<Grid, ObservableCollection<BindableColumnDefinition>>(
                "BindableColumns",
                typeof(GridBindings),
                null,
                false,
                BindingMode.OneWay);

        public static readonly AttachedProperty<ObservableCollection<BindableRowDefinition>>
            BindableRowsProperty =
            AvaloniaProperty.RegisterAttached<Grid, ObservableCollection<BindableRowDefinition>>(
                "BindableRows",
                typeof(GridBindings),
                null,
                false,
                BindingMode.OneWay);

        static GridBindings()
        {
            BindableColumnsProperty.Changed.AddClassHandler<Grid>(OnBindableColumnsChanged);
            BindableRowsProperty.Changed.AddClassHandler<Grid>(OnBindableRowsChanged);
        }

        public static void SetBindableColumns(Grid element, ObservableCollection<BindableColumnDefinition> value)
        {
            element.SetValue(BindableColumnsProperty, value);
        }

        public static ObservableCollection<BindableColumnDefinition> GetBindableColumns(Grid element)
        {
            return element.GetValue(BindableColumnsProperty);
        }

        public static void SetBindableRows(Grid element, ObservableCollection<BindableRowDefinition> value)
        {
            element.SetValue(BindableRowsProperty, value);
        }

        public static ObservableCollection<BindableRowDefinition> GetBindableRows(Grid element)
        {
            return element.GetValue(BindableRowsProperty);
        }

        /// <summary>
        /// Runs when a collection is assigned to a grid. The grid is rebuilt before subscriptions
        /// are added, so it already matches the collection before any later change event is
        /// handled.
        /// </summary>
        private static void OnBindableColumnsChanged(Grid grid, AvaloniaPropertyChangedEventArgs e)
        {
            // 取消之前集合的订阅
            if (e.OldValue is ObservableCollection<BindableColumnDefinition> oldCollection)
            {
                oldCollection.CollectionChanged -= OnColumnsCollectionChanged;
                UnsubscribeFromColumnChanges(oldCollection, grid);
            }

            // 订阅新集合
            if (e.NewValue is ObservableCollection<BindableColumnDefinition> newCollection)
            {
                UpdateGridColumns(grid, newCollection);
                // The lambda captures this grid and passes it as sender, which lets
                // OnColumnsCollectionChanged recover the grid through its sender check.
                newCollection.CollectionChanged += (s, args) => OnColumnsCollectionChanged(grid, args);
                SubscribeToColumnChanges(newCollection, grid);
            }
        }

        private static void OnBindableRowsChanged(Grid grid, AvaloniaPropertyChangedEventArgs e)
        {
            // 取消之前集合的订阅
            if (e.OldValue is ObservableCollection<BindableRowDefinition> oldCollection)
            {
                oldCollection.CollectionChanged -= OnRowsCollectionChanged;
                UnsubscribeFromRowChanges(oldCollection, grid);
            }

            // 订阅新集合
            if (e.NewValue is ObservableCollection<BindableRowDefinition> newCollection)
            {
                UpdateGridRows(grid, newCollection);
                newCollection.CollectionChanged += (s, args) => OnRowsCollectionChanged(grid, args);
                SubscribeToRowChanges(newCollection, grid);
            }
        }

        /// <summary>
        /// Clears and re-adds every definition, so the previous ColumnDefinition objects are
        /// discarded. Widths are copied by value at this moment; later changes reach the grid only
        /// through the PropertyChanged handlers. An empty collection leaves the grid with no column
        /// definitions.
        /// </summary>
        private static void UpdateGridColumns(Grid grid, ObservableCollection<BindableColumnDefinition> columns)
        {
            grid.ColumnDefinitions.Clear();
            foreach (var column in columns)
            {
                var colDef = new ColumnDefinition
                {
                    Width = column.Width
                };
                grid.ColumnDefinitions.Add(colDef);
            }
        }

        private static void UpdateGridRows(Grid grid, ObservableCollection<BindableRowDefinition> rows)
        {
            grid.RowDefinitions.Clear();
            foreach (var row in rows)
            {
                var rowDef = new RowDefinition
                {
                    Height = row.Height
                };
                grid.RowDefinitions.Add(rowDef);
            }
        }

        /// <summary>
        /// Hooks each entry so that a Width change replaces the grid column at the entry's
        /// position. That index is looked up when the change happens, by copying the collection to
        /// a list, rather than captured at subscription.
        /// </summary>
        private static void SubscribeToColumnChanges(IEnumerable<BindableColumnDefinition> columns, Grid grid)
        {
            foreach (var column in columns)
            {
                column.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(BindableColumnDefinition.Width))
                    {
                        // 找到列的索引并更新对应的 ColumnDefinition
                        var index = columns.ToList().IndexOf(column);
                        // Example: for entries [A, B, C], setting B.Width to 2* gives index 1 and
                        // replaces ColumnDefinitions[1] with a 2* column. An entry no longer in
                        // the collection gives -1 and is ignored, as is an index past the grid's
                        // current column count.
                        if (index >= 0 && index < grid.ColumnDefinitions.Count)
                        {
                            grid.ColumnDefinitions[index] = new ColumnDefinition(column.Width);
                        }
                    }
                };
            }
        }

        private static void UnsubscribeFromColumnChanges(IEnumerable<BindableColumnDefinition> columns, Grid grid)
        {
        }

        /// <summary>
        /// Row version of SubscribeToColumnChanges: a Height change replaces the RowDefinition at
        /// the entry's current index. Entries missing from the collection (index -1) or beyond the
        /// grid's row count are skipped.
        /// </summary>
        private static void SubscribeToRowChanges(IEnumerable<BindableRowDefinition> rows, Grid grid)
        {
            foreach (var row in rows)
            {
                row.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(BindableRowDefinition.Height))
                    {
                        // 找到行的索引并更新对应的 RowDefinition
                        var index = rows.ToList().IndexOf(row);
                        if (index >= 0 && index < grid.RowDefinitions.Count)
                        {
                            grid.RowDefinitions[index] = new RowDefinition(row.Height);
                        }
                    }
                };
            }
        }

        private static void UnsubscribeFromRowChanges(IEnumerable<BindableRowDefinition> rows, Grid grid)
        {
        }

        /// <summary>
        /// Ignores the event details and re-reads the collection currently attached to the grid,
        /// then rebuilds all columns and subscribes each entry again. Nothing happens unless sender
        /// is a Grid with a non-null BindableColumns value.
        /// </summary>
        private static void OnColumnsCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            if (sender is Grid grid && GetBindableColumns(grid) is ObservableCollection<BindableColumnDefinition> columns)
            {
                UpdateGridColumns(grid, columns);
                SubscribeToColumnChanges(columns, grid);
            }
        }

        /// <summary>
        /// Same full rebuild for rows: the grid's current BindableRows collection is re-read and
        /// every row definition recreated.
        /// </summary>
        private static void OnRowsCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            if (sender is Grid grid && GetBindableRows(grid) is ObservableCollection<BindableRowDefinition> rows)
            {
                UpdateGridRows(grid, rows);
                SubscribeToRowChanges(rows, grid);
            }
        }
    }
}
