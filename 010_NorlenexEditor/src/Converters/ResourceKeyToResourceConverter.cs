using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Data.Converters;

namespace norlenex.Editor.Converters
{
    /// <summary>
    /// The converter of ResourceKeyBindingExtension: values are the target control and the bound
    /// value; the value (through ResourceKeyConverter, then StringFormat) is a resource key, and
    /// the resource found from the control is the result.
    /// </summary>
    public class ResourceKeyToResourceConverter : IMultiValueConverter
    {
        public IValueConverter ResourceKeyConverter { get; set; }

        public object ConverterParameter { get; set; }

        public string StringFormat { get; set; }

        public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Count < 2 || values[0] is not Control control || values[1] == null)
            {
                return null;
            }
            var key = ResourceKeyConverter != null
                ? ResourceKeyConverter.Convert(values[1], typeof(object), ConverterParameter, culture)
                : values[1];
            if (!string.IsNullOrEmpty(StringFormat))
            {
                key = string.Format(StringFormat, key);
            }
            return key != null && control.TryFindResource(key, out var resource) ? resource : null;
        }
    }
}
