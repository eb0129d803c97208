using Avalonia;
using Avalonia.Collections;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Linq;

namespace norlenex.util
{
    /// <summary>
    /// Outline, simplify and flatten build new figures and segments instead of changing the input.
    /// For null input most helpers return an empty PathGeometry. ConvertToPathGeometry,
    /// ConvertCombinedGeometryToPathGeometry and GetFlattenedPathGeometry return null instead.
    /// </summary>
    public static class PathGeometryExtensions
    {
        /// <summary>
        /// Extrai apenas o contorno (borda) do pódome de caminho
        /// </summary>
        /// <param name="pathGeometry">Pódome original</param>
        /// <returns>Pódome contendo apenas contornos</returns>
        public static PathGeometry GetOutlinedPathGeometry(this PathGeometry pathGeometry)
        {
            // Tolerance 0 skips simplification. The result keeps every original segment type and
            // only loses its fill.
            return GetOutlinedPathGeometry(pathGeometry, 0, ToleranceType.Absolute);
        }

        /// <summary>
        /// Extrai apenas as bordas de um pódome de caminho com simplificação
        /// </summary>
        /// <param name="pathGeometry">Pódome original</param>
        /// <param name="tolerance">Tolerância para simplificação (0 = sem simplificação)</param>
        /// <param name="toleranceType">Tipo de tolerância: Absolute ou Proportional</param>
        /// <returns>Pódome contendo apenas contornos simplificados</returns>
        public static PathGeometry GetOutlinedPathGeometry(this PathGeometry pathGeometry, double tolerance, ToleranceType toleranceType)
        {
            // Empty input gives a new empty geometry, never null, so callers can add figures to
            // the result straight away.
            if (pathGeometry == null || pathGeometry.Figures.Count == 0)
                return new PathGeometry();

            var outlinedGeometry = new PathGeometry();

            foreach (var figure in pathGeometry.Figures)
            {
                // Outlining runs before simplification. Simplification rebuilds each figure from
                // line segments and sets IsFilled to false itself, so the unfilled state holds
                // either way.
                PathFigure outlinedFigure = ExtractFigureOutline(figure);
                outlinedGeometry.Figures.Add(outlinedFigure);
            }

            if (tolerance > 0)
            {
                outlinedGeometry = SimplifyPathGeometry(outlinedGeometry, tolerance, toleranceType);
            }

            return outlinedGeometry;
        }

        /// <summary>
        /// Extrai o contorno de uma única figura
        /// </summary>
        private static PathFigure ExtractFigureOutline(PathFigure figure)
        {
            // The figure is copied rather than edited, so the caller's figure keeps its fill.
            var outlineFigure = ClonePathFigure(figure);
            outlineFigure.IsFilled = false;    // Remove preenchimento
            return outlineFigure;
        }

        /// <summary>
        /// Simplifica um pódome de caminho para reduzir o número de segmentos
        /// </summary>
        private static PathGeometry SimplifyPathGeometry(PathGeometry geometry, double tolerance, ToleranceType toleranceType)
        {
            var simplifiedGeometry = new PathGeometry();

            foreach (var figure in geometry.Figures)
            {
                PathFigure simplifiedFigure = SimplifyPathFigure(figure, tolerance, toleranceType);
                simplifiedGeometry.Figures.Add(simplifiedFigure);
            }

            return simplifiedGeometry;
        }

        /// <summary>
        /// Simplifica uma figura de caminho individual
        /// </summary>
        private static PathFigure SimplifyPathFigure(PathFigure figure, double tolerance, ToleranceType toleranceType)
        {
            // Non-positive tolerance means nothing may be dropped. A plain copy keeps curves as
            // curves instead of flattening them.
            if (tolerance <= 0)
                return ClonePathFigure(figure);

            List<Point> flattenedPoints = ExtractAllPointsFromFigure(figure);

            // Two points or fewer leave no inner point to remove, so the copy keeps the original
            // segment types.
            if (flattenedPoints.Count <= 2)
                return ClonePathFigure(figure);

            // The first and last sampled points are always kept, so the figure starts and ends
            // where it did. From here on the figure holds only straight line segments.
            if (toleranceType != ToleranceType.Absolute)
            {
                // A proportional tolerance is a fraction of the diagonal of the figure's bounds.
                double width = flattenedPoints.Max(p => p.X) - flattenedPoints.Min(p => p.X);
                double height = flattenedPoints.Max(p => p.Y) - flattenedPoints.Min(p => p.Y);
                tolerance *= Math.Sqrt(width * width + height * height);
            }
            var simplifiedPoints = DouglasPeuckerReduction(flattenedPoints, tolerance);

            return CreateFigureFromPoints(simplifiedPoints, figure.IsClosed);
        }

