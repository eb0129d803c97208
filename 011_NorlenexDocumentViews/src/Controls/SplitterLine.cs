using Avalonia;
using Avalonia.Controls.Shapes;
using Avalonia.Media;

namespace Norlenex.Document.Views.Controls
{
    /// <summary>
    /// A table border line: a straight stroke along the middle of its box, vertical or
    /// horizontal. The box's cross size is the line's thickness.
    /// </summary>
    public class SplitterLine : Shape
    {
        public static readonly StyledProperty<bool> IsVerticalProperty =
            AvaloniaProperty.Register<SplitterLine, bool>(nameof(IsVertical));

        static SplitterLine()
        {
            AffectsGeometry<SplitterLine>(IsVerticalProperty, BoundsProperty);
        }

        public bool IsVertical
        {
            get => GetValue(IsVerticalProperty);
            set => SetValue(IsVerticalProperty, value);
        }

        protected override Geometry CreateDefiningGeometry()
        {
            var size = Bounds.Size;
            return IsVertical
                ? new LineGeometry(new Point(size.Width / 2, 0), new Point(size.Width / 2, size.Height))
                : new LineGeometry(new Point(0, size.Height / 2), new Point(size.Width, size.Height / 2));
        }
    }
}
