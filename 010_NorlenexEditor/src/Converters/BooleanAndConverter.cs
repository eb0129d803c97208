/*
 * Combines several bound values with logical AND into one bool for a single binding target.
 */
using Avalonia.Data.Converters;
using Avalonia.Data;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace norlenex.Editor.Converters
{
    public class BooleanAndConverter : IMultiValueConverter
    {
        public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
        {
            // An empty or null set gives false, not the vacuous true.
            if (values == null || values.Count == 0) return false;
            foreach (var v in values)
            {
                // Values that are not bool, such as an unset binding, are skipped, so [true,
                // UnsetValue] still gives true; only a bool false short-circuits to false.
                if (v is bool b)
                {
                    if (!b) return false;
                }
            }
            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