        /// <summary>
        /// Extrai todos os pontos de uma figura, incluindo segmentos de Bézier
        /// </summary>
        private static List<Point> ExtractAllPointsFromFigure(PathFigure figure)
        {
            // The list starts with StartPoint and is never empty. LastOrDefault below therefore
            // always yields the end of the previous segment, which curves use as their first
            // control point.
            var allPoints = new List<Point> { figure.StartPoint };

            foreach (var segment in figure.Segments)
            {
                allPoints.AddRange(ExtractPointsFromSegment(segment, allPoints.LastOrDefault()));
            }

            return allPoints;
        }

        /// <summary>
        /// Extrai pontos de um segmento individual através de discretização para segmentos curvos
        /// </summary>
        private static IEnumerable<Point> ExtractPointsFromSegment(PathSegment segment, Point lastPoint)
        {
            // Each case yields only the points after lastPoint, never lastPoint itself. This way
            // consecutive segments do not repeat their shared end point.
            switch (segment)
            {
                case LineSegment line:
                    yield return line.Point;
                    break;

                case BezierSegment bezier:
                    // Discretizar Bézier cúbica em 10 segmentos
                    for (int i = 1; i <= 10; i++)
                    {
                        // t runs 0.1, 0.2 … 1.0. t = 0 is left out because it equals lastPoint,
                        // and t = 1.0 lands on Point3.
                        double t = i / 10.0;
                        yield return CalculateBezierPoint(t, lastPoint, bezier.Point1, bezier.Point2, bezier.Point3);
                    }
                    break;

                case QuadraticBezierSegment quadratic:
                    // Discretizar Bézier quadrática em 10 segmentos
                    for (int i = 1; i <= 10; i++)
                    {
                        double t = i / 10.0;
                        yield return CalculateQuadraticBezierPoint(t, lastPoint, quadratic.Point1, quadratic.Point2);
                    }
                    break;

                // The arc becomes one straight chord, so a half circle turns into a single line
                // along its diameter.
                case ArcSegment arc:
                    // Para arcos, retorna apenas o ponto final (aproximação)
                    yield return arc.Point;
                    break;

                case PolyLineSegment poly:
                    foreach (var point in poly.Points)
                        yield return point;
                    break;

                case PolyBezierSegment polyBezier:
                    var currentPoint = lastPoint;
                    // Points are read in groups of three: two control points and an end point. One
                    // or two trailing points that do not fill a group add nothing.
                    for (int i = 0; i < polyBezier.Points.Count; i += 3)
                    {
                        if (i + 2 < polyBezier.Points.Count)
                        {
                            Point p1 = polyBezier.Points[i];
                            Point p2 = polyBezier.Points[i + 1];
                            Point p3 = polyBezier.Points[i + 2];

                            // Discretizar cada segmento de Bézier em 5 partes
                            for (int j = 1; j <= 5; j++)
                            {
                                double t = j / 5.0;
                                yield return CalculateBezierPoint(t, currentPoint, p1, p2, p3);
                            }
                            // The next cubic in the list starts where this one ended.
                            currentPoint = p3;
                        }
                    }
                    break;

                // Other segment types contribute a copy of lastPoint and add no new position.
                default:
                    yield return lastPoint;
                    break;
            }
        }

        /// <summary>
        /// Calcula ponto em curva Bézier cúbica usando fórmula paramétrica
        /// </summary>
        private static Point CalculateBezierPoint(double t, Point p0, Point p1, Point p2, Point p3)
        {
            // Bernstein form u³P0 + 3u²tP1 + 3ut²P2 + t³P3 with u = 1 − t. At t = 0.5 the weights
            // are 0.125, 0.375, 0.375, 0.125, which add up to 1.
            double u = 1 - t;
            double tt = t * t;
            double uu = u * u;
            double uuu = uu * u;
            double ttt = tt * t;

            double x = uuu * p0.X + 3 * uu * t * p1.X + 3 * u * tt * p2.X + ttt * p3.X;
            double y = uuu * p0.Y + 3 * uu * t * p1.Y + 3 * u * tt * p2.Y + ttt * p3.Y;

            return new Point(x, y);
        }

        /// <summary>
        /// Calcula ponto em curva Bézier quadrática
        /// </summary>
        private static Point CalculateQuadraticBezierPoint(double t, Point p0, Point p1, Point p2)
        {
            // Quadratic weights are u², 2ut and t². At t = 0.5 they are 0.25, 0.5, 0.25.
            double u = 1 - t;
            double tt = t * t;
            double uu = u * u;

            double x = uu * p0.X + 2 * u * t * p1.X + tt * p2.X;
            double y = uu * p0.Y + 2 * u * t * p1.Y + tt * p2.Y;

            return new Point(x, y);
        }

