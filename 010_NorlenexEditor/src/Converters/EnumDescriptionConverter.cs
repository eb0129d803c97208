using System;
using System.Globalization;
using Avalonia.Data.Converters;
using norlenex.Util;

namespace norlenex.Editor.Converters
{
    /// <summary>
    /// The text of an enum value in a list: its [Description], else its name; other values as
    /// their text.
    /// </summary>
    public class EnumDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Enum enumValue)
            {
                var description = enumValue.GetDescription();
                return string.IsNullOrEmpty(description) ? enumValue.ToString() : description;
            }
            return value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
