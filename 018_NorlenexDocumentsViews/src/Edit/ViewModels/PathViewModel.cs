/*
 * Builds an open WPF path from clicked points: the first point sets the single figure's start, and
 * each later straight point appends a line segment. Every point also gets an anchor view model
 * wrapping its figure or segment.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using VectorDrawing.Core.Anchors;
using Norlenex.Documents.ViewModels;

namespace Norlenex.Documents.Views.Edit.ViewModels
{
    public class PathViewModel
    {
        private PathFigure _pathFigure;
        /// <summary>
        /// Cleared by the first AddPoint, so later points become segments instead of moving the
        /// start point.
        /// </summary>
        private bool _isFirstPoint = true;

        public PathViewModel(DocumentViewModel ownerDocument)
        {
            OwnerDocument = ownerDocument;
            PathData = new PathGeometry();
            _pathFigure = new PathFigure();
            _pathFigure.IsClosed = false;
            // The figure is attached once here, and segments added to it later show up in
            // PathData.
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
            else if (!isCurve)
            {
                var segment = new LineSegment {Point = point};
                _pathFigure.Segments.Add(segment);
                Anchors.Add(new AnchorViewModel(new LineAnchor(segment)));
            }
        }

        public bool IsValid
        {
            // Needs a start point plus one segment, so it turns true after two AddPoint calls
            // where the second has isCurve false.
            get { return _pathFigure.Segments.Count >= 1; }
        }
    }

    public abstract class SegmentViewModel
    {
    }
}