        /// <summary>
        /// Algoritmo Ramer-Douglas-Peucker para simplificar linhas
        /// </summary>
        private static List<Point> DouglasPeuckerReduction(List<Point> points, double tolerance)
        {
            // Fewer than three points leaves nothing to remove. A new list is returned, so the
            // caller never shares the input list.
            if (points.Count < 3) return new List<Point>(points);

            int firstPoint = 0;
            int lastPoint = points.Count - 1;
            // The first and last indices are kept unconditionally. The recursion only adds indices
            // strictly between them, because the chord's own start point has distance 0.
            var pointIndexesToKeep = new List<int> { firstPoint, lastPoint };

            DouglasPeuckerReductionRecursive(points, firstPoint, lastPoint, tolerance, ref pointIndexesToKeep);

            // Indices are added depth-first, not in path order. Sorting restores the original
            // point sequence.
            pointIndexesToKeep.Sort();
            var result = new List<Point>();
            foreach (int index in pointIndexesToKeep)
            {
                result.Add(points[index]);
            }

            return result;
        }

        /// <summary>
        /// Método recursivo do algoritmo Ramer-Douglas-Peucker
        /// </summary>
        private static void DouglasPeuckerReductionRecursive(List<Point> points, int firstPoint, int lastPoint,
            double tolerance, ref List<int> pointIndexesToKeep)
        {
            double maxDistance = 0;
            int indexFarthest = 0;

            for (int index = firstPoint; index < lastPoint; index++)
            {
                double distance = PerpendicularDistance(points[index], points[firstPoint], points[lastPoint]);
                if (distance > maxDistance)
                {
                    maxDistance = distance;
                    indexFarthest = index;
                }
            }

            // The range is split at the farthest point only when that point lies beyond tolerance.
            // Each half is then checked against its own chord.
            if (maxDistance > tolerance && indexFarthest != 0)
            {
                pointIndexesToKeep.Add(indexFarthest);
                DouglasPeuckerReductionRecursive(points, firstPoint, indexFarthest, tolerance, ref pointIndexesToKeep);
                DouglasPeuckerReductionRecursive(points, indexFarthest, lastPoint, tolerance, ref pointIndexesToKeep);
            }
        }

        /// <summary>
        /// Calcula distância perpendicular de um ponto até uma linha
        /// </summary>
        private static double PerpendicularDistance(Point point, Point lineStart, Point lineEnd)
        {
            // Twice this area is the cross product of the two edge vectors, and dividing by the
            // chord length gives the triangle's height. Example: chord (0,0)–(10,0) and point
            // (5,3) give area 15, chord 10, distance 30 / 10 = 3.
            double area = Math.Abs(0.5 * (lineStart.X * lineEnd.Y + lineEnd.X * point.Y +
                                         point.X * lineStart.Y - lineEnd.X * lineStart.Y -
                                         point.X * lineEnd.Y - lineStart.X * point.Y));
            double bottom = Math.Sqrt(Math.Pow(lineEnd.X - lineStart.X, 2) +
                                     Math.Pow(lineEnd.Y - lineStart.Y, 2));

            // A zero-length chord measures each point's distance to that shared end point, so a
            // figure returning to its start still keeps its inner points.
            return bottom != 0 ? (2 * area) / bottom : Distance(point, lineStart);
        }

        /// <summary>
        /// Cria uma nova figura a partir de uma lista de pontos
        /// </summary>
        private static PathFigure CreateFigureFromPoints(List<Point> points, bool isClosed)
        {
            // An empty list gives a figure with the default start point and no segments.
            if (points.Count == 0)
                return new PathFigure();

            // IsClosed supplies the closing edge, so the last point is not repeated to reach the
            // start.
            var figure = new PathFigure
            {
                StartPoint = points[0],
                IsClosed = isClosed,
                IsFilled = false
            };

            for (int i = 1; i < points.Count; i++)
            {
                var lineSegment = new LineSegment { Point = points[i] };
                figure.Segments.Add(lineSegment);
            }

            return figure;
        }

        /// <summary>
        /// Clona uma figura de caminho preservando o tipo dos segmentos
        /// </summary>
        private static PathFigure ClonePathFigure(PathFigure source)
        {
            // Segments go through ClonePathSegment, so each copy is a new object and edits to it
            // do not reach the source figure.
            var clone = new PathFigure
            {
                StartPoint = source.StartPoint,
                IsClosed = source.IsClosed,
                IsFilled = source.IsFilled
            };

            foreach (var segment in source.Segments)
            {
                clone.Segments.Add(ClonePathSegment(segment));
            }

            return clone;
        }

