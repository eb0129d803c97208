/*
 * Draws a rounded triangle whose apex is set by one edit point along the top, as a fraction of
 * Width. PointA, PointB and PointC are recomputed from the model whenever the width, height or
 * edit point changes. GetGeometry then builds a RoundTriangle from those points and CornerRadius.
 * When the percent falls outside 0 to 1, the apex stays at a top corner and one base corner slides
 * inward instead.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using Norlenex.Document.Views.Elements.Paths;
using Geometrys;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Document.Views.ViewModels.Paths;
/// <summary>
/// 三角形
/// </summary>
public class TriangleViewModel : PathWithEditPointViewModel
{

    private Point _pointA;
    private Point _pointB;
    private Point _pointC;
    
    public TriangleViewModel(TriangleElement element, DocumentViewModel parent) : base(element, parent)
    {
        // Model is set before SaveCurrentValues because GetCurrentValues returns null while Model
        // is null.
        Model = element;
        SaveCurrentValues();

        InitializePoints();
    }

    protected override void OnHeightChanged(double oldHeight,double newHeight)
    {
        base.OnHeightChanged(oldHeight,newHeight);
        InitializePoints();
    }

    protected override void OnWidthChanged(double oldWidth, double newWidth)
    {
        base.OnWidthChanged(oldWidth,newWidth);
        InitializePoints();
    }

    public override void OnEditPointChanged()
    {
        InitializePoints();
        base.OnEditPointChanged();
    }
  

    public Point PointA
    {
        get => _pointA;
        set
        {
            if (_pointA != value)
            {
                _pointA = value;
                OnPropertyChanged();
            }
        }
    }

    public Point PointB
    {
        get => _pointB;
        set
        {
            if (_pointB != value)
            {
                _pointB = value;
                OnPropertyChanged();
            }
        }
    }

    public Point PointC
    {
        get => _pointC;
        set
        {
            if (_pointC != value)
            {
                _pointC = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Between 0 and 1 inclusive, the apex is EditPoint and the base spans the bottom. If
    /// ActualEditPointPercent is -0.3 with Width 100, the apex is the top-left corner and the
    /// bottom-left moves to x 30. At 1.3, the apex is the top-right corner and the bottom-right
    /// moves to 100 * (2 - 1.3) = 70.
    /// </summary>
    protected virtual void InitializePoints()
    {
        if (Model.EditPointPercent >= 0 && Model.EditPointPercent <= 1)
        {
            PointA = EditPoint;
            PointB = new Point(Width, Height);
            PointC = new Point(0, Height);
        }
        else if(Model.EditPointPercent<0)
        {
            PointA = new Point(0, 0);
            PointB = new Point(Width, Height);
            PointC = new Point(-Width*ActualEditPointPercent, Height);
        }
        else
        {
            PointA = new Point(Width, 0);
            PointB = new Point(Width*(2-ActualEditPointPercent), Height);
            PointC = new Point(0, Height);
        }
        
        
    }

    public TriangleElement Model { get; private set; }

    /// <summary>
    /// Setting this rebuilds Geometry, and GetCurrentValues also records it.
    /// </summary>
    public double CornerRadius
    {
        get => Model.CornerRadius;
        set
        {
            if (Model.CornerRadius != value)
            {
                Model.CornerRadius = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Geometry));
            }
        }
    }

    public override Dictionary<string, object?>? GetCurrentValues()
    {
        if (Model == null) return null;

        var dic = base.GetCurrentValues();

        dic[nameof(CornerRadius)] = CornerRadius;

        return dic;
    }

    protected override Geometry GetGeometry()
    {

        var roundTriangle =new RoundTriangle(PointA,PointB,PointC,CornerRadius);
        
        return roundTriangle.GetGeometry();
    }

    /// <summary>
    /// Unrotated, the cursor follows the apex: 0 gives the left image, exactly 0.5 the centre
    /// image, and any other value the right image. When rotated, 0 gives the right-bottom image and
    /// any other value the left-bottom image.
    /// </summary>
    public override Cursor GetCursor()
    {
        if (RotateAngle == 0)
        {
            if (ActualEditPointPercent == 0) return CursorFactory.GetImageCursor("Triangle.LeftTop");
            if (ActualEditPointPercent == 0.5) return CursorFactory.GetImageCursor("Triangle");
            else return CursorFactory.GetImageCursor("Triangle.RightTop");
        }

        if (ActualEditPointPercent == 0)
            return CursorFactory.GetImageCursor("Triangle.RightBottom");
        else return CursorFactory.GetImageCursor("Triangle.LeftBottom");
    }
}
