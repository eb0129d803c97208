/*
 * Combines bound flags into one visibility flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia.Data.Converters;

namespace norlenex.Editor.Converters
{
    /// <summary>Visible (true) while every bound value is true.</summary>
    public class MultiParamBoolToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value other than boolean true, null included, hides; an empty list gives true.
            return values.All(v => v is true);
        }
    }
}
