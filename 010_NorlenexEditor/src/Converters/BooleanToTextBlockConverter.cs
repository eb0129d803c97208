/*
 * Turns a bool into a TextBlock whose text comes from application resources, looked up under a key
 * built from an optional namespace and "True" or "False". The namespace is the converter
 * parameter, or PropertyName when the parameter is blank. Lookup falls back from the namespaced
 * key to the bare key, and then to the key text itself.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace norlenex.Editor.Converters
{
    public class BooleanToTextBlockConverter : IValueConverter
    {
        public string PropertyName { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;
            if (!(value is bool)) return null;
            var boolString = (bool)value ? "True" : "False";
            var ns = parameter as string;
            if (string.IsNullOrWhiteSpace(ns)) ns = this.PropertyName;
            // Example: true with parameter "Printer" gives key "Printer.True"; if neither
            // "Printer.True" nor "True" is a resource, the text shown is "Printer.True".
            var resourceKey = string.IsNullOrWhiteSpace(ns)
                ? boolString
                : $"{ns}.{boolString}";
            var text = ResolveLocalizedText(resourceKey, boolString);
            // A new TextBlock is created on every conversion, so the bound content is a fresh
            // control each time the value changes.
            return new TextBlock { Text = text };
        }

        private static string ResolveLocalizedText(string resourceKey, string fallbackKey)
        {
            if (TryGetResourceString(resourceKey, out var text))
            {
                return text;
            }

            if (!string.Equals(resourceKey, fallbackKey, StringComparison.Ordinal)
                && TryGetResourceString(fallbackKey, out text))
            {
                return text;
            }

            return resourceKey;
        }

        private static bool TryGetResourceString(string key, out string text)
        {
            text = null;
            var app = Avalonia.Application.Current;
            if (app is not Avalonia.Controls.IResourceHost host
                || !host.TryFindResource(key, out var resource))
            {
                return false;
            }

            // A null, unset or empty resource counts as missing, so the caller moves on to its
            // next fallback.
            if (resource == null || resource == AvaloniaProperty.UnsetValue)
            {
                return false;
            }

            text = resource.ToString();
            return !string.IsNullOrEmpty(text);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return AvaloniaProperty.UnsetValue;
        }
    }
}
