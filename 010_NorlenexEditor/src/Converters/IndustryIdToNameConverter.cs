using Avalonia.Data.Converters;
using norlenex.Editor.ViewModels;
using Norlenex.WebApi;
using System;
using System.Globalization;
using System.Linq;

namespace norlenex.Editor.Converters
{
    /// <summary>
    /// The user's industry id to the industry's name in the current language (IndustryManager's
    /// list); an id that is not in the list gives an empty text.
    /// </summary>
    public class IndustryIdToNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var id = value as string;
            var industrys = IndustryManager.GetIndustrys(AppViewModel.Instance.Settings.Language);
            return industrys?.FirstOrDefault(x => x.id == id)?.industry ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
