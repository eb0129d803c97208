using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;

namespace Norlenex.Document.Views.Converters
{
    /// <summary>
    /// Keeps a size constant on screen: BaseValue (or a numeric parameter) divided by the scale.
    /// A scale of 0 or less gives BaseValue.
    /// </summary>
    public class ReverseDoubleConverter : IValueConverter
    {
        public double BaseValue { get; set; } = 1;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double baseValue = parameter != null && double.TryParse(parameter.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var p) ? p : BaseValue;
            return value is double scale && scale > 0 ? baseValue / scale : baseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// A font size as the size selector shows it: the name a size of the "C" list has in the
    /// language resources ("DataTemplate.FontSizes.C12"), else the number.
    /// </summary>
    public class FontSizeDisplayTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not double size)
            {
                return value?.ToString();
            }
            if (Norlenex.Documents.Converters.FontSizeConverter.FontSizeValues.Contains(size))
            {
                var font = Norlenex.Documents.Converters.FontSizeConverter.GetFontSize(size).ToString();
                if (font.StartsWith("C", StringComparison.Ordinal)
                    && Application.Current != null
                    && Application.Current.TryFindResource("DataTemplate.FontSizes." + font, out var name) && name is string text)
                {
                    return text;
                }
            }
            return size.ToString(CultureInfo.CurrentCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// A number times Scale (e.g. half a line's height, where the line's stroke runs).
    /// </summary>
    public class ScaleValueConverter : IValueConverter
    {
        public double Scale { get; set; } = 1;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is double d ? d * Scale : 0.0;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Reverses the sign of a number, both ways.
    /// </summary>
    public class NegativeDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is double d ? -d : 0.0;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value is double d ? -d : 0.0;
    }

    /// <summary>
    /// Hides zoom in the layout: BaseValue times every number given (the value and the scales).
    /// Values not yet bound are skipped.
    /// </summary>
    public class LayoutScaleConverter : IMultiValueConverter
    {
        public double BaseValue { get; set; } = 1;

        public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
        {
            double result = BaseValue;
            foreach (var value in values)
            {
                if (value is double d) result *= d;
                else if (value is int i) result *= i;
            }
            return result;
        }
    }

    /// <summary>
    /// A font size as shown: the product of the size and its display and layout scales; 1.0 with
    /// no number given.
    /// </summary>
    public class DisplayFontSizeConverter : IMultiValueConverter
    {
        public double BaseScale { get; set; } = 1.0;

        public bool IsRound { get; set; }

        public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null) return BaseScale;
            double scale = 1.0;
            foreach (var value in values)
            {
                if (value is double d) scale *= d;
            }
            return scale;
        }
    }

    /// <summary>
    /// A margin (the first value) times every scale after it.
    /// </summary>
    public class LayoutThicknessScaleConverter : IMultiValueConverter
    {
        public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Count < 1 || values[0] is not Thickness thickness) return new Thickness(0);
            double scale = 1.0;
            for (int i = 1; i < values.Count; i++)
            {
                if (values[i] is double d) scale *= d;
            }
            return new Thickness(thickness.Left * scale, thickness.Top * scale, thickness.Right * scale, thickness.Bottom * scale);
        }
    }

    /// <summary>
    /// The position of an element's mirror image about an axis, in layout units: values are the
    /// axis position, the element's left (or top), its width (or height) and the layout scale.
    /// </summary>
    public class MirrorPositionLayoutScaleConverter : IMultiValueConverter
    {
        public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Count < 4 || values[0] is not double center || values[1] is not double position
                || values[2] is not double length || values[3] is not double scale)
                return 0.0;
            return (2 * center - position - length) * scale;
        }
    }

    /// <summary>
    /// A thickness kept constant on screen: BaseThickness divided by the scale.
    /// </summary>
    public class ReverseThicknessConverter : IValueConverter
    {
        public Thickness BaseThickness { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double scale = value is double d && d > 0 ? d : 1;
            return new Thickness(BaseThickness.Left / scale, BaseThickness.Top / scale, BaseThickness.Right / scale, BaseThickness.Bottom / scale);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// A margin kept constant on screen: Margin divided by the scale.
    /// </summary>
    public class ScaleMarginConverter : IValueConverter
    {
        public Thickness Margin { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double scale = value is double d && d > 0 ? d : 1;
            return new Thickness(Margin.Left / scale, Margin.Top / scale, Margin.Right / scale, Margin.Bottom / scale);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Places a resize handle of ScreenSize pixels half outside the flagged sides of the frame.
    /// </summary>
    public class ResizeHandleMarginConverter : IValueConverter
    {
        public bool Left { get; set; }
        public bool Top { get; set; }
        public bool Right { get; set; }
        public bool Bottom { get; set; }
        public double ScreenSize { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double offset = -ScreenSize / 2 / (value is double d && d > 0 ? d : 1);
            return new Thickness(Left ? offset : 0, Top ? offset : 0, Right ? offset : 0, Bottom ? offset : 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Places the rotate handle HandleScreenSize pixels outside the frame's bottom-right corner.
    /// </summary>
    public class RotateThumbMarginConverter : IValueConverter
    {
        public double HandleScreenSize { get; set; }
        public double ScreenSize { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double offset = -HandleScreenSize / (value is double d && d > 0 ? d : 1);
            return new Thickness(0, 0, offset, offset);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Offsets the rotate thumb by Right and Bottom screen pixels.
    /// </summary>
    public class RotateThumbPositionConverterConverter : IValueConverter
    {
        public double Bottom { get; set; }
        public double Right { get; set; }
        public double ThumbHeight { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double scale = value is double d && d > 0 ? d : 1;
            return new Thickness(0, 0, Right / scale, Bottom / scale);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Centres a table's horizontal splitter on the row border: half the border thickness below.
    /// </summary>
    public class HorizontalGridSplitterMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new Thickness(0, 0, 0, value is double d ? -d / 2 : 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
