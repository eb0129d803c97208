/*
 * Code-behind for a circular marker. SetEllipseViewSize sets the diameter to twice the radius, and
 * SetEllipseViewPosition offsets the top-left so the centre lands on the point. For example,
 * radius 5 at (20,30) gives left 15 and top 25.
 */
using Norlenex.Documents.RepeatableOperations;
using Norlenex.Documents.ViewModels;
using Norlenex.Documents.Elements;
using Norlenex.Documents.Views.Edit.ViewModels;
using System.Windows.Controls;
using System.Windows;

namespace Norlenex.Documents.Views.Edit.AdornerViews
{
    public partial class MoveAnchorsAdornerView:UserControl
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
            double left = point.X - EllipseView.Width / 2;
            double top = point.Y - EllipseView.Height / 2;
            Canvas.SetLeft(EllipseView, left);
            Canvas.SetTop(EllipseView, top);
        }
    }
}
