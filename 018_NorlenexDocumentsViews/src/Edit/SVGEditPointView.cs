/*
 * A small circle handle for one path anchor that keeps its Position, the anchor view model's Point
 * and its Canvas placement in step. Setting Position writes to the anchor and raises
 * PositionChanged. During a drag the helper moves the element on the canvas, and OnDragMove copies
 * that placement back into Position. DragMoveStart records the position, and DragMoveEnd notifies
 * the SVGViewModel only if the point actually moved.
 */
using System;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using WPF.Controls.Helpers;
using VectorDrawing.Core.Anchors;
using Norlenex.Documents.Views.Edit.ViewModels;
using Norlenex.Documents.ViewModels.Paths;
using Norlenex.Documents.ViewModels;
using System.Windows.Controls;

namespace Norlenex.Documents.Views.Edit
{
    public class SVGEditPointView : Shape, IDragMoveTarget
    {
        static readonly EllipseGeometry ellipseGeometry;
        public static readonly DependencyProperty PositionProperty;
        public static readonly DependencyProperty IsSelectedProperty;
       
        Point _oldPosition;
        AnchorViewModel _anchorViewModel;
        DragMoveHelper _dragMoveHelper;
        bool _isUpdateByDragMove;
        static SVGEditPointView()
        {
            // Radius 3 around the origin, so the circle is centred on Canvas.Left and Canvas.Top;
            // frozen because every handle shares this one instance.
            ellipseGeometry = new EllipseGeometry() { Center = new Point(0,0), RadiusX = 3, RadiusY = 3 };
            PositionProperty = DependencyProperty.Register("Position", typeof(Point),typeof(SVGEditPointView), new PropertyMetadata(default(Point),OnPositionChanged));
            IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(SVGEditPointView), new PropertyMetadata(false, OnIsSelectedChanged));
            ellipseGeometry.Freeze();
        }

        public SVGEditPointView(AnchorViewModel anchorViewModel)
        {
            this._anchorViewModel = anchorViewModel;
            this.Fill = Brushes.Transparent;
            this.StrokeThickness = 1;
            this.Stroke = Brushes.Black;
            this._dragMoveHelper = new DragMoveHelper(this);            
            // Set after _anchorViewModel is assigned, because the change callback writes to it.
            this.Position = anchorViewModel.Point;
            DragMoveHelper.SetIsDragOutOfParentEnabled(this, true);
            this._dragMoveHelper.DragMoveStart += _dragMoveHelper_DragMoveStart;
            this._dragMoveHelper.DragMoveEnd += _dragMoveHelper_DragMoveEnd;

        }

        void _dragMoveHelper_DragMoveStart(object sender, EventArgs e)
        {
            this._oldPosition = this.Position;
        }

        void _dragMoveHelper_DragMoveEnd(object sender, EventArgs e)
        {
            Point newPosition = this.Position;
            // A click without movement leaves both positions equal, so no notification is sent.
            if (this._oldPosition != newPosition)
            {
                var svgViewModel = this.DataContext as SVGViewModel;
                if (svgViewModel != null)
                {
                    svgViewModel.OnPropertyChanged();
                }
            }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetCurrentValue(IsSelectedProperty, value); }
        }

        public Point Position
        {
            get { return (Point)GetValue(PositionProperty); }
            set { SetCurrentValue(PositionProperty, value); }
        }

        protected override Geometry DefiningGeometry
        {
            get { return ellipseGeometry; }
        }

        /// <summary>
        /// No clip, so the part of the circle lying at negative coordinates is not cut off.
        /// </summary>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            return null;
        }


        static void OnIsSelectedChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as SVGEditPointView).OnIsSelectedChanged();
        }

        static void OnPositionChanged(object sender,DependencyPropertyChangedEventArgs args)
        {
            (sender as SVGEditPointView).OnPositionChanged();
        }

        protected virtual void OnIsSelectedChanged()
        {
            if (this.IsSelected)
            {
                this.Fill = Brushes.Black;
            }
            else
            {
                this.Fill = Brushes.Transparent;
            }
        }

        protected virtual void OnPositionChanged()
        {
            this._anchorViewModel.Point = this.Position;
            if (this.PositionChanged != null)
            {
                this.PositionChanged(this, new EventArgs());
            }

            // A drag has already placed the element, so writing Canvas.Left and Canvas.Top again
            // is skipped.
            if (this._isUpdateByDragMove)
            {
                return;
            }

            Canvas.SetLeft(this, this.Position.X);
            Canvas.SetTop(this, this.Position.Y);
        }

        public void OnDragMove()
        {
            // The flag brackets the Position update, so OnPositionChanged updates the anchor and
            // raises the event without writing the canvas coordinates back.
            _isUpdateByDragMove = true;
            this.Position = new Point(Canvas.GetLeft(this), Canvas.GetTop(this));
            _isUpdateByDragMove = false;
        }

        public event EventHandler PositionChanged;
    }
}
