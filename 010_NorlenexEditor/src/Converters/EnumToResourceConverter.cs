using System;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;

namespace norlenex.Editor.Converters
{
    /// <summary>
    /// An enum value as the text of its language resource "{EnumType}.{Name}" (e.g.
    /// "DataBindingType.Input"), as EnumTemplateSelector names it; the value's name when there
    /// is no such resource.
    /// </summary>
    public class EnumToResourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not Enum)
            {
                return value;
            }
            var key = $"{value.GetType().Name}.{Enum.GetName(value.GetType(), value)}";
            return Application.Current != null && Application.Current.TryFindResource(key, out var resource) ? resource : value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
