/*
 * Scales a Thickness by a multi-binding. The first value must be the Thickness, and every double
 * after it is multiplied into one factor applied to all four sides.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Norlenex.Documents.Views.Converters
{
    public class LayoutThicknessScaleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return GetValue(values);
        }

        private Thickness GetValue(object[] values)
        {
            // Missing values or a first value that is not a Thickness yield a zero Thickness
            // rather than an error.
            if (values == null || values.Length < 1 || !(values[0] is Thickness))
            {
                return new Thickness(0);
            }

            Thickness thickness = (Thickness)values[0];

            double scale = 1.0;

            // Every double value after the first is multiplied into the scale and other values
            // are skipped, e.g. margin 10 with values 2 and 0.5 gives 10.
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] is double)
                {
                    scale *= ((double)values[i]);
                }
            }

            // Each side gets the same factor, so margin 4,8,4,8 with scale 1.5 becomes 6,12,6,12.
            return new Thickness(thickness.Left * scale, thickness.Top * scale, thickness.Right * scale, thickness.Bottom * scale);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
