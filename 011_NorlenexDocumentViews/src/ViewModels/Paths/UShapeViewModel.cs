/*
 * Draws a U-shaped outline: a rectangle with a notch cut down from the top centre. EditPoint1 on
 * the top edge sets the arm width as a fraction of Width. EditPoint2 on the centre line sets the
 * notch depth as a fraction of Height, and the right arm mirrors the left.
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using Norlenex.Document.Views.Elements.Paths;
using Norlenex.Document.Views.EditPointRules;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Document.Views.ViewModels.Paths;

/// <summary>
/// U形
/// </summary>
public class UShapeViewModel : PathWithTwoEditPointViewModel
{
    public UShapeViewModel(UShapeElement element, DocumentViewModel parent) : base(element, parent)
    {
    }
    public override double ActualEditPoint1Percent
    {
        get
        {
            // The arm width is kept within 0.01 to 0.5. At 0.5 the two arms meet and the notch has
            // zero width.
            if (Model.EditPoint1Percent < 0.01)
            {
                return 0.01;
            }

            if (Model.EditPoint1Percent > 0.5)
            {
                return 0.5;
            }

            return Model.EditPoint1Percent;
        }
    }
    public override double ActualEditPoint2Percent
    {
        get
        {
            if (Model.EditPoint2Percent < 0)
            {
                return 0;
            }
            // The depth is capped at 0.99, so a strip of base always remains below the notch.
            if (Model.EditPoint2Percent > 0.99)
            {
                return 0.99;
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
        get => new(Width / 2, ActualEditPoint2Percent*Height);
        set
        {
            if (EditPoint2 != value)
            {
                Model.EditPoint2Percent = value.Y / ActualHeight;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Geometry));
            }
        }
    }

    /// <summary>
    /// Traces the outline from the top-left: along the left arm top, down the notch, across, up the
    /// far side, along the right arm top, down the right side and back along the bottom. For
    /// example, Width 100, Height 60 and percents 0.2 and 0.5 give a notch from x 20 to 80 reaching
    /// y 30.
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
            Point = new Point(EditPoint1.X,EditPoint2.Y)
        });
        figure.Segments.Add(new LineSegment
        {
            Point =new Point(Width-EditPoint1.X,EditPoint2.Y)
        });
        figure.Segments.Add(new LineSegment
        {
            Point =new Point(Width-EditPoint1.X,0)
        });
        figure.Segments.Add(new LineSegment
        {
            Point =new Point(Width, 0)
        });
        figure.Segments.Add(new LineSegment
        {
            Point =new Point(Width, Height)
        });
        
        figure.Segments.Add(new LineSegment
        {
            Point =new Point(0, Height)
        });
        geometry.Figures.Add(figure);
        return geometry;
    }

    public override Cursor GetCursor()
    {
        return CursorFactory.GetImageCursor("UShape");
    }
}
