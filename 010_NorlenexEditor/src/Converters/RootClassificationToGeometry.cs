/*
 * Turns a BorderClassification into a closed rectangle path geometry sized by its Width and
 * Height, for use in Avalonia bindings; any other value yields null, and converting back always
 * returns null.
 */
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Norlenex.WebApi.Model;
using System;
using System.Globalization;

namespace norlenex.Editor.Converters
{
    public class RootClassificationToGeometry : IValueConverter
    {
        public RootClassificationToGeometry()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is BorderClassification classification)
            {
                // With Width 40 and Height 20 the path is "M0,0H40 V 20H 0Z", a rectangle drawn
                // from the origin.
                return StreamGeometry.Parse($"M0,0H{classification.Width} V {classification.Height}H 0Z"); ;
            }

            // 转换不成功时返回null
            return default(StreamGeometry);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // 不支持反向转换，返回 null
            return null;
        }
    }
}
