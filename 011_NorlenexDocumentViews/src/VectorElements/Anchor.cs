/*
 * Abstract handle for one editable point of a path segment: subclasses supply GetPoint and
 * SetPoint, and Move shifts the point by an offset through those two calls.
 */
using Avalonia.Media;
using Avalonia;

namespace Norlenex.Document.Views.VectorElements
{
    public abstract class Anchor
    {
        public abstract Point GetPoint();
        public abstract void SetPoint(Point newPoint);

        public Anchor(object source)
        {
            Source = source;
        }

        public object Source { get; private set; }

        public virtual void Move(double left, double top)
        {
            var p1 = GetPoint();
            var newPoint = new Point(p1.X + left, p1.Y + top);
            SetPoint(newPoint);
        }
    }
}
