/*
 * Code-behind for a circular eraser cursor. SetEraserSize sets the ellipse's diameter to twice the
 * radius, and SetEraserPosition centres it on a point using the current width and height, so set
 * the size first or the centring uses the old size.
 */
using Norlenex.Documents.RepeatableOperations;
using Norlenex.Documents.ViewModels;
using Norlenex.Documents.Elements;
using System.Windows;
using System.Windows.Controls;
using Norlenex.Documents.Views.Edit.ViewModels;

namespace Norlenex.Documents.Views.Edit.AdornerViews
{
    public partial class EraserView:UserControl
    {
        public EraserView()
        {
            InitializeComponent();
        }
        public void SetEraserSize(double radius)
        {
            EraserEllipse.Width = 2 * radius;
            EraserEllipse.Height = 2 * radius;
        }
        public void SetEraserPosition(Point point)
        {
            double left = point.X - EraserEllipse.Width / 2;
            double top = point.Y - EraserEllipse.Height / 2;
            Canvas.SetLeft(EraserEllipse, left);
            Canvas.SetTop(EraserEllipse, top);
        }
    }
}
