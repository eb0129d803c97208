using System;
using System.Collections.Generic;
using System.Linq;
#if WINDOWS
using System.Windows.Data;
#else
using Avalonia.Data.Converters;
#endif
using System.Globalization;


namespace Norlenex.Documents.Converters
{
    /// <summary>
    /// Maps a double font size to the FontSizes enum and back. The enum names encode the size, with
    /// "." written as "_", e.g. 10.5 -&gt; C10_5.
    /// </summary>
    public class FontSizeConverter : IValueConverter
    {
        static List<double> _fontSizes;
        /// <summary>
        /// Throws if value is not a boxed double. C names are tried before D names, so 12 maps to
        /// C12 and not D12.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double fontSize = (double)value;

            // ToString uses the current culture; where the decimal separator is "," the "."
            // replacement has no effect and 10.5 will not match C10_5.
            string mark = "C" + fontSize.ToString();
            mark = mark.Replace(".", "_");
            FontSizes outFontSize = FontSizes.C12;
            if (Enum.TryParse(mark, out outFontSize))
            {
                return outFontSize;
            }
            else
            {
                mark = "D" + fontSize.ToString();
                mark = mark.Replace(".", "_");
                if (Enum.TryParse(mark, out outFontSize))
                {
                    return outFontSize;
                }
                else//处理值不在枚举之列的情况.
                {
                    //获取比它小的最大值
                    double smalLargestValue = FontSizeValues.First();
                    foreach (var item in FontSizeValues)
                    {
                        if (item > fontSize)
                        {
                            break;
                        }
                        smalLargestValue = item; 
                    }

                    // A listed value with no enum member (3, 4, 20 under C, ...) still ends in
                    // GetFontSize, which returns that method's fallback.
                    return GetFontSize(smalLargestValue);
                }

            }
        }

        /// <summary>
        /// 获取字体大小值的枚举
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static FontSizes GetFontSize(double value)
        {         
            double fontSize = value;

            string mark = "C" + fontSize.ToString();
            mark = mark.Replace(".", "_");
            FontSizes outFontSize = FontSizes.C12;
            if (Enum.TryParse(mark, out outFontSize))
            {
                return outFontSize;
            }
            else
            {
                mark = "D" + fontSize.ToString();
                mark = mark.Replace(".", "_");
                if (Enum.TryParse(mark, out outFontSize))
                {
                    return outFontSize;
                }
            }

            return outFontSize;
        }

        /// <summary>
        /// Inverse of Convert: strips the one-letter prefix and turns "_" back into ".".
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            FontSizes fontSize = (FontSizes)value;

           return GetValue(fontSize);
        }

        /// <summary>
        /// D10_5 -&gt; "10_5" -&gt; "10.5" -&gt; 10.5. On a failed parse TryParse sets result to 0,
        /// so the 12 set above does not survive.
        /// </summary>
        public static double GetValue(FontSizes fontSize)
        {
            string value = fontSize.ToString().Substring(1).Replace("_", ".");

            double result = 12;
            double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
            return result;
        }

        /// <summary>
        /// Lazily built once and shared, and must stay in ascending order for the round-down search
        /// in Convert. Not locked, so first access from two threads may build it twice.
        /// </summary>
        public static List<double> FontSizeValues
        {
            get
            {
                if (_fontSizes == null)
                {
                    _fontSizes = new List<double>()
                    {
                        3,4,5,5.5,6.5,7.5,8,9,10,10.5,11,12,14,16,18,
                        20,22,24,26,28,34,36,39,42,45,48,72,80,88,
                        96,104,112,120,128,136,144,152,160,168,176,184,192,200,208,216,224,232,
                        240,248,256,272,288,304,320,336,352,368,384,400,416,432,448,464,480,496,512,
                        544,576,608,640,672,704,736
                    };
                }

                return _fontSizes;
            }
        }


    }
    
}

namespace Norlenex.Documents
{
    public enum FontSizes
    {
        C5,
        C5_5,
        C6_5,
        C7_5,
        C9,
        C10_5,
        C12,
        C14,
        C16,
        C18,
        C22,
        C26,
        C34,
        C36,
        C39,
        C42,
        C45,
        D5,
        D5_5,
        D6_5,
        D7_5,
        D8,
        D9,
        D10,
        D10_5,
        D11,
        D12,
        D14,
        D16,
        D18,
        D20,
        D22,
        D24,
        D26,
        D28,
        D36,
        D48,
        D72,
        D80,
        D88,
        D96,
        D104,
        D112,
        D120,
        D128,
        D136,
        D144,
        D152,
        D160,
        D168,
        D176,
        D184,
        D192,
        D200,
        D208,
        D216,
        D224,
        D232,
        D240,
        D248,
        D256,
        D272,
        D288,
        D304,
        D320,
        D336,
        D352,
        D368,
        D384,
        D400,
        D416,
        D432,
        D448,
        D464,
        D480,
        D496,
        D512,
        D544,
        D576,
        D608,
        D640,
        D672,
        D704,
        D736
    }
}
