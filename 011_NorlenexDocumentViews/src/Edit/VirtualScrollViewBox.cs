using Avalonia;
using Avalonia.Controls;

namespace Norlenex.Document.Views.Edit
{
    /// <summary>
    /// Scroll arithmetic for content placed on a canvas (Canvas.Left/Top) inside a viewport: the
    /// scrollable extent is the union of the viewport and the content, with its origin at 0.
    /// </summary>
    public class VirtualScrollViewBox
    {
        private readonly Control _viewport;
        private readonly Control _content;

        public VirtualScrollViewBox(Control viewport, Control content)
        {
            _viewport = viewport;
            _content = content;
        }

        private Rect ContentRect
        {
            get
            {
                double left = Canvas.GetLeft(_content), top = Canvas.GetTop(_content);
                return new Rect(double.IsNaN(left) ? 0 : left, double.IsNaN(top) ? 0 : top, _content.Bounds.Width, _content.Bounds.Height);
            }
        }

        private Rect ViewportBounds => new Rect(_viewport?.Bounds.Size ?? default);

        private Rect Extent => ViewportBounds.Union(ContentRect);

        /// <summary>
        /// The whole scrollable area, at the origin.
        /// </summary>
        public Rect VirtualViewRect => new Rect(Extent.Size);

        /// <summary>
        /// The visible part, in the coordinates of VirtualViewRect.
        /// </summary>
        public Rect ViewprotRect => ViewportBounds.Translate(new Vector(-Extent.X, -Extent.Y));

        /// <summary>
        /// Scrolls so that the viewport starts at offset, given on a track as long as the viewport.
        /// </summary>
        public void SetHorizontalOffset(double offset)
        {
            var extent = Extent;
            double viewportLeft = ViewportBounds.Width > 0 ? offset * extent.Width / ViewportBounds.Width : 0;
            Canvas.SetLeft(_content, ContentRect.X - extent.X - viewportLeft);
        }

        public void SetVerticalOffset(double offset)
        {
            var extent = Extent;
            double viewportTop = ViewportBounds.Height > 0 ? offset * extent.Height / ViewportBounds.Height : 0;
            Canvas.SetTop(_content, ContentRect.Y - extent.Y - viewportTop);
        }
    }
}
