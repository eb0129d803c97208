using System;
using System.Linq;
using Avalonia;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using norlenex.Print.Carving;
using norlenex.Print.Carving.Models;
using Xunit;

namespace norlenex.Tests.Carving
{
    public class CarvingTests
    {
        /// <summary>
        /// The image outline tool (a carving path from an image) on a square away from the image's
        /// top-left corner: its outline is the square's four corners.
        /// </summary>
        [AvaloniaFact]
        public void ImageOutline_OfASquareOffTheCorner_IsTraced()
        {
            var image = new Avalonia.Media.Imaging.RenderTargetBitmap(new PixelSize(100, 100));
            using (var context = image.CreateDrawingContext())
            {
                context.FillRectangle(Brushes.White, new Rect(0, 0, 100, 100));
                context.FillRectangle(Brushes.Black, new Rect(60, 60, 30, 30));
            }
            var outline = new Norlenex.Document.Views.VectorElements.ImageOutLineBuilder(image).GetOutLines(new Point(70, 70));
            Assert.Equal(new[] { new Point(60, 60), new Point(90, 60), new Point(90, 90), new Point(60, 90) }.OrderBy(p => p.X).ThenBy(p => p.Y),
                Assert.Single(outline).OrderBy(p => p.X).ThenBy(p => p.Y));
        }

        [AvaloniaFact]
        public void Converter_ClosesFiguresAndTurnsThemAboutTheElementCentre()
        {
            var figure = new PathFigure
            {
                StartPoint = new Point(0, 0),
                IsClosed = true,
                Segments = new PathSegments
                {
                    new LineSegment { Point = new Point(10, 0) },
                    new PolyLineSegment { Points = new Points { new Point(10, 4), new Point(0, 4) } },
                },
            };
            var geometry = new PathGeometry { Figures = new PathFigures { figure } };

            // A 10 x 4 element at (100, 50) turned half a circle.
            var path = Assert.Single(new CarvingPathConverter(100, 50, 10, 4, 180).ToCarvingPaths(geometry));

            Assert.Equal(new[] { (110.0, 54.0), (100.0, 54.0), (100.0, 50.0), (110.0, 50.0), (110.0, 54.0) },
                path.Select(p => (Math.Round(p.X, 6), Math.Round(p.Y, 6))));
        }

        [AvaloniaFact]
        public void Converter_WalksAnEllipseAsAClosedRing()
        {
            var geometry = new EllipseGeometry(new Rect(0, 0, 4, 2));

            var path = Assert.Single(new CarvingPathConverter(0, 0, 4, 2, 0).ToCarvingPaths(geometry));

            Assert.True(path.Count > 60);
            Assert.Equal((path[0].X, path[0].Y), (path[^1].X, path[^1].Y));
            Assert.All(path, p => Assert.Equal(1, Math.Pow((p.X - 2) / 2, 2) + Math.Pow(p.Y - 1, 2), 6));
        }

        /// <summary>
        /// An open path, as the pen tool draws, moved to the origin for its carving element: it
        /// stays open, so the knife cuts no closing line back to the start.
        /// </summary>
        [AvaloniaFact]
        public void SmallestPathGeometry_OfAnOpenPath_IsCutOpen()
        {
            var figure = new PathFigure
            {
                StartPoint = new Point(20, 30),
                IsClosed = false,
                Segments = new PathSegments { new LineSegment { Point = new Point(20, 10) }, new LineSegment { Point = new Point(40, 10) } },
            };
            var geometry = new Norlenex.Document.Views.VectorElements.PathGeometryBuilder()
                .GetSmallestPathGeometry(new PathGeometry { Figures = new PathFigures { figure } });

            var path = Assert.Single(new CarvingPathConverter(0, 0, 20, 20, 0).ToCarvingPaths(geometry));

            Assert.Equal(new[] { (0.0, 20.0), (0.0, 0.0), (20.0, 0.0) }, path.Select(p => (p.X, p.Y)));
        }

        [AvaloniaFact]
        public void Optimizer_KeepsTheCutsOfAnOpenPath()
        {
            // An open L: (0,5) down to (0,0), then across to (5,0); its lowest point nearest the
            // knife is the corner, in the middle of the path.
            var path = new[] { (0.0, 5.0), (0.0, 0.0), (5.0, 0.0) }.Select(p => new CarvingPoint { X = p.Item1, Y = p.Item2 }).ToList();

            var result = Assert.Single(new global::Carving.CarvingPathOptimizer().Optimize(new() { path }, new Point(0, 0)));

            var points = result.Select(p => (p.X, p.Y)).ToList();
            if (points[0] != (0.0, 5.0)) points.Reverse();
            Assert.Equal(new[] { (0.0, 5.0), (0.0, 0.0), (5.0, 0.0) }, points);
        }

        /// <summary>
        /// A counter-clockwise square whose right side is an arc and left side a circle move is cut
        /// clockwise: each curve then ends where it began, turns the other way, and none leads.
        /// </summary>
        [AvaloniaFact]
        public void Optimizer_ReversesTheCurvesOfACounterClockwisePath()
        {
            var path = new CarvingPoint[]
            {
                new CarvingPoint { X = 0, Y = 0 }, new CarvingPoint { X = 10, Y = 0 },
                new ArcCarvingPoint { X = 10, Y = 10, Raidus = 5, IsClockDirection = false }, new CarvingPoint { X = 0, Y = 10 },
                new CircleCarvingPoint { X = 0, Y = 0, CenterX = 0, CenterY = 5, IsClockDirection = false },
            }.ToList();

            var result = Assert.Single(new global::Carving.CarvingPathOptimizer().Optimize(new() { path }, new Point(0, 0)));

            Assert.Equal(new (string, double, double, bool?)[] { ("CarvingPoint", 0, 0, null), ("CircleCarvingPoint", 0, 10, true),
                ("CarvingPoint", 10, 10, null), ("ArcCarvingPoint", 10, 0, true), ("CarvingPoint", 0, 0, null) },
                result.Select(p => (p.GetType().Name, p.X, p.Y, (p as ArcCarvingPoint)?.IsClockDirection ?? (p as CircleCarvingPoint)?.IsClockDirection)));
        }

        [AvaloniaFact]
        public void CirclePoint_MeasuresTheGapToItsCircle()
        {
            var point = new CircleCarvingPoint { CenterX = 0, CenterY = 0, X = 3, Y = 0 };

            Assert.Equal(2, point.GetDistance(new Point(0, 5)), 6);
            Assert.Equal(5, new CarvingPoint { X = 3, Y = 0 }.GetDistance(new Point(0, 4)), 6);
        }
    }
}
