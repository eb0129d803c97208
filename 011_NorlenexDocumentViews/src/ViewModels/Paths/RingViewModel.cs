/*
 * Builds a ring outline for a ring element as an outer ellipse with an inner ellipse cut out. The
 * ring is redrawn when the stroke thickness changes, because the outer ellipse is inset by the
 * stroke.
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using System;
using System.Linq;
using Norlenex.Document.Views.Elements.Paths;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Document.Views.ViewModels.Paths
{
    public class RingViewModel : PathWithInnerPartViewModel
    {
        public RingViewModel(RingElement ringElement, DocumentViewModel parent) : base(ringElement, parent)
        {
            SaveCurrentValues();
        }

        public override double StrokeThickness
        {
            get
            {
                return base.StrokeThickness;
            }
            set
            {
                // The value is read back after assignment and compared, so no Geometry notice is
                // raised when the base setter leaves the thickness unchanged.
                var old = StrokeThickness;
                base.StrokeThickness = value;
                if (old != StrokeThickness)
                {
                    OnPropertyChanged(nameof(Geometry));
                }
            }
        }

        protected override Geometry GetGeometry()
        {
            //CombinedGeometry.剪切模式：目的几何中，除了重叠部分，都是剪切几何
            CombinedGeometry geometry = new CombinedGeometry
            {
                GeometryCombineMode = GeometryCombineMode.Exclude
            };

            // The outer ellipse is inset by half the stroke, at least 1, so the stroke stays
            // inside the box. Example: XRadius 50 and thickness 4 give an inset of 2 and a width
            // of 96.
            var borderThickness = Math.Max(1, StrokeThickness / 2); //左上坐标
            var width = Math.Max(0, XRadius * 2 - borderThickness * 2); //宽度：到最右侧
            var height = Math.Max(0, YRadius * 2 - borderThickness * 2);//高度：到最下侧

            geometry.Geometry1 = new EllipseGeometry(new Rect(borderThickness, borderThickness,
                width, height));

            // At an InnerScale of 1 or more, no hole is cut and the shape is the filled outer
            // ellipse. Otherwise the hole is centred at (XRadius, YRadius).
            if (InnerScale < 1)
            {
                geometry.Geometry2 = new EllipseGeometry(new Rect(XRadius - XInnerRadius, YRadius - YInnerRadius,
                    XInnerRadius * 2, YInnerRadius * 2));
            }
            return geometry;
        }

        public override Cursor GetCursor()
        {
            return CursorFactory.GetImageCursor("Ring");
        }
    }
}
