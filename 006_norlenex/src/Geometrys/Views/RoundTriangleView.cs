/*
 * Avalonia shape that draws a rounded triangle from three points and a corner radius, all held as
 * styled properties. A new RoundTriangle builds its geometry each time. The static registration
 * makes the shape rebuild the geometry whenever one of those four properties changes.
 */
using Avalonia;
using Avalonia.Controls.Shapes;

namespace Geometrys.Views
{
    public class RoundTriangleView:Shape
    {
        static RoundTriangleView()
        {
            // Without this registration, changing a point or the radius would leave the old
            // geometry drawn.
            AffectsGeometry<RoundTriangleView>(PointAProperty, PointBProperty, PointCProperty, CornerRadiusProperty);
        }

        public RoundTriangleView()
        {
        }

        public Point PointA
        {
            get
            {
                return GetValue(PointAProperty);
            }
            set
            {
                SetCurrentValue(PointAProperty, value);
            }
        }
        /// <summary>
        /// All three points default to (0,0) and the radius to 0, so an unset view yields a
        /// triangle with every vertex at the origin.
        /// </summary>
        public static readonly StyledProperty<Point> PointAProperty =
            AvaloniaProperty.Register<RoundTriangleView, Point>(nameof(PointA), new Point(0, 0));

        public Point PointB
        {
            get
            {
                return GetValue(PointBProperty);
            }
            set
            {
                SetCurrentValue(PointBProperty, value);
            }
        }
        public static readonly StyledProperty<Point> PointBProperty =
            AvaloniaProperty.Register<RoundTriangleView, Point>(nameof(PointB), new Point(0, 0));

        public Point PointC
        {
            get
            {
                return GetValue(PointCProperty);
            }
            set
            {
                SetCurrentValue(PointCProperty, value);
            }
        }
        public static readonly StyledProperty<Point> PointCProperty =
            AvaloniaProperty.Register<RoundTriangleView, Point>(nameof(PointC), new Point(0, 0));


        public double CornerRadius
        {
            get
            {
                return GetValue(CornerRadiusProperty);
            }
            set
            {
                SetCurrentValue(CornerRadiusProperty, value);
            }
        }
        public static readonly StyledProperty<double> CornerRadiusProperty =
            AvaloniaProperty.Register<RoundTriangleView, double>(nameof(CornerRadius), 0);

        protected override Avalonia.Media.Geometry CreateDefiningGeometry()
        {
            // The radius is assigned after construction, which triggers RoundTriangle's
            // corner-point recomputation for any nonzero value.
            return new RoundTriangle(this.PointA,this.PointB,this.PointC) { CornerRadius = this.CornerRadius }.GetGeometry();
        }

        protected Avalonia.Media.Geometry DefiningGeometry
        {
            get
            {
                // Builds a fresh geometry from the current property values on every read, in the
                // same way as CreateDefiningGeometry.
                return new RoundTriangle(this.PointA, this.PointB, this.PointC) { CornerRadius = this.CornerRadius }.GetGeometry();
            }
        }
    }
}
