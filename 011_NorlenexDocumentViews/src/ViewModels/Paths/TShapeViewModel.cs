/*
 * Draws a T-shaped outline sized by two edit points. EditPoint1 on the left edge sets how far down
 * the top bar reaches. EditPoint2 on the bottom edge sets where the stem starts, and the other
 * side of the stem is mirrored about the centre. The model stores both points as fractions of the
 * size, and each setter announces Geometry so the outline is rebuilt.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using Norlenex.Document.Views.Elements.Paths;
using Norlenex.Document.Views.EditPointRules;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Document.Views.ViewModels.Paths;

/// <summary>
/// T形
/// </summary>
public class TShapeViewModel : PathWithTwoEditPointViewModel
{
    public TShapeViewModel(TShapeElement element, DocumentViewModel parent) : base(element, parent)
    {
    }

    public override Point EditPoint1
    {
        // The point always sits on the left edge, x = 0, at the clamped fraction of Height.
        get => new(0, ActualEditPoint1Percent * Height);
        set
        {
            if (EditPoint1 != value)
            {
                // The point is stored as a fraction of ActualHeight; for example, y = 30 on a
                // height of 100 stores 0.3.
                Model.EditPoint1Percent = value.Y / ActualHeight;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Geometry));
            }
        }
    }

    public override double ActualEditPoint2Percent
    {
        get
        {
            // The value is capped at 0.49, so the stem's left edge stays left of centre and its
            // mirrored right edge at Width - X never crosses it. Values below 0 read as 0.
            if (Model.EditPoint2Percent>0.49)
            {
                return 0.49;
            }
            if (Model.EditPoint2Percent < 0)
            {
                return 0;
            }

            return Model.EditPoint2Percent;
        }
    }

    public override Point EditPoint2
    {
        get => new(Width * ActualEditPoint2Percent, Height);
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
    /// EditPoint1 is dragged along the left edge and EditPoint2 along the bottom edge.
    /// </summary>
    protected override List<EditPointRule> GetEditPointRules()
    {
        return new List<EditPointRule>()
        {
            new LeftEditPointRule( this , nameof(EditPoint1)),
            new BottomEditPointRule(this, nameof(EditPoint2))
        };
    }

    /// <summary>
    /// Traces the outline from the top-left: down to the bar's bottom, in to the stem, down the
    /// stem, across the bottom, up the mirrored side at Width - X, out to the right edge and back
    /// up. For example, Width 100, Height 80 and percents 0.25 and 0.4 give a bar 20 deep and a
    /// stem from x 40 to 60.
    /// </summary>
    protected override Geometry GetGeometry()
    {
        var geometry = new PathGeometry();
        var figure = new PathFigure()
        {
            IsClosed = true,
            StartPoint = new Point(0, 0)
        };
        figure.Segments.Add(new LineSegment
        {
            Point = EditPoint1
        });
        figure.Segments.Add(new LineSegment
        {
            Point = new Point(EditPoint2.X,EditPoint1.Y)
        });
        figure.Segments.Add(new LineSegment
        {
            Point =EditPoint2
        });
        figure.Segments.Add(new LineSegment
        {
            Point =new Point(Width-EditPoint2.X,EditPoint2.Y)
        });
        figure.Segments.Add(new LineSegment
        {
            Point =new Point(Width-EditPoint2.X,EditPoint1.Y)
        });
        figure.Segments.Add(new LineSegment
        {
            Point =new Point(Width, EditPoint1.Y)
        });

        figure.Segments.Add(new LineSegment
        {
            Point =new Point(Width, 0)
        });
        geometry.Figures.Add(figure);
        return geometry;
    }

    public override Cursor GetCursor()
    {
        return CursorFactory.GetImageCursor("TShape");
    }
}
