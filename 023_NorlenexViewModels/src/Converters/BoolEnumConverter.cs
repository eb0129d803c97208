/*
 * Binds a radio-style boolean to an enum value: Convert compares the string forms of the bound
 * value and the parameter, and ConvertBack parses the parameter into the target enum type, but
 * only when the box becomes checked.
 */
using System;
using System.Globalization;

namespace Norlenex.ViewModels.Converters
{
    public class BoolEnumConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value== null||parameter == null)
            {
                return false;
            }
            return value.ToString () == parameter.ToString ();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return System.Windows.Data.Binding.DoNothing;
            }
            // Unchecking returns DoNothing, so only the newly checked option writes its value back
            // to the source.
            if (!(bool)value)
            {
                return System.Windows.Data.Binding.DoNothing;
            }
            return Enum.Parse(targetType, parameter.ToString());
        }
    }
}
