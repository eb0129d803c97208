/*
 * Shows the printable-area rectangle only for a Printer whose default left or right margin is
 * positive. Anything else collapses it, including null, another type, or a printer with zero side
 * margins.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;
using norlenex.Print;

namespace Norlenex.ViewModels.Converters
{
    public class PrintRectVisibilityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value is Printer)
            {
                Printer printer = value as Printer;
                if (printer.DefaultMarginLeft > 0 || printer.DefaultMarginRight > 0)
                    return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter is one-way only, so any write-back throws.
            throw new NotImplementedException();
        }
    }
}
