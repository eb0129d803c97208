using Norlenex.Languages;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Utils;

namespace Norlenex.ViewModels.Converters
{
    public class PrinterNamesJoinToStringConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value == null)
                    return null;
                IEnumerable<string> list = value as IEnumerable<string>;
                if (list == null)
                    return null;

                // Uses "、" when the UI language is Chinese and ", " otherwise.
                string splitString = "、";
                if (AppViewModel.Instance.Settings.Language.Code != LanguageManager.Chinese.Code)
                    splitString = ", ";
                return string.Join(splitString, list);

            }
            catch(Exception e) { LogUtil.Log(e, ""); }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
