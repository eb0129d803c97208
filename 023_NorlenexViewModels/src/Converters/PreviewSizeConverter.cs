/*
 * Scales a preview up so small items stay readable. The larger of width and height picks a factor
 * of 16 below 102, 8 below 204, 4 below 408 and 2 otherwise, and both dimensions are multiplied by
 * it. The binding form returns the one dimension named by the parameter. The static form returns
 * both as a Point.
 */
using System;
using System.Windows;
using System.Globalization;

namespace Norlenex.ViewModels.Converters
{
    public class PreviewSizeConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return 0;

            if (parameter == null)
                return 0;

            string property = parameter.ToString();
            // RenderWidth and RenderHeight are read through dynamic, so the bound object must
            // expose them or the call throws.
            dynamic item = value;
            double width = item.RenderWidth;
            double height = item.RenderHeight;

            double size = width;
            if (size < height)
                size = height;

            int mult = 2;
            if (size < 102)
                mult = 16;
            else if (size < 204)
                mult = 8;
            else if (size < 408)
                mult = 4;

            switch (property)
            {
                case "Width": return width * mult;
                case "Height": return height * mult;
                // A parameter other than "Width" or "Height" gives the int 0 rather than a double,
                // just as a null value or parameter does.
                default: return 0;
            }
        }

        public static Point Convert(double width, double height)
        {
            double size = width;
            if (size < height)
                size = height;

            int mult = 2;
            if (size < 102)
                mult = 16;
            else if (size < 204)
                mult = 8;
            else if (size < 408)
                mult = 4;

            // For example, 300 by 120 has larger side 300, which is under 408, so the factor is 4
            // and the result is (1200, 480).
            return new Point(width * mult, height * mult);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
