/*
 * Joins a sequence of printer names into one display string. The separator is "、" when the app
 * language code matches Chinese and ", " otherwise.
 */
using Avalonia.Data.Converters;
using norlenex.Editor.ViewModels;
using norlenex.Languages;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Utils;

namespace norlenex.Editor.Converters
{
    public class PrinterNamesJoinToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value == null)
                    return null;
                // A value that is not a sequence of strings yields null rather than its ToString
                // text.
                IEnumerable<string> list = value as IEnumerable<string>;
                if (list == null)
                    return null;

                string splitString = "、";
                if (AppViewModel.Instance.Settings.Language.Code != LanguageManager.Chinese.Code)
                    splitString = ", ";
                return string.Join(splitString, list);

            }
            catch(Exception e) { LogUtil.Log(e, ""); }
            // Any exception, including one from reading the language settings, is logged and the
            // result is null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // UnsetValue tells the binding there is nothing to write back.
            return Avalonia.AvaloniaProperty.UnsetValue;
        }
    }
}
