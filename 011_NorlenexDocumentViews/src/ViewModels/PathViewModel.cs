/*
 * Builds an open Avalonia path one point at a time: the first AddPoint call sets the figure's
 * start point, and later calls append line segments. Each added point also gets an AnchorViewModel
 * in Anchors, which wraps the start point or the line segment it belongs to.
 */
using Avalonia;
using Avalonia.Media;
using System.Collections.ObjectModel;
using norlenex.Util;
using Norlenex.Document.Views.VectorElements;

namespace Norlenex.Document.Views.ViewModels;

public class PathViewModel
{
    /// <summary>
    /// The single figure held in PathData; every point is added to it directly.
    /// </summary>
    private PathFigure _pathFigure;
    /// <summary>
    /// Cleared by the first AddPoint call, so only that point becomes the start point.
    /// </summary>
    private bool _isFirstPoint = true;
    public PathViewModel(DocumentViewModel ownerDocument)
    {
        OwnerDocument = ownerDocument;
        PathData = new PathGeometry();
        _pathFigure = new PathFigure { IsClosed = false };
        PathData.Figures.Add(_pathFigure);
        Anchors = new ObservableCollection<AnchorViewModel>();
    }
    public DocumentViewModel OwnerDocument { get; private set; }
    public PathGeometry PathData { get; private set; }
    public ObservableCollection<AnchorViewModel> Anchors { get; private set; }
    
    public void AddPoint(Point point, bool isCurve = false)
    {
        if (_isFirstPoint)
        {
            _pathFigure.StartPoint = point;
            _isFirstPoint = false;
            Anchors.Add(new AnchorViewModel(new StartAnchor(_pathFigure)));
        }
        else
        {
            if (!isCurve)
            {
                var lineSegment = new LineSegment { Point = point };
                _pathFigure.Segments.Add(lineSegment);
                Anchors.Add(new AnchorViewModel(new LineAnchor(lineSegment)));
            }
        }

    }
    /// <summary>
    /// True once at least one line segment exists, which takes a start point plus one more point
    /// added with isCurve false.
    /// </summary>
    public bool IsValid => _pathFigure.Segments.Count >= 1;
}
public abstract class SegmentViewModel
{
    protected SegmentViewModel()
    {
    }
}
