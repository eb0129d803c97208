/*
 * A one-way WPF binding converter that multiplies a numeric font size by the Scale factor;
 * converting back always throws NotSupportedException.
 */
using System;
using System.Windows.Data;
using System.Globalization;


namespace Norlenex.Documents.Converters
{
    public class FontSizeScaleConverter : IValueConverter
    {

        public const double Scale = 1.33;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                string s = value.ToString();
                double result = 0;
                // Parses the value's text with the current culture, so "12" returns 12 × 1.33 =
                // 15.96; null or unparsable input falls through to null.
                if (double.TryParse(s, out result))
                {
                    return result * Scale;
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }


}
