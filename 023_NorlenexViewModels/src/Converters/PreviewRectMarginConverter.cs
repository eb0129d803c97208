/*
 * Computes a horizontal margin for a preview rectangle from its larger side. It uses the same size
 * steps as PreviewSizeConverter, so the left and right margins are 16, 8, 4 or 2, with no top or
 * bottom margin.
 */
using System;
using System.Windows;
using System.Globalization;

namespace Norlenex.ViewModels.Converters
{
    public class PreviewRectMarginConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return new Thickness();

            // Width and Height are read through dynamic, so any object with numeric properties of
            // those names works. A missing one throws at run time.
            dynamic item = value;
            double width = item.Width;
            double height = item.Height;

            double size = width;
            if (size < height)
                size = height;

            int mult = 2;
            // For example, 150 by 90 gives size 150, which is under 204, so the margin is 8 on
            // each side.
            if (size < 102)
                mult = 16;
            else if (size < 204)
                mult = 8;
            else if (size < 408)
                mult = 4;

            return new Thickness(mult, 0, mult, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
