/*
 * Maps the first bound value to a style class name: the parameter string when that value is true,
 * and an empty string otherwise.
 */
using Avalonia.Data.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace norlenex.Editor.Converters
{
    public class BoolToClassMultiConverter : IMultiValueConverter
    {
        public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Count > 0)
            {
                var boolValue = values[0];
                if (boolValue is bool b)
                {
                    var styleClassName = parameter as string;
                    if (styleClassName != null) return b ? styleClassName : string.Empty;
                }
            }
            // Reached for an empty list, a non-bool first value or a non-string parameter; values
            // after the first are never read.
            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
