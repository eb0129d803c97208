/*
 * Multiplies BaseValue by every resolved value of a multi-binding and returns one double, so a
 * scale factor can be applied through layout sizes.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Norlenex.Documents.Views.Converters
{
    /// <summary>
    /// 布局缩放转换器
    /// </summary>
    public class LayoutScaleConverter : IMultiValueConverter
    {
        public LayoutScaleConverter()
        {
            this.BaseValue = 1;
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //某些元素会在放大缩小时变形，将缩放隐藏到布局中，以免这些元素发生变形
            return GetValue(values);
        }

        private double GetValue(object[] values)
        {
            if (values == null) return this.BaseValue;

            // The product starts from BaseValue, e.g. BaseValue 2 with bound values 0.5 and 1.5
            // gives 1.5.
            var scale = this.BaseValue;

            for (int i = 0; i < values.Length; i++)
            {
                // Null and UnsetValue entries are skipped as a factor of 1; a non-null value that
                // is not a boxed double makes the cast throw.
                if (values[i] != null && values[i] != DependencyProperty.UnsetValue) scale *= (double)values[i];
            }

            return scale;
        }

        /// <summary>
        /// 基础值
        /// </summary>
        public double BaseValue { get; set; }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