        /// <summary>
        /// Clona um segmento de caminho preservando o tipo específico
        /// </summary>
        private static PathSegment ClonePathSegment(PathSegment segment)
        {
            if (segment == null) return null;

            var type = segment.GetType();

            if (type == typeof(LineSegment))
            {
                var orig = (LineSegment)segment;
                return new LineSegment { Point = orig.Point };
            }
            else if (type == typeof(BezierSegment))
            {
                var orig = (BezierSegment)segment;
                return new BezierSegment
                {
                    Point1 = orig.Point1,
                    Point2 = orig.Point2,
                    Point3 = orig.Point3
                };
            }
            else if (type.Name == "QuadraticBezierSegment")
            {
                // QuadraticBezierSegment is matched by type name and read through reflection.
                // Missing properties or a failing read fall through to the fallback below.
                try
                {
                    var point1Prop = type.GetProperty("Point1");
                    var point2Prop = type.GetProperty("Point2");

                    if (point1Prop != null && point2Prop != null)
                    {
                        var point1 = (Point)point1Prop.GetValue(segment);
                        var point2 = (Point)point2Prop.GetValue(segment);

                        // The copy stays a QuadraticBezierSegment, so it keeps the real start point
                        // of the figure.
                        return new QuadraticBezierSegment { Point1 = point1, Point2 = point2 };
                    }
                }
                catch
                {
                }
            }
            else if (type == typeof(ArcSegment))
            {
                var orig = (ArcSegment)segment;
                return new ArcSegment
                {
                    Point = orig.Point,
                    Size = orig.Size,
                    RotationAngle = orig.RotationAngle,
                    IsLargeArc = orig.IsLargeArc,
                    SweepDirection = orig.SweepDirection
                };
            }
            else if (type == typeof(PolyLineSegment))
            {
                var orig = (PolyLineSegment)segment;
                return new PolyLineSegment
                {
                    Points = new Avalonia.Points(orig.Points)
                };
            }
            else if (type == typeof(PolyBezierSegment))
            {
                var orig = (PolyBezierSegment)segment;
                return new PolyBezierSegment
                {
                    Points = new Avalonia.Points(orig.Points)
                };
            }

            // Fallback: criar um LineSegment simples
            return new LineSegment { Point = new Point(0, 0) };
        }

        /// <summary>
        /// Converte uma Bézier quadrática para Bézier cúbica (para compatibilidade)
        /// </summary>
        private static BezierSegment ConvertQuadraticToCubicBezier(Point p0, Point p1, Point p2)
        {
            // Degree elevation: each cubic control point lies two thirds of the way from an end
            // point toward the quadratic control point, tracing the same curve. Example: P0 (0,0),
            // P1 (3,3), P2 (6,0) give (2,2) and (4,2).
            Point cp1 = p0 + 2.0 / 3.0 * (p1 - p0);
            Point cp2 = p2 + 2.0 / 3.0 * (p1 - p2);

            return new BezierSegment
            {
                Point1 = cp1,
                Point2 = cp2,
                Point3 = p2
            };
        }

        public static PathGeometry ConvertToPathGeometry(CombinedGeometry combinedGeometry)
        {
            // Null gives null here, unlike the transform helpers, which return an empty geometry.
            if (combinedGeometry == null)
                return null;

            try
            {
                // Any parse failure yields an empty geometry. Callers cannot tell a failed
                // conversion from an empty shape.
                return PathGeometry.Parse(combinedGeometry.ToString());
            }
            catch (Exception)
            {
                // Fallback: retornar pódome vazio
                return new PathGeometry();
            }
        }

