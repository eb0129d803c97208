using System;
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace norlenex.Editor.Converters
{
    /// <summary>
    /// Shows a zero-based index, or an item container's place, as a one-based number (paragraph lists
    /// and the status bar).
    /// </summary>
    public class IndexStartFromOneConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An item container (the tube preview's paragraph list) shows its place in its list.
            if (value is Control container && ItemsControl.ItemsControlFromItemContainer(container) is { } owner)
            {
                return owner.IndexFromContainer(container) + 1;
            }
            return value is int index ? index + 1 : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return BindingOperations.DoNothing;
        }
    }
}
