/*
 * Draws a small circular handle for one SVG path anchor on a canvas and makes it draggable through
 * DragMoveHelper. Position ties everything together. Setting it writes the anchor view model's
 * Point, raises PositionChanged, and, unless the change came from a drag, moves the handle's
 * Canvas.Left and Canvas.Top. During a drag, OnDragMove copies the canvas coordinates back into
 * Position with a flag set, so they are not written again. At drag end, a moved handle notifies
 * the SVGViewModel in DataContext.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;
using Norlenex.Document.Views.ViewModels;
using Norlenex.Document.Views.ViewModels.Paths;
using norlenex.Util;
using norlenex.util;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Norlenex.Document.Views.Edit
{
    public class SVGEditPointView : Shape, IDragMoveTarget
    {
        public event EventHandler? PositionChanged;

        /// <summary>编辑点位置</summary>
        public static readonly StyledProperty<Point> PositionProperty = AvaloniaProperty.Register<SVGEditPointView, Point>(nameof(Position));
        private Avalonia.Point _oldPosition;
        private AnchorViewModel _anchorViewModel;
        private bool _isUpdateByDragMove;

        /// <summary>
        /// A radius-3 circle centered on the origin, so the handle sits centered on its canvas
        /// point.
        /// </summary>
        private static readonly EllipseGeometry ellipseGeometry = new EllipseGeometry { Center = new Point(0, 0), RadiusX = 3, RadiusY = 3 };

        public SVGEditPointView(AnchorViewModel anchorViewModel)
        {
            _anchorViewModel = anchorViewModel;
            Fill = Brushes.Transparent;

            this.StrokeThickness = 1;
            this.Stroke = Brushes.Black;

            dragMoveHelper = new DragMoveHelper(this);
            // Runs after the helper exists. It sets the anchor point and initial canvas placement
            // through OnPositionChanged.
            Position = anchorViewModel.Point;
            DragMoveHelper.SetIsDragOutOfParentEnabled(this, true);

            dragMoveHelper.DragMoveStart += _dragMoveHelper_DragMoveStart;
            dragMoveHelper.DragMoveEnd += _dragMoveHelper_DragMoveEnd;
        }

        private void _dragMoveHelper_DragMoveStart(object? sender, EventArgs e)
        {
            // Snapshot compared at drag end to tell a real move from a click.
            _oldPosition = this.Position;
        }

        private void _dragMoveHelper_DragMoveEnd(object? sender, EventArgs e)
        {
            var position = this.Position;
            // A drag that ends where it started sends no notification.
            if (_oldPosition != position)
            {
                // 通知路径值修改
                var svgVM = DataContext as SVGViewModel;
                // Nothing is notified when DataContext is not an SVGViewModel.
                svgVM?.OnPropertyChanged(nameof(_dragMoveHelper_DragMoveEnd));
            }
        }

        protected virtual void OnIsSelectedChanged()
        {
            if (IsSelected)
            {
                Fill = Brushes.Black;
            }
            else
            {
                Fill = Brushes.Transparent;
            }
        }
        private DragMoveHelper dragMoveHelper;

        public bool IsSelected
        {
            get
            {
                return GetValue(IsSelectedProperty);
            }
            set
            {
                SetCurrentValue(IsSelectedProperty, value);
                // Fill only follows selection through this setter. Setting IsSelectedProperty
                // directly leaves Fill unchanged.
                OnIsSelectedChanged();
            }
        }

        /// <summary>是否选中</summary>
        public static readonly StyledProperty<bool> IsSelectedProperty = AvaloniaProperty.Register<SVGEditPointView, bool>(nameof(IsSelected), false, false);

        public Point Position
        {
            get
            {
                return GetValue(PositionProperty);
            }
            set
            {
                SetCurrentValue(PositionProperty, value);
                // As with IsSelected, a direct SetValue on PositionProperty skips the anchor,
                // event and canvas sync.
                OnPositionChanged();
            }
        }

        protected virtual void OnPositionChanged()
        {
            _anchorViewModel.Point = Position;
            PositionChanged?.Invoke(this, new EventArgs());

            // The anchor update and event above still happen for drag moves. Only the canvas write
            // is skipped.
            if (_isUpdateByDragMove)
                return; //如果是直接拖动修改的坐标，不需要同步到画布坐标。
            Canvas.SetLeft(this, Position.X);
            Canvas.SetTop(this, Position.Y);
        }


        protected Geometry? DefiningGeometry
        {
            get
            {
                return ellipseGeometry;
            }
        }

        /// <summary>
        /// The canvas coordinates already reflect the drag. The flag stops OnPositionChanged from
        /// writing them back while Position is refreshed from them.
        /// </summary>
        public void OnDragMove()
        {
            _isUpdateByDragMove = true;
            Position = new Avalonia.Point(Canvas.GetLeft(this), Canvas.GetTop(this));
            _isUpdateByDragMove = false;
        }

        /// <summary>
        /// Builds a new ellipse on each call, with the same shape as the shared static one.
        /// </summary>
        protected override Geometry? CreateDefiningGeometry()
        {
            return new EllipseGeometry { Center = new Point(0, 0), RadiusX = 3, RadiusY = 3 };
        }
    }
}
