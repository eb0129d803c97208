/*
 * Registers attached properties on RowDefinition so grid rows can carry caller data. Only Tag has
 * typed get and set helpers; the other properties are read and written through GetValue and
 * SetValue with their field.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
 
 
namespace norlenex.util
{
      public static class RowDefinitionExtensions
    {
        #region Tag Property
         
        /// <summary>
        /// Registered with the name "Tag", which is the name to use when binding this property from
        /// markup.
        /// </summary>
        public static readonly AttachedProperty<object> TagProperty =
            AvaloniaProperty.RegisterAttached<RowDefinition, object>("Tag", typeof(RowDefinitionExtensions));

        public static void SetTag(RowDefinition element, object value)
        {
            element.SetValue(TagProperty, value);
        }

        public static object GetTag(RowDefinition element)
        {
            return element.GetValue(TagProperty);
        }
        #endregion
         

        public static readonly AttachedProperty<string> StringTagProperty =
            AvaloniaProperty.RegisterAttached<RowDefinition, string>("StringTag", typeof(RowDefinitionExtensions));

        /// <summary>
        /// Defaults to -1, so an unset row reads -1 rather than 0.
        /// </summary>
        public static readonly AttachedProperty<int> IntTagProperty =
            AvaloniaProperty.RegisterAttached<RowDefinition, int>("IntTag", typeof(RowDefinitionExtensions), -1);

        public static readonly AttachedProperty<bool> BoolTagProperty =
            AvaloniaProperty.RegisterAttached<RowDefinition, bool>("BoolTag", typeof(RowDefinitionExtensions));

        /// <summary>
        /// Defaults to null and is never created here, so a caller must set a dictionary before
        /// adding entries.
        /// </summary>
        public static readonly AttachedProperty<Dictionary<string, object>> CustomDataProperty =
            AvaloniaProperty.RegisterAttached<RowDefinition, Dictionary<string, object>>("CustomData", typeof(RowDefinitionExtensions), null);
    }
}
