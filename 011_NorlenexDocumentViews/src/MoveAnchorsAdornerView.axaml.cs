/*
 * Sizes and places an ellipse on a canvas. The position is taken as the ellipse's centre, and the
 * size is set by radius.
 */
using Avalonia;
using Avalonia.Controls;

namespace Norlenex.Document.Views;

public partial class MoveAnchorsAdornerView : UserControl
{
    public MoveAnchorsAdornerView()
    {
        InitializeComponent();
    }

    public void SetEllipseViewSize(double radius)
    {
        EllipseView.Width = 2 * radius;
        EllipseView.Height = 2 * radius;
    }

    public void SetEllipseViewPosition(Point point)
    {
        // This subtracts half the current size, so call SetEllipseViewSize first or the centre
        // will be offset.
        var left = point.X - EllipseView.Width / 2;
        var top = point.Y - EllipseView.Height / 2;
        Canvas.SetLeft(EllipseView, left);
        Canvas.SetTop(EllipseView, top);
    }
}
