/*
 * Builds a star outline for a star element by alternating vertices on an outer circle and a
 * smaller inner circle, stretched vertically to the element's height. The inner radius comes from
 * ActualInnerScale, which is the model's inner scale clamped to a range. PointCount changes
 * re-announce Geometry, and the point count is also added to the saved state and to the cursor
 * name.
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using Norlenex.Document.Views.Elements.Paths;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Document.Views.ViewModels.Paths
{
    public class StarViewModel : PathWithInnerPartViewModel
    {
        public StarViewModel(StarElement starElement, DocumentViewModel parent) : base(starElement, parent)
        {
            Model = starElement;
            SaveCurrentValues();
        }

        public StarElement Model { get; protected set; }

        public int PointCount
        {
            get
            {
                return Model.PointCount;
            }
            set
            {
                if (Model.PointCount != value)
                {
                    Model.PointCount = value;
                    OnPropertyChanged(nameof(PointCount));
                    OnPropertyChanged(nameof(Geometry));
                }
            }
        }

        /// <summary>
        /// Keeps the inner scale between MinRadius and 1, so the inner points never fall outside
        /// the outer circle. At 1, the inner and outer points lie on the same circle.
        /// </summary>
        public override double ActualInnerScale
        {
            get
            {
                if (Model.InnerScale < MinRadius)
                {
                    return MinRadius;
                }
                else if (Model.InnerScale > 1)
                {
                    return 1;
                }
                else
                {
                    return Model.InnerScale;
                }
            }
        }

        public override Dictionary<string, object> GetCurrentValues()
        {
            if (Model == null)
            {
                return null;
            }
            Dictionary<string, object> dic = base.GetCurrentValues();
            dic["PointCount"] = PointCount;
            return dic;
        }

        protected override Geometry GetGeometry()
        {
            PathGeometry geometry = new PathGeometry();
            // Radius and centre come from the width. Every y is then multiplied by
            // ActualHeight/ActualWidth so the star fills the height.
            double oRadius = ActualWidth / 2;
            Point center = new Point(oRadius, oRadius);
            double iScale = ActualInnerScale;   //取得实际展示的内侧缩进比值

            int pointCount = PointCount;
            // Counts below 2 are drawn as 2, which gives a four-vertex figure.
            if (pointCount < 2)
            {
                pointCount = 2;
            }
            double iRadius = iScale * oRadius;
            List<Point> points = new List<Point>();
            // Each point yields two vertices: an outer one at i steps and an inner one half a step
            // later, giving 2 x pointCount vertices. Example: 5 points give a 72° step, with outer
            // vertices at 0°, 72° and so on, and inner ones at 36°, 108° and so on; the first
            // outer vertex sits at the top.
            double oAngle = Math.PI * 2 / pointCount;
            double iAngle = oAngle / 2;

            double aspectRatio = ActualHeight / ActualWidth;    //长宽比

            for (int i = 0; i < pointCount; i++)
            {
                var oCurAngle = oAngle * i;
                var iCurAngle = oCurAngle + iAngle;

                //外侧点
                double oX = center.X + oRadius * Math.Sin(oCurAngle);
                double oY = center.Y - oRadius * Math.Cos(oCurAngle);
                points.Add(new Point(oX, oY * aspectRatio));

                double iX = center.X + iRadius * Math.Sin(iCurAngle);
                double iY = center.Y - iRadius * Math.Cos(iCurAngle);
                points.Add(new Point(iX, iY * aspectRatio));
            }

            var pathFigure = new PathFigure
            {
                StartPoint = points.First(),
                IsClosed = true
            };
            for (int i = 1; i < points.Count; i++)
            {
                var point = points[i];
                pathFigure.Segments.Add(new LineSegment
                {
                    Point = point,
                });
            }

            geometry.Figures.Add(pathFigure);

            return geometry;
        }

        public override Cursor GetCursor()
        {
            return CursorFactory.GetImageCursor("Star." + PointCount);
        }
    }
}
