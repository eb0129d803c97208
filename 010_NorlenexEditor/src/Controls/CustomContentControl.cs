/*
 * Mirrors a styled DynamicContent property into Content: a class handler, registered once in the
 * static constructor, copies every new value across, so binding DynamicContent drives what the
 * control shows.
 */
using Avalonia;
using Avalonia.Controls;

namespace norlenex.Editor.Controls
{
    public class CustomContentControl : ContentControl
    {
        public static readonly StyledProperty<object> DynamicContentProperty =
            AvaloniaProperty.Register<CustomContentControl, object>(nameof(DynamicContent));

        static CustomContentControl()
        {
            DynamicContentProperty.Changed.AddClassHandler<CustomContentControl>((control, e) =>
                control.OnDynamicContentChanged(e));
        }

        private void OnDynamicContentChanged(AvaloniaPropertyChangedEventArgs e)
        {
            Content = e.GetNewValue<object>();
        }
        public object DynamicContent
        {
            get => GetValue(DynamicContentProperty);
            // SetCurrentValue changes the value but leaves any binding on the property in place.
            set => SetCurrentValue(DynamicContentProperty, value);
        }
    }
}
