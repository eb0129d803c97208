using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia.Data.Converters;
using Avalonia.Input;

namespace norlenex.Editor.Converters
{
    /// <summary>The hand cursor while every bound condition is true, else the arrow.</summary>
    public class ConditionsToCursorConverter : IMultiValueConverter
    {
        public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
        {
            return new Cursor(values.All(v => v is true) ? StandardCursorType.Hand : StandardCursorType.Arrow);
        }
    }
}
