/*
 * Multiplies the values of a multi-binding into one double factor. The product starts at 1.0, and
 * BaseScale is returned only when the values array itself is null.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Norlenex.Documents.Views.Converters
{
    /// <summary>
    /// 字体大小转换器
    /// </summary>
    public class DisplayFontSizeConverter : IMultiValueConverter
    {
        public DisplayFontSizeConverter()
        {
            // BaseScale defaults to 1.0, the factor used for a null values array.
            this.BaseScale = 1.0;
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return GetValue(values);
        }

        private double GetValue(object[] values)
        {
            if (values == null) return this.BaseScale;

            var scale = 1.0;

            for (int i = 0; i < values.Length; i++)
            {
                // Null and unset sources are skipped, so an unresolved binding acts as 1; for
                // example 1.5, UnsetValue and 2 give 3. Any other value must be a boxed double, or
                // the cast throws.
                if (values[i] != null && values[i] != DependencyProperty.UnsetValue) scale *= (double)values[i];
            }

            return scale;
        }

        /// <summary>
        /// 是否级差2取整
        /// </summary>
        public bool IsRound { get; set; }

        /// <summary>
        /// 基础放大倍数
        /// </summary>
        public double BaseScale { get; set; }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