        /// <summary>
        /// Converte CombinedGeometry para pódome de caminho
        /// </summary>
        /// <param name="combinedGeometry">Pódome combinado</param>
        /// <returns>Pódome de caminho resultante</returns>
        public static PathGeometry ConvertCombinedGeometryToPathGeometry(this CombinedGeometry combinedGeometry)
        {
            if (combinedGeometry == null)
                return null;

            var pathGeometry = new PathGeometry();

            // A API do Avalonia funciona de forma diferente
            // Usamos o StreamGeometry para construir o PathGeometry
            using (var ctx = pathGeometry.Open())
            {
                // overallBounds is used only by the default branch.
                var overallBounds = combinedGeometry.Bounds;

                Rect g1, g2;

                // Every branch draws axis-aligned bounding rectangles, not the true combined
                // outline. Curves and holes are not preserved.
                switch (combinedGeometry.GeometryCombineMode)
                {
                    case GeometryCombineMode.Union:
                        g1 = combinedGeometry.Geometry1.Bounds;
                        g2 = combinedGeometry.Geometry2.Bounds;
                        var u = g1.Union(g2);
                        // Enxerta o retângulo unido do envelope como caminho de contorno
                        DrawRect(ctx, u);
                        break;

                    case GeometryCombineMode.Intersect:
                        g1 = combinedGeometry.Geometry1.Bounds;
                        g2 = combinedGeometry.Geometry2.Bounds;
                        // Bounds that do not overlap draw nothing, leaving a geometry with no
                        // figures.
                        if (g1.Intersects(g2))
                        {
                            var inter = g1.Intersect(g2);
                            DrawRect(ctx, inter);
                        }
                        break;

                    case GeometryCombineMode.Xor:
                        g1 = combinedGeometry.Geometry1.Bounds;
                        g2 = combinedGeometry.Geometry2.Bounds;
                        // The two bounds become two separate closed rectangles.
                        DrawRect(ctx, g1);
                        DrawRect(ctx, g2);
                        break;

                    case GeometryCombineMode.Exclude:
                        g1 = combinedGeometry.Geometry1.Bounds;
                        // Only Geometry1's bounds are drawn; Geometry2 cuts nothing out.
                        DrawRect(ctx, g1);
                        break;

                    default:
                        DrawRect(ctx, overallBounds);
                        break;
                }
            }

            return pathGeometry;
        }

        /// <summary>
        /// Método auxiliar para desenhar um retângulo no contexto do StreamGeometry
        /// </summary>
        /// <param name="ctx">Contexto de StreamGeometry</param>
        /// <param name="rect">Retângulo a ser desenhado</param>
        private static void DrawRect(StreamGeometryContext ctx, Rect rect)
        {
            // Inicia a figura no canto superior esquerdo
            ctx.BeginFigure(rect.TopLeft, true);

            // Linha para o canto superior direito
            ctx.LineTo(rect.TopRight, true);

            // Linha para o canto inferior direito
            ctx.LineTo(rect.BottomRight, true);

            // Linha para o canto inferior esquerdo
            ctx.LineTo(rect.BottomLeft, true);

            // Depende do parâmetro 'isClosed' - true fecha a figura
            ctx.EndFigure(true);
        }

        /// <summary>
        /// Figures without segments are dropped, so the result can have fewer figures than the
        /// input. Every kept figure holds only line segments.
        /// </summary>
        public static PathGeometry GetFlattenedPathGeometry(this PathGeometry geometry,
            double tolerance = 1.0, ToleranceType type = ToleranceType.Absolute)
        {
            if (geometry == null) return null;

            var flattenedFigures = new PathFigures();

            foreach (var figure in geometry.Figures)
            {
                var flattenedFigure = FlattenPathFigure(figure, tolerance, type);
                if (flattenedFigure != null)
                    flattenedFigures.Add(flattenedFigure);
            }

            return new PathGeometry { Figures = flattenedFigures };
        }

        private static PathFigure FlattenPathFigure(PathFigure figure, double tolerance, ToleranceType type)
        {
            // Pré-verificação
            if (figure.Segments.Count == 0) return null;

            var flattenedPoints = new List<Point>();
            // currentPoint tracks where the previous segment ended, because each curve is sampled
            // starting from it.
            var currentPoint = figure.StartPoint;

            flattenedPoints.Add(currentPoint);

            foreach (var segment in figure.Segments)
            {
                switch (segment)
                {
                    case LineSegment lineSegment:
                        currentPoint = lineSegment.Point;
                        flattenedPoints.Add(currentPoint);
                        break;

                    case PolyLineSegment polyLineSegment:
                        foreach (var point in polyLineSegment.Points)
                        {
                            currentPoint = point;
                            flattenedPoints.Add(currentPoint);
                        }
                        break;

                    case ArcSegment arcSegment:
                        // The sampled points exclude the start point, which is already in the
                        // list. currentPoint moves only if points were added.
                        var arcPoints = FlattenArcSegment(currentPoint, arcSegment, tolerance, type);
                        flattenedPoints.AddRange(arcPoints);
                        if (arcPoints.Count > 0)
                            currentPoint = arcPoints[arcPoints.Count - 1];
                        break;

                    case BezierSegment bezierSegment:
                        var bezierPoints = FlattenBezierSegment(currentPoint, bezierSegment, tolerance, type);
                        flattenedPoints.AddRange(bezierPoints);
                        if (bezierPoints.Count > 0)
                            currentPoint = bezierPoints[bezierPoints.Count - 1];
                        break;

                    case QuadraticBezierSegment quadraticSegment:
                        var quadraticPoints = FlattenQuadraticBezierSegment(currentPoint, quadraticSegment, tolerance, type);
                        flattenedPoints.AddRange(quadraticPoints);
                        if (quadraticPoints.Count > 0)
                            currentPoint = quadraticPoints[quadraticPoints.Count - 1];
                        break;
                }
            }

            // Criar figura a partir dos pontos achatados
            var pathSegments = new PathSegments();
            // Point 0 becomes StartPoint, and every later point becomes its own LineSegment.
            for (int i = 1; i < flattenedPoints.Count; i++)
            {
                pathSegments.Add(new LineSegment { Point = flattenedPoints[i] });
            }

            return new PathFigure
            {
                StartPoint = flattenedPoints[0],
                Segments = pathSegments,
                IsClosed = figure.IsClosed,
                IsFilled = figure.IsFilled
            };
        }

