/*
 * Builds the "no" symbol as an outer ellipse with two chord-cut segments of a smaller inner
 * ellipse removed, leaving a ring crossed by a diagonal bar. GetGeometry takes the outer and inner
 * radii from the base class, which derives them from the element size and InnerScale.
 * ActualInnerScale here narrows that scale so the arcsine in GetGeometry stays defined.
 * GetInnerEllipsePoint places the chord ends on the inner ellipse, and the shape is rebuilt on
 * every read of Geometry.
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Styling;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.Elements.Paths;
using System;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Document.Views.ViewModels.Paths
{
    public class NoSymbolViewModel : PathWithInnerPartViewModel
    {
        public NoSymbolViewModel(NoSymbolElement element, DocumentViewModel parent) : base(element, parent)
        {

        }

        /// <summary>
        /// Narrows the inner scale to 0.5–0.9, tighter than the base 0–1 range. Unless the
        /// MinRadius floor applies, the Asin argument (1 − s) / (2s) in GetGeometry then stays
        /// between about 0.056 and 0.5; for example, s = 0.8 gives 0.125. Stored values outside the
        /// range are clamped only when read.
        /// </summary>
        public override double ActualInnerScale
        {
            get
            {
                if (Model.InnerScale < 0.5)
                {
                    return 0.5;
                }
                if (Model.InnerScale > 0.9)
                {
                    return 0.9;
                }
                return Model.InnerScale;
            }
        }

        /// <summary>
        /// 获取“禁止”图形（一个大圆形和一个小扁圆形之间的区域）
        /// </summary>
        /// <returns></returns>
        protected override Geometry GetGeometry()
        {
            //大圆形
            //外环圆形
            EllipseGeometry completeEllipseGeometry = new EllipseGeometry(new Avalonia.Rect(0, 0, XRadius * 2, YRadius * 2));
            // Exclude keeps Geometry1 minus Geometry2, so the two inner segments built below
            // become holes in the outer ellipse.
            CombinedGeometry combinedGeometry = new CombinedGeometry()
            {
                GeometryCombineMode = GeometryCombineMode.Exclude,
                Geometry1 = completeEllipseGeometry
            };

            //内圈椭圆形
            //圆心
            Point centerPoint = new Point(XRadius, YRadius);

            //夹角
            double angle = Math.Asin((XRadius - XInnerRadius) / 2d / XInnerRadius);
            //角度从Y轴向上位置开始计算
            //起始角度-315
            double angle1 = (Math.PI * 2) * (7d / 8) - angle;
            //终止角度-135
            double angle2 = (Math.PI * 2) * (3d / 8) + angle;
            //获取椭圆形上的点坐标
            Point startPoint1 = GetInnerEllipsePoint(centerPoint, angle1);
            // The first pair of points lies on either side of the 315°–135° diagonal, shifted by
            // angle toward the lower left. For example, XRadius 50 and InnerScale 0.8 give
            // XInnerRadius 40 and Asin(10 / 80) ≈ 0.125 rad ≈ 7.2°.
            Point endPoint1 = GetInnerEllipsePoint(centerPoint, angle2);

            //对称的另一半
            //起始角度-315
            double angle3 = (Math.PI * 2) * (7d / 8) + angle;
            //终止角度-135
            double angle4 = (Math.PI * 2) * (3d / 8) - angle;
            // The mirrored pair is shifted toward the upper right, so the strip between the two
            // chords is not cut out and forms the bar.
            Point startPoint2 = GetInnerEllipsePoint(centerPoint, angle3);
            Point endPoint2 = GetInnerEllipsePoint(centerPoint, angle4);



            PathGeometry pathGeometry = new PathGeometry();

            // The short counterclockwise arc from 315° − angle passes the left side to 135° +
            // angle. Closing the figure adds the chord, giving the lower-left segment.
            var pathFigure1 = new PathFigure()
            {
                IsClosed = true,
                StartPoint = startPoint1,
                Segments =
                {
                    new ArcSegment{Size=new Size(XInnerRadius,YInnerRadius),Point=endPoint1,IsLargeArc=false,SweepDirection=SweepDirection.CounterClockwise}
                }
            };
            pathGeometry.Figures.Add(pathFigure1);

            // The short clockwise arc from 315° + angle passes over the top and right to 135° −
            // angle, giving the upper-right segment.
            var pathFigure2 = new PathFigure()
            {
                IsClosed = true,
                StartPoint = startPoint2,
                Segments =
                {
                    new ArcSegment{Size=new Size(XInnerRadius,YInnerRadius),Point=endPoint2,IsLargeArc=false,SweepDirection=SweepDirection.Clockwise}
                }
            };
            pathGeometry.Figures.Add(pathFigure2);

            combinedGeometry.Geometry2 = pathGeometry;

            return combinedGeometry;
        }

        /// <summary>
        /// Angles run clockwise on screen from the top of the inner ellipse, because Y grows
        /// downward. An angle of 0 gives (cx, cy − YInnerRadius), and π/2 gives (cx + XInnerRadius,
        /// cy).
        /// </summary>
        private Point GetInnerEllipsePoint(Point centerPoint, double angleR)
        {
            return new Point(
                centerPoint.X + XInnerRadius * Math.Sin(angleR),
                centerPoint.Y - YInnerRadius * Math.Cos(angleR));
        }

        public override Avalonia.Input.Cursor GetCursor()
        {
            return CursorFactory.GetImageCursor("NoSymbol", 0, 0);
        }

    }
}
