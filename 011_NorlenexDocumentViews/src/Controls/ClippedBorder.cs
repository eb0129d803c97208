/*
 * Extends Border with a bindable IsTransparent flag. Its constructor builds a black, borderless
 * inner Border whose corner radius, width and height track this control's own values through
 * bindings.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace Norlenex.Document.Views.Controls {
    public class ClippedBorder : Border {
        public static readonly StyledProperty<bool> IsTransparentProperty =
            AvaloniaProperty.Register<ClippedBorder, bool>(nameof(IsTransparent));

        public bool IsTransparent {
            get => GetValue<bool>(IsTransparentProperty);
            set => SetValue<bool>(IsTransparentProperty, value);
        }
        public ClippedBorder() {
            var border = new Border() {
                Background = Brushes.Black,
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(0)
            };
            // Each binding uses this control as its source in one-way mode, so the inner border
            // copies CornerRadius, Width and Height from here and never writes back.
            border.Bind(Border.CornerRadiusProperty, new Binding("CornerRadius") {Source = this, Mode = BindingMode.OneWay});
            border.Bind(Border.WidthProperty, new Binding("Width") {Source = this, Mode = BindingMode.OneWay});
            border.Bind(Border.HeightProperty, new Binding("Height") {Source = this, Mode = BindingMode.OneWay});
        }
    }
}