        private static List<Point> FlattenArcSegment(Point startPoint, ArcSegment arcSegment,
            double tolerance, ToleranceType type)
        {
            var points = new List<Point>();

            // Converter arco para pontos discretos
            int steps = CurveFlattener.CalculateSteps(GetArcAngle(startPoint, arcSegment), tolerance, type);

            for (int i = 1; i <= steps; i++)
            {
                // t runs from 1/steps to 1. t = 0 is skipped because the start point is already in
                // the list.
                double t = (double)i / steps;
                var point = CurveFlattener.CalculateArcPoint(startPoint, arcSegment, t);
                points.Add(point);
            }

            return points;
        }

        private static List<Point> FlattenBezierSegment(Point startPoint, BezierSegment bezierSegment,
            double tolerance, ToleranceType type)
        {
            var points = new List<Point>();

            var p0 = startPoint;
            var p1 = bezierSegment.Point1;
            var p2 = bezierSegment.Point2;
            var p3 = bezierSegment.Point3;

            // Determinar número de passos
            int steps = CalculateBezierSteps(p0, p1, p2, p3, tolerance, type);

            // steps lies between 2 and 100, so a cubic always yields 2 to 100 points. With steps
            // 4, t is 0.25, 0.5, 0.75, 1.
            for (int i = 1; i <= steps; i++)
            {
                double t = (double)i / steps;
                var point = CurveFlattener.CalculateBezierPoint(p0, p1, p2, p3, t);
                points.Add(point);
            }

            return points;
        }

        private static List<Point> FlattenQuadraticBezierSegment(Point startPoint, QuadraticBezierSegment quadraticSegment,
            double tolerance, ToleranceType type)
        {
            var points = new List<Point>();

            // Converter quadrática para cúbica para melhor precisão
            var p0 = startPoint;
            var p1 = quadraticSegment.Point1;
            var p2 = quadraticSegment.Point2;

            // Converter para cúbica
            Point cp1 = p0 + 2.0 / 3.0 * (p1 - p0);
            Point cp2 = p2 + 2.0 / 3.0 * (p1 - p2);

            var cubicPoints = FlattenBezierSegment(p0,
                new BezierSegment { Point1 = cp1, Point2 = cp2, Point3 = p2 },
                tolerance, type);

            points.AddRange(cubicPoints);
            return points;
        }

        public static double GetArcAngle(Point startPoint, ArcSegment arc)
        {
            return CalculateArcAngle(startPoint, arc);
        }

        private static double CalculateArcAngle(Point startPoint, ArcSegment arc)
        {
            // Degrees become radians. Rotating by the negative angle moves the start point into
            // the ellipse's own axes.
            var rotation = arc.RotationAngle * Math.PI / 180.0;
            var cos = Math.Cos(-rotation);
            var sin = Math.Sin(-rotation);

            var rx = arc.Size.Width;
            var ry = arc.Size.Height;
            // A zero radius makes the arc a straight line, which sweeps no angle.
            if (rx == 0 || ry == 0)
                return 0;

            // Half the chord, expressed in the ellipse's own axes.
            var dx = ((startPoint.X - arc.Point.X) * cos - (startPoint.Y - arc.Point.Y) * sin) / 2;
            var dy = ((startPoint.X - arc.Point.X) * sin + (startPoint.Y - arc.Point.Y) * cos) / 2;

            // Radii too small to span the chord are scaled up until they just reach.
            var lambda = dx * dx / (rx * rx) + dy * dy / (ry * ry);
            if (lambda > 1)
            {
                rx *= Math.Sqrt(lambda);
                ry *= Math.Sqrt(lambda);
            }

            // Ellipse centre in its own axes; the flags choose between the two candidates.
            var num = rx * rx * ry * ry - rx * rx * dy * dy - ry * ry * dx * dx;
            var den = rx * rx * dy * dy + ry * ry * dx * dx;
            var coef = den > 0 ? Math.Sqrt(Math.Max(0, num / den)) : 0;
            if (arc.IsLargeArc == (arc.SweepDirection == SweepDirection.Clockwise))
                coef = -coef;
            var cx = coef * rx * dy / ry;
            var cy = -coef * ry * dx / rx;

            // Dividing by width and height maps the ellipse onto a unit circle, so Atan2 yields a
            // circle angle.
            var angle1 = Math.Atan2((dy - cy) / ry, (dx - cx) / rx);
            var angle2 = Math.Atan2((-dy - cy) / ry, (-dx - cx) / rx);

            double angleDiff = angle2 - angle1;

            // A large arc goes the other way around, so the difference is moved by a full turn
            // toward the opposite sign.
            if (arc.IsLargeArc)
            {
                if (angleDiff > 0)
                    angleDiff -= 2 * Math.PI;
                else
                    angleDiff += 2 * Math.PI;
            }

            // The sign is then forced to match the sweep: negative for counterclockwise, positive
            // for clockwise.
            if (arc.SweepDirection == SweepDirection.CounterClockwise && angleDiff > 0)
                angleDiff -= 2 * Math.PI;
            else if (arc.SweepDirection == SweepDirection.Clockwise && angleDiff < 0)
                angleDiff += 2 * Math.PI;

            // Only the size of the sweep in radians is returned; the direction is dropped.
            return Math.Abs(angleDiff);
        }

