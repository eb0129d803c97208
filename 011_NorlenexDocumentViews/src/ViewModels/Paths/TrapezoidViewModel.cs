/*
 * Draws a trapezoid whose top edge runs between two edit points given as fractions of Width, with
 * the full base along the bottom. The percents may fall outside 0 to 1. A top corner pushed past a
 * side is drawn at that side, and the bottom corner on that side moves inward instead, so the
 * slant reverses. The Actual getters clamp the stored values so that EditPoint1 stays at or before
 * EditPoint2.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using Norlenex.Document.Views.Elements.Paths;
using Norlenex.Document.Views.EditPointRules;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Document.Views.ViewModels.Paths;

/// <summary>
/// 梯形 
/// </summary>
public class TrapezoidViewModel : PathWithTwoEditPointViewModel
{
    public TrapezoidViewModel(TrapezoidElement element, DocumentViewModel parent) : base(element, parent)
    {
    }

    /// <summary>
    /// Both rules may drag past the element bounds, which is how percents below 0 or above 1 arise.
    /// </summary>
    protected override List<EditPointRule> GetEditPointRules()
    {
        return new List<EditPointRule>()
        {
            new TrapezoidLeftEditPointRule(this, nameof(EditPoint1))
            {
                CanOutOfBounds = true
            },
            new TrapezoidRightEditPointRule(this, nameof(EditPoint2))
            {
                CanOutOfBounds = true
            }
        };
    }

    /// <summary>
    /// The value is kept within -0.99 to 0.99 and never exceeds the stored EditPoint2 percent.
    /// </summary>
    public override double ActualEditPoint1Percent
    {
        get
        {
            if ( Model.EditPoint1Percent < -0.99)
            {
                return -0.99;
            }
            if (Model.EditPoint1Percent > Model.EditPoint2Percent || Model.EditPoint1Percent > 0.99)
            {
                return Math.Min(Model.EditPoint2Percent,0.99);
            }

            return Model.EditPoint1Percent;
        }
    }

    public override double ActualEditPoint2Percent
    {
        get
        {
            // This check comes first, so EditPoint2 never reads below EditPoint1. The 0 to 1.99
            // limits apply only after it.
            if (Model.EditPoint2Percent < ActualEditPoint1Percent)
            {
                return ActualEditPoint1Percent;
            }
            if (Model.EditPoint2Percent < 0)
            {
                return 0;
            }
            if (Model.EditPoint2Percent > 1.99)
            {
                return 1.99;
            }
            return Model.EditPoint2Percent;
        }
    }

    public override Point EditPoint1
    {
        get => new(ActualEditPoint1Percent * Width, 0);
        set
        {
            Model.EditPoint1Percent = value.X / ActualWidth;
            OnPropertyChanged();
            OnPropertyChanged(nameof(Geometry));
        }
    }

    public override Point EditPoint2
    {
        get => new(Width * ActualEditPoint2Percent, 0);
        set
        {
            if (EditPoint2 != value)
            {
                Model.EditPoint2Percent = value.X / ActualWidth;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Geometry));
            }
        }
    }

    /// <summary>
    /// For example, with Width 100, Height 50 and percents -0.2 and 1.1, point1 at x -20 is drawn
    /// at 0 and the bottom-left moves to x 20. Point2 at x 110 is drawn at 100, and the
    /// bottom-right moves to 200 - 110 = 90.
    /// </summary>
    protected override Geometry GetGeometry()
    {
    
        var geometry = new PathGeometry();
        var figure = new PathFigure();
        figure.IsClosed = true;
        var point1 = EditPoint1;
        var point2 = EditPoint2;
        var point1N = point1;
        var point2N = point2;
          var point3N = new Point(0, Height);
        var point4N = new Point(Width, Height);
        if (point1.X<0)
        {
            point1N = point1N.WithX(0);
            point3N = point3N.WithX(point3N.X-point1.X);
        }
        if (point2.X>Width)
        {
            point2N = point2N.WithX(Width);
            point4N = point4N.WithX(Width*2-point2.X);
        }
        // The corners go top-left, top-right, bottom-right, bottom-left, which keeps the closed
        // figure from crossing itself.
        figure.StartPoint = point1N;
        figure.Segments.Add(new LineSegment { Point = point2N });
        figure.Segments.Add(new LineSegment { Point = point4N });
        figure.Segments.Add(new LineSegment { Point = point3N });
        geometry.Figures.Add(figure);
        return geometry;
    }

    public override Cursor GetCursor()
    {
        return CursorFactory.GetImageCursor("Trapezoid");
    }
}
