using System;
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Data.Converters;

namespace norlenex.Editor.Converters
{
    /// <summary>
    /// Whether an item container is the first of its items control (the data binding tabs round
    /// the outer corner of their first and last headers).
    /// </summary>
    public class IsFirstItemInItemsControlConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Control container && ItemsControl.ItemsControlFromItemContainer(container) is { } owner
                && owner.IndexFromContainer(container) == 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Whether an item container is the last of its items control.
    /// </summary>
    public class IsLastItemInItemsControlConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Control container && ItemsControl.ItemsControlFromItemContainer(container) is { } owner
                && owner.IndexFromContainer(container) == owner.ItemCount - 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
