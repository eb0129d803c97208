/*
 * Transforms a path geometry with an affine Matrix by rebuilding every figure and segment;
 * ScaleWithMatrix is a shortcut that builds a pure scale matrix. Points go through
 * Matrix.Transform, so translation, rotation and skew all apply to them. Only line, cubic Bézier,
 * quadratic Bézier and arc segments are supported.
 */
using System;
using Avalonia;
using Avalonia.Media;

public class PathGeometryScaler
{
    // 使用变换矩阵缩放
    public static PathGeometry ScaleWithMatrix(PathGeometry geometry, double scaleX, double scaleY)
    {
        if (geometry == null)
            throw new ArgumentNullException(nameof(geometry));

        // 使用变换矩阵
        var scaleMatrix = Matrix.CreateScale(scaleX, scaleY);

        // 创建变换后的几何
        return TransformGeometry(geometry, scaleMatrix);
    }

    // 通用变换方法（矩阵变换）
    public static PathGeometry TransformGeometry(PathGeometry geometry, Matrix matrix)
    {
        // A null geometry throws ArgumentNullException; the result is a new geometry, and the
        // input is not modified.
        if (geometry == null)
            throw new ArgumentNullException(nameof(geometry));

        var newGeometry = new PathGeometry();

        foreach (var figure in geometry.Figures)
        {
            var newFigure = TransformFigure(figure, matrix);
            newGeometry.Figures.Add(newFigure);
        }

        return newGeometry;
    }

    private static PathFigure TransformFigure(PathFigure figure, Matrix matrix)
    {
        var newFigure = new PathFigure
        {
            StartPoint = matrix.Transform(figure.StartPoint),
            IsClosed = figure.IsClosed,
            IsFilled = figure.IsFilled
        };

        foreach (var segment in figure.Segments)
        {
            newFigure.Segments.Add(TransformSegment(segment, matrix));
        }

        return newFigure;
    }

    private static PathSegment TransformSegment(PathSegment segment, Matrix matrix)
    {
        switch (segment)
        {
            case LineSegment line:
                return new LineSegment
                {
                    Point = matrix.Transform(line.Point)
                };

            case BezierSegment bezier:
                return new BezierSegment
                {
                    Point1 = matrix.Transform(bezier.Point1),
                    Point2 = matrix.Transform(bezier.Point2),
                    Point3 = matrix.Transform(bezier.Point3)
                };

            case QuadraticBezierSegment qBezier:
                return new QuadraticBezierSegment
                {
                    Point1 = matrix.Transform(qBezier.Point1),
                    Point2 = matrix.Transform(qBezier.Point2)
                };

            // Example: a matrix with M11 2, M22 3 and translation (5, 0) moves the end point (1,
            // 1) to (7, 3), but turns size (4, 4) into (8, 12) only; translation and the
            // off-diagonal M12 and M21 never affect the radii.
            case ArcSegment arc:
                // ArcSegment 需要特殊处理，因为它包含终点、大小和旋转
                return new ArcSegment
                {
                    Point = matrix.Transform(arc.Point),
                    // Size 需要缩放，但不考虑旋转
                    Size = new Size(
                        arc.Size.Width * matrix.M11,
                        arc.Size.Height * matrix.M22
                    ),
                    RotationAngle = arc.RotationAngle,
                    IsLargeArc = arc.IsLargeArc,
                    SweepDirection = arc.SweepDirection
                };

            // Poly line, poly Bézier and any other segment types throw NotSupportedException, so a
            // single such segment aborts the whole transform.
            default:
                throw new NotSupportedException($"Unsupported segment type: {segment.GetType().Name}");
        }
    }
}
