/*
 * Shows a PathGeometry as draggable handles and clickable lines on a Canvas so the path can be
 * edited in place. Setting PathData clears all children and rebuilds them. For each figure it adds
 * a handle for the start point, a handle and a connecting line for each segment, and a closing
 * line for a closed figure. Clicking a line inserts a LineSegment into the figure itself and
 * replaces that line view with two. Moving a handle sets IsChanged and asks the SVGViewModel in
 * DataContext to refresh ActualRect. These edits change the existing geometry, so PathData keeps
 * the same reference and no rebuild follows.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using Norlenex.Documents.ViewModels.Paths;
using Norlenex.Documents.ViewModels;
using VectorDrawing.Core.Anchors;
using Norlenex.Documents.Views.Edit.ViewModels;
using System.Windows.Input;

namespace Norlenex.Documents.Views.Edit
{
    /// <summary>
    /// PathEditView.xaml 的交互逻辑
    /// </summary>
    public partial class PathEditView : Canvas
    {
        public static readonly DependencyProperty PathDataProperty;

        static PathEditView()
        {
            PathDataProperty = DependencyProperty.Register("PathData", typeof(PathGeometry), typeof(PathEditView), new PropertyMetadata(null, OnPathDataChanged));
        }

        public PathEditView()
        {
            InitializeComponent();
        }

        public PathGeometry PathData
        {
            get { return (PathGeometry)GetValue(PathDataProperty); }
            set { SetCurrentValue(PathDataProperty, value); }
        }

        public static void OnPathDataChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // Reference comparison, so reassigning the same geometry instance does not rebuild the
            // handles.
            if (args.NewValue == args.OldValue)
            {
                return;
            }
            (sender as PathEditView).OnPathDataChanged();
        }

        public virtual void OnPathDataChanged()
        {
            // Clearing first drops the views of the previous geometry; a null PathData leaves the
            // canvas empty.
            Children.Clear();
           
            this.Load(this.PathData);
        }

        protected virtual void Load(PathGeometry pathGeometry)
        {
            if (pathGeometry == null)
            {
                return;
            }

            foreach (var pathFigure in pathGeometry.Figures)
            {
                #region Start Anchor
                var startAnchor = new StartAnchor(pathFigure);
                var anchorViewModel = new AnchorViewModel(startAnchor);
                anchorViewModel.IsFirstPoint = true;
                // Kept so that a closed figure's closing line can end back at the start point.
                var firstEditPointView = anchorViewModel;
                // The start handle is subscribed to PositionChanged like the segment handles.
                var newPointView = new SVGEditPointView(anchorViewModel);
                // Subscribed after construction, so the handle's initial placement inside its
                // constructor does not set IsChanged.
                newPointView.PositionChanged += EditPointView_PositionChanged;
                Children.Add(newPointView);
                #endregion

                // Tracks the previous anchor, so each segment's line runs from the anchor before
                // it to that segment's own end point.
                var lastEditPointView = anchorViewModel;


                #region Line segments
                foreach (var pathSegment in pathFigure.Segments)
                {
                    var anchorPoint = AnchorFactory.GetAnchorPoint(pathSegment);
                    anchorViewModel = new AnchorViewModel(anchorPoint);

                    newPointView = new SVGEditPointView(anchorViewModel);
                    newPointView.PositionChanged += EditPointView_PositionChanged;
                    Children.Add(newPointView);

                    EditLineView lineView = new EditLineView(new EditLineViewModel(lastEditPointView, anchorViewModel, pathFigure));
                    lineView.MouseLeftButtonDown += EditLineView_MouseLeftButtonDown;
                    Children.Add(lineView);
                    lastEditPointView = anchorViewModel;
                }
                #endregion


                #region Close the figure
                if (pathFigure.IsClosed)
                {
                    EditLineView lineView = new EditLineView(new EditLineViewModel(lastEditPointView, firstEditPointView, pathFigure));
                    lineView.MouseLeftButtonDown += EditLineView_MouseLeftButtonDown;
                    Children.Add(lineView);
                }
                #endregion
            }
        }

        private void EditLineView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var svgViewModel = this.DataContext as DocumentElementViewModel;
            var lineView = sender as EditLineView;
            var point = e.GetPosition(this);
            var lineSegment = new LineSegment() { Point = point };
            var pathFigure = lineView.EditLineViewModel.OwnerPathFigure;

            AnchorViewModel newAnchorViewModel = new AnchorViewModel(AnchorFactory.GetAnchorPoint(lineSegment));
            // The new segment goes just before the segment the clicked line ends at. For example,
            // a line ending at Segments[1] gets the new segment at index 1 and the old one shifts
            // to 2. When the end anchor's Source is not a PathSegment, the new segment is appended
            // at the end.
            int insertIndex = 0;
            if (lineView.EditLineViewModel.EndPoint.Anchor.Source is PathSegment)
            {
                insertIndex = lineView.EditLineViewModel.OwnerPathFigure.Segments.IndexOf(lineView.EditLineViewModel.EndPoint.Anchor.Source as PathSegment);

                lineView.EditLineViewModel.OwnerPathFigure.Segments.Insert(insertIndex, lineSegment);
            }
            else
            {
                insertIndex = lineView.EditLineViewModel.OwnerPathFigure.Segments.Count;

                lineView.EditLineViewModel.OwnerPathFigure.Segments.Add(lineSegment);
            }

            // The two replacement lines reuse the old line's anchor view models on either side,
            // with the new anchor between them.
            EditLineViewModel firstEditLineViewModel = new EditLineViewModel(lineView.EditLineViewModel.StartPoint, newAnchorViewModel, lineView.EditLineViewModel.OwnerPathFigure);
            EditLineViewModel secondEditLineViewModel = new EditLineViewModel(newAnchorViewModel, lineView.EditLineViewModel.EndPoint, lineView.EditLineViewModel.OwnerPathFigure);
            EditLineView firstEditLineView = new EditLineView(firstEditLineViewModel);
            firstEditLineView.MouseLeftButtonDown += EditLineView_MouseLeftButtonDown;
            EditLineView secondEditLineView = new EditLineView(secondEditLineViewModel);
            secondEditLineView.MouseLeftButtonDown += EditLineView_MouseLeftButtonDown;

            Children.Add(firstEditLineView);
            Children.Add(secondEditLineView);
            Children.Remove(lineView);

            // Added after the two lines, so with equal ZIndex the new handle draws above them.
            SVGEditPointView pointView = new SVGEditPointView(newAnchorViewModel);
            pointView.PositionChanged += EditPointView_PositionChanged;
            Children.Add(pointView);
            svgViewModel.OnPropertyChanged();
        }

        /// <summary>
        /// Set true by any handle move and never reset in this class, so it tells whether any point
        /// has moved since the view was created.
        /// </summary>
        public bool IsChanged
        {
            get;
            set;
        }

        /// <summary>
        /// Start and segment end point handles are wired here; the view model is asked to refresh
        /// ActualRect since the path bounds may have changed.
        /// </summary>
        private void EditPointView_PositionChanged(object sender, EventArgs e)
        {
            this.IsChanged = true;
            var svgViewModel = this.DataContext as SVGViewModel;
            svgViewModel.OnPropertyChanged("ActualRect");
           
        }
    }
}
