/*
 * Draws a regular polygon inscribed in the element's box, with as many corners as the element's
 * PointCount. The geometry is rebuilt on each read from ActualWidth and ActualHeight: the corners
 * are placed clockwise on a circle of radius ActualWidth / 2, then stretched vertically by
 * ActualHeight / ActualWidth. The corner count also picks the cursor image and is added to the
 * saved values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using Norlenex.Documents.Elements;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Documents.ViewModels.Paths
{
    public class RegularPolygonViewModel : PathViewModel
    {
        public RegularPolygonViewModel(RegularPolygonElement element, DocumentViewModel parent)
            : base(element, parent)
        {
            Model = element;
            // Saved again once the typed Model is set, because GetCurrentValues here returns null
            // while it is unset.
            SaveCurrentValues();
        }


        private RegularPolygonElement _Model;
        public RegularPolygonElement Model
        {
            get { return _Model; }
            private set
            {
                if (object.Equals(_Model, value))
                    return;
                _Model = value;
                OnPropertyChanged("PointCount");
                OnPropertyChanged("Model");
            }
        }

        //PointCount
        public int PointCount
        {
            get
            {
                return this.Model.PointCount;
            }
            set
            {
                // A new count changes the shape, so Geometry is raised with PointCount.
                if (Model.PointCount != value)
                {
                    this.Model.PointCount = value;
                    this.OnPropertyChanged(() => this.PointCount);
                    OnPropertyChanged(() => this.Geometry);
                }
                OnPropertyChanged("PointCount");
            }
        }

        /// <summary>
        /// 获取当前保存的值
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, object> GetCurrentValues()
        {
            if (Model == null)
                return null;

            var values = base.GetCurrentValues();
            values["PointCount"] = PointCount;

            return values;
        }

        /// <summary>
        /// A subclass returning false always starts at the top corner, whatever the count.
        /// </summary>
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

            double radius = ActualWidth / 2;
            Point center = new Point(radius, radius);

            int count = PointCount;
            // Counts below 2 are drawn as 2, which gives a closed figure of two points, that is, a
            // single line.
            if (count < 2) count = 2;

            List<Point> points = new List<Point>();
            double perAngle = Math.PI * 2 / count;

            //兼容旧方式
            double startAngle = 0;
            if (this.IsCompatible)
            {
                // Example: with 6 corners perAngle is 60 degrees, so the start shifts by 30 and
                // the hexagon gets flat top and bottom edges. Counts of 5 or less are not shifted,
                // so a 4-count polygon keeps a corner at the top.
                if (count % 2 == 0 && count > 5)
                {
                    startAngle = perAngle / 2;
                }
            }

            double scale_H = this.ActualHeight / this.ActualWidth;//高度比
            for (int i = 0; i < count; i++)
            {
                //按顺时针求坐标
                double angle = startAngle + perAngle * i;
                // Angle 0 points straight up and grows clockwise on screen, because x uses the
                // sine and y subtracts the cosine.
                double x = center.X + radius * Math.Sin(angle);
                double y = center.Y - radius * Math.Cos(angle);
                // Only y is scaled, so the corners fill the height: y spans 0 to ActualWidth
                // before scaling and 0 to ActualHeight after.
                points.Add(new Point(x, y * scale_H));
            }

            PathFigure figure = new PathFigure();
            // The first corner starts the figure and the rest become line segments; IsClosed adds
            // the edge back to the start.
            figure.StartPoint = points.First();
            figure.IsClosed = true;
            for (int i = 1; i < points.Count; i++)
            {
                Point p = points[i];
                figure.Segments.Add(new LineSegment()
                {
                     Point = p
                });
            }
            geometry.Figures.Add(figure);

            return geometry;
        }

        public override Cursor GetCursor()
        {
            // Example: PointCount 5 requests the image named RegularPolygon.5.
            return CursorFactory.GetImageCursor("RegularPolygon." + this.PointCount.ToString());
        }
    }
}
