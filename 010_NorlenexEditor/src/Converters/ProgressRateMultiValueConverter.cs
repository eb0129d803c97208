/*
 * Turns a used amount and its limit into a progress percentage.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data.Converters;

namespace norlenex.Editor.Converters
{
    /// <summary>The used part of a limit in percent (values: used, limit); 0 without a limit.</summary>
    public class ProgressRateMultiValueConverter : IMultiValueConverter
    {
        public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
        {
            // Fewer than two values, or a null one, give 0.
            if (values.Count < 2 || values[0] is not IConvertible used || values[1] is not IConvertible limit)
            {
                return 0d;
            }
            var max = limit.ToDouble(CultureInfo.InvariantCulture);
            // Capped at 100: used 30 of limit 20 gives 150, so 100; a limit of 0 or less gives 0.
            return max <= 0 ? 0d : Math.Min(100d, used.ToDouble(CultureInfo.InvariantCulture) * 100d / max);
        }
    }
}
