using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using norlenex.Languages;

namespace norlenex.Editor.Converters
{
    /// <summary>
    /// The flag of a language in the language menu: Themes/Images/Languages/&lt;code&gt;.png, or none
    /// when there is no such image.
    /// </summary>
    public class LanguageToBitmapImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not Language language)
            {
                return null;
            }
            var uri = new Uri($"avares://norlenex.Editor/Themes/Images/Languages/{language.Code}.png");
            return AssetLoader.Exists(uri) ? new Bitmap(AssetLoader.Open(uri)) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
