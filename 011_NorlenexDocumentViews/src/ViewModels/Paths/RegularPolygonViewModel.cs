/*
 * Builds a regular polygon's outline for a polygon element, with vertices evenly spaced on a
 * circle and the result stretched vertically to the element's height. PointCount reads and writes
 * the model and re-announces Geometry. The vertex count is also added to the saved state and to
 * the cursor name.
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
    public class RegularPolygonViewModel : PathViewModel
    {
        public RegularPolygonViewModel(RegularPolygonElement element, DocumentViewModel parent) : base(element, parent)
        {
            Model = element;
            SaveCurrentValues();
        }

        public RegularPolygonElement Model { get; private set; }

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

        public virtual bool IsCompatible
        {
            get
            {
                return true;
            }
        }

        protected override Geometry GetGeometry()
        {
            PathGeometry geometry = new PathGeometry();
            // The circle's radius and centre come from the width alone. Every y is later
            // multiplied by ActualHeight/ActualWidth, which moves the centre to half the height
            // and stretches the circle into an ellipse filling the box.
            double oRadius = ActualWidth / 2;
            Point center = new Point(oRadius, oRadius);

            int pointCount = PointCount;
            // Counts below 2 are drawn as 2, a closed figure of two points, that is, a line.
            if (pointCount < 2)
            {
                pointCount = 2;
            }
            List<Point> points = new List<Point>();
            double angle = Math.PI * 2 / pointCount;
            double angleOffset = 0;
            // Even counts above 5 are turned by half a step so an edge, not a vertex, sits at the
            // top. Example: 6 vertices give a 60° step and a 30° offset; at width 100 the first
            // vertex is (75, 6.7) before scaling. Counts of 4 and below keep a vertex at the top,
            // so 4 gives a diamond.
            if (IsCompatible && pointCount % 2 == 0 && pointCount > 5)
            {
                angleOffset = angle / 2;
            }

            double aspectRatio = ActualHeight / ActualWidth;    //长宽比

            for (int i = 0; i < pointCount; i++)
            {
                // Angles run clockwise from straight up, since x uses the sine and y subtracts the
                // cosine in y-down coordinates.
                var curAngle = angleOffset + (angle * i);
                double x = center.X + oRadius * Math.Sin(curAngle);
                double y = center.Y - oRadius * Math.Cos(curAngle);
                points.Add(new Point(x, y * aspectRatio));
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
            return CursorFactory.GetImageCursor("RegularPolygon." + PointCount);
        }
    }
}
