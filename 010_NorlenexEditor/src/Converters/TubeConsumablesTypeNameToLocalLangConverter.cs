using System;
using System.Globalization;
using Avalonia.Data.Converters;
using norlenex.Util;

namespace norlenex.Editor.Converters
{
    /// <summary>
    /// The name of a tube consumable type (as the web API gives it) in the interface language:
    /// the string "TubeConsumablesType.&lt;name&gt;", else the name as given.
    /// </summary>
    public class TubeConsumablesTypeNameToLocalLangConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var name = value?.ToString();
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }
            var text = ResourceUtil.GetString("TubeConsumablesType." + name);
            return string.IsNullOrEmpty(text) ? name : text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
