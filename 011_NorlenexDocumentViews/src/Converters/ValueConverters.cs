using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Media;

namespace Norlenex.Document.Views.Converters
{
    /// <summary>
    /// An element is shown unless the document is read-only (a print view) and the element is
    /// not printed: values are the read-only flag, then the print flag.
    /// </summary>
    public class MultiConditionVisibilityConverter : IMultiValueConverter
    {
        public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
        {
            bool isReadOnly = values.Count > 0 && values[0] is true;
            bool isPrint = values.Count < 2 || values[1] is not false;
            return !isReadOnly || isPrint;
        }
    }

    /// <summary>
    /// True when every condition holds: a flag is true, an enum or number is not zero (e.g. a
    /// valid code whose text position is not None).
    /// </summary>
    public class MultiConditionConverter : IMultiValueConverter
    {
        public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.All(value => value switch
            {
                bool b => b,
                Enum e => System.Convert.ToInt64(e) != 0,
                double d => d != 0,
                int i => i != 0,
                _ => false
            });
        }
    }

    /// <summary>
    /// Visible when every flag equals the parameter (true when no parameter is given).
    /// </summary>
    public class BooleansToVisbilityMultiConverter : IMultiValueConverter
    {
        public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
        {
            bool expected = parameter == null || !bool.TryParse(parameter.ToString(), out var p) || p;
            return values.All(value => value is bool b && b == expected);
        }
    }

    public class ReverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is not true;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value is not true;
    }

    /// <summary>
    /// Upper-cases a text, or lower-cases it with the parameter "Lower".
    /// </summary>
    public class StringCaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value?.ToString();
            if (text == null) return null;
            return string.Equals(parameter?.ToString(), "Lower", StringComparison.OrdinalIgnoreCase) ? text.ToLowerInvariant() : text.ToUpperInvariant();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value;
    }

    public class SolidColorBrushToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is ISolidColorBrush brush ? brush.Color : Colors.Transparent;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is Color color ? new SolidColorBrush(color) : null;
    }

    /// <summary>
    /// A resize cursor that follows a quarter turn of its element: at 90 or 270 degrees vertical
    /// swaps with horizontal and one diagonal with the other.
    /// </summary>
    public class CursorConverter : IValueConverter
    {
        public StandardCursorType OriginalCursor { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var cursor = OriginalCursor;
            if ((value is double || value is int) && System.Convert.ToDouble(value) is 90 or 270)
            {
                cursor = cursor switch
                {
                    StandardCursorType.SizeNorthSouth => StandardCursorType.SizeWestEast,
                    StandardCursorType.SizeWestEast => StandardCursorType.SizeNorthSouth,
                    StandardCursorType.TopLeftCorner => StandardCursorType.TopRightCorner,
                    StandardCursorType.TopRightCorner => StandardCursorType.TopLeftCorner,
                    _ => cursor
                };
            }
            return new Cursor(cursor);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
