/*
 * Binds a bool property, such as a radio button's IsChecked, to one enum value named by the
 * converter parameter: a matching value shows as true, and checking writes that value back.
 */
using Avalonia.Data;
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace norlenex.Editor.Converters
{
    public class BoolEnumConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null) return false;
            return value.ToString() == parameter.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null) return BindingOperations.DoNothing;
            // Unchecking yields DoNothing, so a button losing its check never overwrites the value
            // another button just set.
            if (!(bool)value) return BindingOperations.DoNothing;
            return Enum.Parse(targetType, parameter.ToString());
        }
    }
}