        public static int CalculateBezierSteps(Point start, Point cp1, Point cp2, Point end,
            double tolerance, ToleranceType type)
        {
            // Calcular comprimento aproximado da curva
            double length = EstimateBezierLength(start, cp1, cp2, end);

            if (type == ToleranceType.Absolute)
            {
                // One step per tolerance unit of estimated length. Length 15 with tolerance 1
                // gives 15 steps; length 500 is capped at 100.
                int steps = (int)Math.Ceiling(length / tolerance);
                return Math.Max(2, Math.Min(steps, 100)); // Mínimo 2, máximo 100 passos
            }
            else // Proportional
            {
                // The length cancels out, so steps = ceil(1 / tolerance). Tolerance 0.1 gives 10,
                // 0.25 gives 4, and 1 or more gives the minimum 2.
                double relativeTolerance = tolerance * length;
                int steps = (int)Math.Ceiling(length / relativeTolerance);
                return Math.Max(2, Math.Min(steps, 100));
            }
        }

        /// <summary>
        /// Half the control polygon length. Example: (0,0), (10,0), (10,10), (0,10) gives 30 / 2 =
        /// 15.
        /// </summary>
        public static double EstimateBezierLength(Point p0, Point p1, Point p2, Point p3)
        {
            // Estimativa simples usando polígono de controle
            double length = Distance(p0, p1) + Distance(p1, p2) + Distance(p2, p3);
            return length / 2; // Fator de correção empírico
        }

