/*
 * Shows the last backslash-separated segment of a path, so "C:\data\labels" becomes "labels". Null
 * becomes an empty string, and the reverse conversion throws.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Norlenex.ViewModels.Converters
{
    public class DirectoryNameConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;
            string str = value.ToString();
            if (str.Contains(@"\"))
            {
                // A trailing backslash leaves an empty last segment, so the result is then empty.
                return str.Split(new char[] { '\\' }).Last();
            }
            return str;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
