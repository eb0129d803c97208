/*
 * Draws the eraser cursor as an ellipse on a canvas, sized from a radius and centred on a pointer
 * position.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using System.Diagnostics.CodeAnalysis;

namespace Norlenex.Document.Views
{
    public partial class EraserView : UserControl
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
            // Centring uses the ellipse's current size, so call SetEraserSize first; radius 5
            // gives 10×10, and point (20,30) then gives left 15, top 25.
            var left = point.X - EraserEllipse.Width / 2;
            var top = point.Y - EraserEllipse.Height / 2;
            Canvas.SetLeft(EraserEllipse, left);
            Canvas.SetTop(EraserEllipse, top);
        }
    }
}
