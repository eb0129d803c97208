using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia.Data.Converters;

namespace norlenex.Editor.Converters
{
    /// <summary>
    /// Joins the bound values into one text (the connected printer's name and IP address on the
    /// Home page), skipping empty ones.
    /// </summary>
    public class MultiParamUnionConverter : IMultiValueConverter
    {
        public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Join(" ", values.Select(v => v?.ToString()).Where(v => !string.IsNullOrEmpty(v)));
        }
    }
}
