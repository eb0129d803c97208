/*
 * Returns true only when every bound value is a bool equal to a target: the converter parameter,
 * given as a bool or a parseable string, or true when no usable parameter is given. Any null or
 * unset value, or any exception, gives false.
 */
using Avalonia;
using Avalonia.Data.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using norlenex.Util;

namespace norlenex.Editor.Converters
{
    /// <summary>
    /// 3.2.0 多布尔值判断转换器(比较参数)
    /// </summary>
    public class BooleansConditionMultiConverter : IMultiValueConverter
    {


        public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                bool paramValue = false;
                bool isUseParam = parameter != null && (parameter is bool || parameter is string);
                if (isUseParam)
                {
                    if (parameter is bool) paramValue = (bool)parameter;
                    // An unparsable string turns the parameter off, so "yes" compares against
                    // true, while "False" makes [false, false] give true.
                    if (parameter is string) isUseParam = bool.TryParse(parameter.ToString(), out paramValue);
                }
                //判空
                if (values == null) return false;
                //判集合数
                if (values.Count() == 0) return false;
                //判集合元素
                var list = values.Where(v => v != AvaloniaProperty.UnsetValue && v != null).ToList();
                if (list.Count != values.Count) return false;

                // A non-bool element makes Cast throw InvalidCastException while All runs; the
                // catch below logs it and returns false.
                return list.Cast<bool>().All(c => c == (isUseParam ? paramValue : true));
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
                return false;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
