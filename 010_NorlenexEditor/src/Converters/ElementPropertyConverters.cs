using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Norlenex.Document.Views.ViewModels;
using norlenex.Util;

namespace norlenex.Editor.Converters
{
    /// <summary>
    /// The angle the text alignment icons turn by for a text direction: a quarter turn for text
    /// that runs top to bottom, back for text that runs bottom to top.
    /// </summary>
    public class TextDirectionToAngleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value switch
            {
                TextDirection.Vertical => 90.0,
                TextDirection.HorizontalRotateNeg90 => -90.0,
                _ => 0.0,
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Whether a text alignment is the one the parameter names (e.g. "Center").
    /// </summary>
    public class TextAlignmentStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is TextAlignment alignment && string.Equals(alignment.ToString(), parameter?.ToString(), StringComparison.Ordinal);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// The font size of the selected object: a text element's, or the selection's when several
    /// elements are selected; none for other objects.
    /// </summary>
    public class SelectObjectToFontSize : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value switch
            {
                TextElementViewModel text => text.FontSize,
                SelectedElementsViewModel selection => selection.FontSize,
                _ => null,
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// A printer as the status bar names it: its display name.
    /// </summary>
    public class PrinterToDisplayNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is norlenex.Print.Printer printer ? printer.DisplayName : value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Whether an image element's type is the one the parameter names (e.g. "BlackWhite").
    /// </summary>
    public class ImageTypeToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Enum && string.Equals(value.ToString(), parameter?.ToString(), StringComparison.Ordinal);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
