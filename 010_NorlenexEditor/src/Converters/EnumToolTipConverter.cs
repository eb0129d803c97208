/*
 * Gives an enum value's tool tip text, one-way only.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using norlenex.Util;

namespace norlenex.Editor.Converters
{
    /// <summary>The tool tip of an enum value: its [Description] (none without one).</summary>
    public class EnumToolTipConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not an enum, or null, yields null here.
            var description = (value as Enum)?.GetDescription();
            // An empty description also becomes null, so no empty tool tip appears.
            return string.IsNullOrEmpty(description) ? null : description;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
