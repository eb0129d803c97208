/*
 * Draws a star as a closed polygon that alternates between outer points on a circle whose radius
 * is half the width and inner points on a smaller circle. The y coordinates are then scaled to fit
 * the height. PointCount and the inner scale come from the StarElement, with the scale clamped
 * between MinRadius and 1. PointCount also selects the cursor image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Documents.ViewModels.Paths
{
    /// <summary>
    /// 表示星型的<see cref="PathViewModel"/>
    /// </summary>
    public class StarViewModel : PathWithInnerPartViewModel
    {
        private StarElement _model;

        /// <summary>
        /// 初始化<see cref="StarViewModel"/>的新实例
        /// </summary>
        /// <param name="starElement">该<see cref="StarViewModel"/>封装的<see cref="StarElement"/></param>
        /// <param name="parent">该<see cref="StarViewModel"/>的父容器</param>
        public StarViewModel(StarElement starElement, DocumentViewModel parent)
            : base(starElement, parent)
        {
            Model = starElement;
            SaveCurrentValues();
        }

        /// <summary>
        /// 获取或设置该<see cref="StarViewModel"/>封装的<see cref="StarElement"/>
        /// </summary>
        public StarElement Model
        {
            get
            {
                return _model;
            }
            protected set
            {
                // Re-announces the values that read through the model.
                if (!object.Equals(_model, value))
                {
                    _model = value;
                    OnPropertyChanged("PointCount");
                    OnPropertyChanged("ActualInnerScale");
                    OnPropertyChanged("Model");
                }
            }
        }

        /// <summary>
        /// 获取或设置星型的顶点个数
        /// </summary>
        public Int32 PointCount
        {
            get
            {
                return Model.PointCount;
            }
            set
            {
                // A new count changes the vertex list, so Geometry is re-announced.
                if (Model.PointCount != value)
                {
                    Model.PointCount = value;
                    this.OnPropertyChanged(() => PointCount);
                    this.OnPropertyChanged(() => Geometry);
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 获取实际使用的内部区域大小比例
        /// </summary>
        public override Double ActualInnerScale
        {
            get
            {
                // Clamps the stored scale into the MinRadius to 1 range; a stored 1.5 is drawn as
                // 1, which puts the inner points on the outer circle.
                if (Model.InnerScale < MinRadius)
                {
                    return MinRadius;
                }
                if (Model.InnerScale > 1)
                {
                    return 1;
                }
                return Model.InnerScale;
            }
        }

        /// <summary>
        /// 获取当前属性值字典
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, object> GetCurrentValues()
        {
            // Returns null without a model, before the base values are requested.
            if (Model == null)
            {
                return null;
            }

            var result = base.GetCurrentValues();
            result["PointCount"] = PointCount;
            return result;
        }

        /// <summary>
        /// 获取<see cref="Norlenex.Documents.ViewModels.Paths.PathWithInnerPartViewModel"/>所绘制的路径
        /// </summary>
        /// <returns>表示图形的<see cref="Geometry"/>.</returns>
        protected override Geometry GetGeometry()
        {
            PathGeometry geometry = new PathGeometry();
            // The outer circle's radius is half the width and it is centered at (radius, radius);
            // the height is applied later by scaling y.
            Double radius = ActualWidth/2;
            Point center = new Point(radius, radius);

            Double innerScale = ActualInnerScale;
            Int32 pointCount = PointCount;
            // A count below two is drawn as two, so the figure always has at least four vertices.
            if (pointCount < 2)
            {
                pointCount = 2;
            }

            Double innerRadius = innerScale * radius;

            List<Point> points = new List<Point>();
            // Angle between outer points; each inner point sits half a step later. With five
            // points the step is 72 degrees, so outer points fall at 0, 72, 144 and so on, and
            // inner points at 36, 108 and so on.
            double currentInner = Math.PI * 2 / pointCount;
            double midInner = currentInner / 2.0;

            // Multiplying each y by this ratio maps the circle built on the width onto the actual
            // height.
            Double ratio = ActualHeight/ActualWidth;

            for (int i = 0; i < pointCount; i++)
            {
                Double angle = currentInner*i;
                Double angle2 = angle + midInner;

                // Worked example with Width 100, Height 50, scale 0.4 and five points: radius 50,
                // inner radius 20, ratio 0.5. The first outer point (50, 0) stays (50, 0), and the
                // first inner point (61.8, 33.8) becomes (61.8, 16.9).
                Double x1 = center.X + radius * Math.Sin(angle);
                Double y1 = center.Y - radius * Math.Cos(angle);
                points.Add(new Point(x1, y1 * ratio));

                Double x2 = center.X + innerRadius * Math.Sin(angle2);
                Double y2 = center.Y - innerRadius * Math.Cos(angle2);
                points.Add(new Point(x2, y2 * ratio));
            }

            // The list holds two vertices per point. The first vertex is the start point, the rest
            // become line segments, and IsClosed adds the edge back to the top.
            PathFigure figure = new PathFigure {StartPoint = points.First(), IsClosed = true};
            for (int i = 1; i < points.Count; i++)
            {
                Point point = points[i];
                figure.Segments.Add(new LineSegment { Point = point });
            }

            geometry.Figures.Add(figure);
            return geometry;
        }

        /// <summary>
        /// 获取当前模式下此元素的预览图标
        /// </summary>
        /// <returns></returns>
        public override Cursor GetCursor()
        {
            // The cursor name uses the stored PointCount, not the count of at least two used for
            // drawing.
            return CursorFactory.GetImageCursor("Star." + PointCount);
        }
    }
}
