/*
 * Registers attached properties owned by ColumnDefinitionExtensions that let arbitrary extra
 * values be stored on a Grid ColumnDefinition.
 */
using Avalonia;
using Avalonia.Controls;
using System.Collections.Generic;

namespace norlenex.util
{
    public class ColumnDefinitionExtensions 
    {
        /// <summary>
        /// Only this property has Get/Set helpers; the others are read and written with GetValue
        /// and SetValue directly.
        /// </summary>
        public static readonly AttachedProperty<object?> TagProperty =
            AvaloniaProperty.RegisterAttached<ColumnDefinition, object?>("Tag", typeof(ColumnDefinitionExtensions));

        public static void SetTag(ColumnDefinition element, object? value) =>
            element.SetValue(TagProperty, value);

        public static object? GetTag(ColumnDefinition element) =>
            element.GetValue(TagProperty);

        public static readonly AttachedProperty<string?> StringTagProperty =
            AvaloniaProperty.RegisterAttached<ColumnDefinition, string?>("StringTag", typeof(ColumnDefinitionExtensions));

        /// <summary>
        /// Defaults to -1, so an unset IntTag reads as -1 rather than 0.
        /// </summary>
        public static readonly AttachedProperty<int> IntTagProperty =
            AvaloniaProperty.RegisterAttached<ColumnDefinition, int>("IntTag", typeof(ColumnDefinitionExtensions), defaultValue: -1);

        public static readonly AttachedProperty<bool> BoolTagProperty =
            AvaloniaProperty.RegisterAttached<ColumnDefinition, bool>("BoolTag", typeof(ColumnDefinitionExtensions), defaultValue: false);

        /// <summary>
        /// The default is null rather than a shared dictionary, so callers must assign their own
        /// instance per column before adding entries.
        /// </summary>
        public static readonly AttachedProperty<Dictionary<string, object>> CustomDataProperty =
            AvaloniaProperty.RegisterAttached<ColumnDefinition, Dictionary<string, object>>("CustomData", typeof(ColumnDefinitionExtensions), defaultValue: null);
    }

}
