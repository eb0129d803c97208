/*
 * Draws a star outline as an Avalonia shape. Avalonia rebuilds the geometry when the point count,
 * inner radius or bounds change. The result is one closed path that alternates outer tips and
 * inner vertices around the center.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Media;

namespace norlenex.Editor.Controls;

public class Star : Avalonia.Controls.Shapes.Shape
{
    /// <summary>
    /// Default is 4 tips. Values below 2 are raised to 2 when the geometry is built.
    /// </summary>
    public static readonly StyledProperty<int> PointCountProperty =
        AvaloniaProperty.Register<Star, int>(nameof(PointCount), 4);

    /// <summary>
    /// Fraction of the outer radius used for the inner vertices. It is clamped to 0..1 when the
    /// geometry is built.
    /// </summary>
    public static readonly StyledProperty<double> InnerRadiusProperty =
        AvaloniaProperty.Register<Star, double>(nameof(InnerRadius), 0.5);

    static Star()
    {
        // Listing BoundsProperty lets the star re-derive its size after layout when Width and
        // Height are unset.
        AffectsGeometry<Star>(PointCountProperty, InnerRadiusProperty, BoundsProperty);
    }

    public int PointCount
    {
        get => GetValue(PointCountProperty);
        set
        {
            SetCurrentValue(PointCountProperty, value);
            InvalidateVisual();
        }
    }

    public double InnerRadius
    {
        get => (double)GetValue(InnerRadiusProperty);
        set
        {
            SetCurrentValue(InnerRadiusProperty, value);
            InvalidateVisual();
        }
    }

    protected override Geometry CreateDefiningGeometry()
    {
        var geom = new PathGeometry();
        // derive size from Height/Width or Bounds
        double height = Height;
        double width = Width;
        if (double.IsNaN(height)) height = Bounds.Height;
        if (double.IsNaN(width)) width = Bounds.Width;

        // The star fits the smaller dimension. For example, 100x60 gives radius 30, centered at
        // (50,30).
        double radius = Math.Min(height, width) / 2.0;
        var center = new Point(width / 2.0, height / 2.0);

        double inner = InnerRadius;
        if (inner < 0) inner = 0;
        if (inner > 1) inner = 1;

        int points = PointCount;
        if (points < 2) points = 2;

        double innerRadiusPx = inner * radius;

        var pts = new List<Point>();
        // For example, 4 points give an angleStep of π/2, so each inner vertex sits π/4 past its
        // tip.
        double angleStep = (2 * Math.PI) / points;
        double halfStep = angleStep / 2.0;

        for (int i = 0; i < points; i++)
        {
            double angle = angleStep * i;
            double innerAngle = angle + halfStep;

            // Angle 0 points straight up. Y subtracts the cosine because screen y grows downward.
            double ox = center.X + radius * Math.Sin(angle);
            double oy = center.Y - radius * Math.Cos(angle);
            pts.Add(new Point(ox, oy));

            double ix = center.X + innerRadiusPx * Math.Sin(innerAngle);
            double iy = center.Y - innerRadiusPx * Math.Cos(innerAngle);
            pts.Add(new Point(ix, iy));
        }

        // pts always holds 2×points entries, so First() cannot fail. Closing the figure joins the
        // last inner vertex back to the first tip.
        var figure = new PathFigure
        {
            StartPoint = pts.First(),
            IsClosed = true
        };
        for (int idx = 1; idx < pts.Count; idx++)
        {
            var p = pts[idx];
            figure.Segments!.Add(new LineSegment() { Point = p });
        }

        geom.Figures!.Add(figure);
        return geom;
    }
}
