using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace norlenex.Editor.Converters
{
    /// <summary>
    /// Enables a setting from a count on: true when the bound number reaches FlagValue (e.g. the
    /// column space from two columns).
    /// </summary>
    public class IntValueToEnableConverter : IValueConverter
    {
        public int FlagValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && System.Convert.ToDouble(value, CultureInfo.InvariantCulture) >= FlagValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
