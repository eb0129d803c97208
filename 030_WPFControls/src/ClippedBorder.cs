using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WPF.Controls
{
    /// <summary>
    /// Border that clips its child to its own rounded corners, so content such as CustomPopup's
    /// panel does not paint over them.
    /// </summary>
    public class ClippedBorder : Border
    {
        protected override Size ArrangeOverride(Size finalSize)
        {
            Size size = base.ArrangeOverride(finalSize);
            if (Child != null)
            {
                // The inner radius is the corner radius less half the border's thickness.
                double radius = Math.Max(0, CornerRadius.TopLeft - BorderThickness.Left / 2);
                Child.Clip = new RectangleGeometry(new Rect(Child.RenderSize), radius, radius);
            }
            return size;
        }
    }
}
