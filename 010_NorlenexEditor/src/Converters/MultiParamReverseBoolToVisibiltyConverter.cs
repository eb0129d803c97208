using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia.Data.Converters;

namespace norlenex.Editor.Converters
{
    /// <summary>
    /// Visible only when none of the bound flags is set (the preview's plain width text, shown
    /// unless the label is a tube-marking or TF980 one).
    /// </summary>
    public class MultiParamReverseBoolToVisibiltyConverter : IMultiValueConverter
    {
        public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
        {
            return !values.Any(v => v is bool b && b);
        }
    }
}
