/*
 * Turns an enum value into a display resource found in the Avalonia application resources under
 * the key "TypeName.MemberName". Null or blank values give an empty string.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;

namespace norlenex.Editor.Converters
{
    public class EnumValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return string.Empty;
            if (string.IsNullOrWhiteSpace(value.ToString()))
                return string.Empty;
            string keyBase = value.GetType().Name;
            // For example, the value Red of an enum Color looks up "Color.Red". A value with no
            // named member gets a null name, so the key ends at the dot.
            string key = Enum.GetName(value.GetType(), value);

            return Application.Current.FindResource(keyBase + "." + key);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
