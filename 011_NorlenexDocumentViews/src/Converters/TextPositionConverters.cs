using System;
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Norlenex.BarCodes;

namespace Norlenex.Document.Views.Converters
{
    /// <summary>
    /// Base of the barcode layout converters: a missing text position counts as Bottom. The bars
    /// take the star row and the caption the other; with Top the caption is row 0.
    /// </summary>
    public abstract class TextPositionConverterBase : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            Convert(value is TextPosition position ? position : TextPosition.Bottom);

        protected abstract object Convert(TextPosition position);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>The bars' row: 1 under a top caption, else 0.</summary>
    public class TextPositionToRowConverter : TextPositionConverterBase
    {
        protected override object Convert(TextPosition position) => position == TextPosition.Top ? 1 : 0;
    }

    /// <summary>The caption's row: 0 for a top caption, else 1.</summary>
    public class TextPositionReverseToRowConverter : TextPositionConverterBase
    {
        protected override object Convert(TextPosition position) => position == TextPosition.Top ? 0 : 1;
    }

    /// <summary>The bars span both rows when there is no caption.</summary>
    public class TextPositionToRowSpanConverter : TextPositionConverterBase
    {
        protected override object Convert(TextPosition position) => position == TextPosition.None ? 2 : 1;
    }

    /// <summary>The bars are always shown; the caption's visibility is decided elsewhere.</summary>
    public class TextPositionToVisibilityConverter : TextPositionConverterBase
    {
        protected override object Convert(TextPosition position) => true;
    }

    /// <summary>Row 0: the caption's Auto height under Top, else the bars' star.</summary>
    public class TextPositionToBottomRowHeightConverter : TextPositionConverterBase
    {
        protected override object Convert(TextPosition position) => position != TextPosition.Top ? GridLength.Star : GridLength.Auto;
    }

    /// <summary>Row 1: nothing without a caption, the bars' star under Top, else the caption.</summary>
    public class TextPositionToTopRowHeightConverter : TextPositionConverterBase
    {
        protected override object Convert(TextPosition position) =>
            position == TextPosition.None ? new GridLength(0) : position == TextPosition.Top ? GridLength.Star : GridLength.Auto;
    }
}
