/*
 * Draws a regular polygon as an Avalonia shape. Its vertices lie on a circle centred in the
 * control, with the first vertex straight up and the rest following clockwise. PointCount and
 * IsCompatible are styled properties, and the static constructor registers them together with
 * Bounds as geometry-affecting, so CreateDefiningGeometry runs again whenever any of the three
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls.Shapes;
using Avalonia.Media;
using Avalonia.Collections;

namespace norlenex.Editor.Controls
{
    public class RegularPolygon: Shape
    {
        /// <summary>
        /// 获取或设置多边形的边数。
        /// </summary>
        public int PointCount
        {
            get => GetValue(PointCountProperty);
            set
            {
                // Bindings and styles write through SetValue and never reach this setter, so for
                // them the redraw comes from the AffectsGeometry registration rather than from
                // InvalidateVisual.
                SetCurrentValue(PointCountProperty, value);
                InvalidateVisual(); // 当属性改变时，强制控件重绘
            }
        }
        public bool IsCompatible
        {
            get => GetValue(IsCompatibleProperty);
            set
            {
                SetCurrentValue(IsCompatibleProperty, value);
                InvalidateVisual(); // 当属性改变时，强制控件重绘
            }
        }
        /// <summary>
        /// PointCount 属性的静态声明。
        /// </summary>
        public static readonly StyledProperty<int> PointCountProperty =
            AvaloniaProperty.Register<RegularPolygon, int>(
                nameof(PointCount),
                defaultValue: 3);
        public static readonly StyledProperty<bool> IsCompatibleProperty =
            AvaloniaProperty.Register<RegularPolygon, bool>(
                nameof(IsCompatible),
                defaultValue: false);
        static RegularPolygon()
        {
            AffectsGeometry<RegularPolygon>(PointCountProperty, IsCompatibleProperty, BoundsProperty);
        }
        /// <summary>
        /// 创建定义此控件形状的几何图形。
        /// </summary>
        /// <returns>一个表示正多边形的 Geometry。</returns>
        protected override Geometry CreateDefiningGeometry()
        {
            var geometry = new PathGeometry();
            // 确定绘制边界，优先使用 Height/Width 属性，如果未设置则使用边界从控件的实际边界获取
            double height = Height;
            double width = Width;
            // Width and Height are NaN unless set explicitly, and then the laid-out size is used
            // instead; before layout Bounds is empty, giving radius 0 with every vertex at the
            // origin.
            if (double.IsNaN(height))
            {
                height = Bounds.Height;
            }

            if (double.IsNaN(width))
            {
                width = Bounds.Width;
            }

            // 计算半径，使其能在控件内完全显示
            var radius = Math.Min(height, width) / 2;
            var center = new Point(width / 2, height / 2);

            // 确保边数至少为 2
            var numPoints = PointCount;
            // A count of 2 yields a closed vertical line from top to bottom; 0, 1 or negative
            // counts are raised to 2, which keeps the angle step finite and guarantees points for
            // First().
            if (numPoints < 2)
            {
                numPoints = 2;
            }

            var points = new List<Point>();
            double angleStep = 2 * Math.PI / numPoints; // 360度 / 边数

            // 计算初始相位角 (Phase Angle) 以实现公共边规则
            // 兼容模式下，边数为大于 5 的偶数时，将起始角度偏移半个步长
            double phaseAngle = 0;
            // Example: 6 sides gives a 60° step and a 30° phase, so the top two vertices sit at
            // ±30° and form a flat top edge; 4 sides fails the > 5 test and stays a diamond.
            if (IsCompatible && numPoints % 2 == 0 && numPoints > 5)
            {
                phaseAngle = angleStep / 2;
            }
            // 计算每个顶点的坐标
            for (int i = 0; i < numPoints; i++)
            {
                // 从极坐标转换为直角坐标
                double angle = phaseAngle + angleStep * i;
                // Angle 0 maps to (center.X, center.Y - radius), the top point, and growing angles
                // move right, which is clockwise on screen.
                double x = center.X + radius * Math.Sin(angle);
                double y = center.Y - radius * Math.Cos(angle); // Y轴在屏幕坐标系中是向下的
                points.Add(new Point(x, y));
            }

            var figure = new PathFigure
            {
                StartPoint = points.First(),
                IsClosed = true
            };

            for (int i = 1; i < points.Count; i++)
            {
                var point = points[i];
                figure.Segments.Add(new LineSegment { Point = point });
            }

            geometry.Figures.Add(figure);
            return geometry;
        }
    }
}