        public static double Distance(Point p1, Point p2)
        {
            double dx = p2.X - p1.X;
            double dy = p2.Y - p1.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public static double VectorLength(Vector v)
        {
            return Math.Sqrt(v.X * v.X + v.Y * v.Y);
        }

        /// <summary>
        /// Escala o pódome de caminho em X e Y
        /// </summary>
        /// <param name="geometry">PathGeometry original</param>
        /// <param name="scaleX">Fator de escala no eixo X</param>
        /// <param name="scaleY">Fator de escala no eixo Y</param>
        /// <returns>Novo PathGeometry escalado</returns>
        public static PathGeometry Scale(this PathGeometry geometry, double scaleX, double scaleY)
        {
            // An empty geometry is returned rather than null, so chained calls keep working.
            if (geometry == null)
                return new PathGeometry();

            var matrix = Matrix.CreateScale(scaleX, scaleY);
            return geometry.Transform(matrix);
        }

        /// <summary>
        /// Escala o pódome de caminho uniformemente
        /// </summary>
        /// <param name="geometry">PathGeometry original</param>
        /// <param name="scale">Fator de escala para ambos os eixos</param>
        /// <returns>Novo PathGeometry escalado</returns>
        public static PathGeometry ScaleUniform(this PathGeometry geometry, double scale)
        {
            return geometry.Scale(scale, scale);
        }

        /// <summary>
        /// Escala o pódome de caminho mantendo o centro como ponto fixo
        /// </summary>
        /// <param name="geometry">PathGeometry original</param>
        /// <param name="scaleX">Fator de escala no eixo X</param>
        /// <param name="scaleY">Fator de escala no eixo Y</param>
        /// <param name="origin">Ponto de origem da escala</param>
        /// <returns>Novo PathGeometry escalado</returns>
        public static PathGeometry ScaleFrom(this PathGeometry geometry, double scaleX, double scaleY, Point origin)
        {
            if (geometry == null)
                return new PathGeometry();

            // Avalonia applies multiplied matrices left to right: move the origin to (0,0), scale,
            // move back. Example: origin (10,10), scale 2, point (15,10) → (5,0) → (10,0) →
            // (20,10).
            var matrix = Matrix.CreateTranslation(-origin.X, -origin.Y) *
                        Matrix.CreateScale(scaleX, scaleY) *
                        Matrix.CreateTranslation(origin.X, origin.Y);

            return geometry.Transform(matrix);
        }

        /// <summary>
        /// Translada (move) o pódome de caminho
        /// </summary>
        /// <param name="geometry">PathGeometry original</param>
        /// <param name="offsetX">Deslocamento no eixo X</param>
        /// <param name="offsetY">Deslocamento no eixo Y</param>
        /// <returns>Novo PathGeometry transladado</returns>
        public static PathGeometry Translate(this PathGeometry geometry, double offsetX, double offsetY)
        {
            if (geometry == null)
                return new PathGeometry();

            var matrix = Matrix.CreateTranslation(offsetX, offsetY);
            return geometry.Transform(matrix);
        }

        /// <summary>
        /// Rotaciona o pódome de caminho
        /// </summary>
        /// <param name="geometry">PathGeometry original</param>
        /// <param name="angle">Ângulo de rotação em graus</param>
        /// <returns>Novo PathGeometry rotacionado</returns>
        public static PathGeometry Rotate(this PathGeometry geometry, double angle)
        {
            if (geometry == null)
                return new PathGeometry();

            // CreateRotation takes radians, so the degrees are converted. The rotation turns
            // around (0,0), not around the geometry's center.
            var matrix = Matrix.CreateRotation(angle * Math.PI / 180.0);
            return geometry.Transform(matrix);
        }

        /// <summary>
        /// Rotaciona o pódome de caminho ao redor de um centro específico
        /// </summary>
        /// <param name="geometry">PathGeometry original</param>
        /// <param name="angle">Ângulo de rotação em graus</param>
        /// <param name="center">Centro da rotação</param>
        /// <returns>Novo PathGeometry rotacionado</returns>
        public static PathGeometry RotateAt(this PathGeometry geometry, double angle, Point center)
        {
            if (geometry == null)
                return new PathGeometry();

            // Same order as ScaleFrom: center to origin, rotate, move back. Example: 90°, center
            // (10,10), point (20,10) → (10,0) → (0,10) → (10,20).
            var matrix = Matrix.CreateTranslation(-center.X, -center.Y) *
                        Matrix.CreateRotation(angle * Math.PI / 180.0) *
                        Matrix.CreateTranslation(center.X, center.Y);

            return geometry.Transform(matrix);
        }

        /// <summary>
        /// Aplica uma matriz de transformação personalizada ao pódome
        /// </summary>
        /// <param name="geometry">PathGeometry original</param>
        /// <param name="matrix">Matriz de transformação</param>
        /// <returns>Novo PathGeometry transformado</returns>
        public static PathGeometry Transform(this PathGeometry geometry, Matrix matrix)
        {
            return PathGeometryScaler.TransformGeometry(geometry, matrix);
        }

        /// <summary>
        /// Cria uma cópia profunda do pódome
        /// </summary>
        /// <param name="geometry">Pódome de caminho original</param>
        /// <returns>Cópia independente do pódome</returns>
        public static PathGeometry Clone(this PathGeometry geometry)
        {
            // Null gives an empty geometry, so the result can always be edited.
            if (geometry == null)
                return new PathGeometry();

            var clone = new PathGeometry();
            foreach (var figure in geometry.Figures)
            {
                clone.Figures.Add(CloneFigure(figure));
            }

            return clone;
        }

        /// <summary>
        /// Cria uma cópia de uma figura de caminho
        /// </summary>
        private static PathFigure CloneFigure(PathFigure figure)
        {
            var clone = new PathFigure
            {
                StartPoint = figure.StartPoint,
                IsClosed = figure.IsClosed,
                IsFilled = figure.IsFilled
            };

            foreach (var segment in figure.Segments)
            {
                if (segment is LineSegment line)
                {
                    clone.Segments.Add(new LineSegment { Point = line.Point });
                }
                else if (segment is BezierSegment bezier)
                {
                    clone.Segments.Add(new BezierSegment
                    {
                        Point1 = bezier.Point1,
                        Point2 = bezier.Point2,
                        Point3 = bezier.Point3
                    });
                }
                else
                {
                    clone.Segments.Add(ClonePathSegment(segment));
                }
            }

            return clone;
        }
    }
}
