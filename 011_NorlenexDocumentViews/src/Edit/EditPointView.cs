/*
 * Square drag handle for one editable point of a document element. Its Position is bound two-way
 * to the DataContext property named by the EditPointRule, and an EditPointDragMoveHelper moves it,
 * so drags write straight back to the view model. The handle is centred on Position on its Canvas;
 * when the rule reports the point as out of bounds, a line from the rule's start point to the
 * handle is shown in a separate canvas added to the panel holding the point canvas. After a drag
 * that actually moved the point, the element view model's OnPropertyChanged is called.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using System;
using Norlenex.Document.Views.EditPointRules;
using Norlenex.Document.Views.ViewModels;
namespace Norlenex.Document.Views.Edit
{

    public class EditPointView : Shape
    {
        /// <summary>
        /// Half of the 12-unit handle; Left and Top are Position minus Radius, so Position (40, 30)
        /// puts the handle at (34, 24).
        /// </summary>
        const double Radius = 6;
        private static readonly EllipseGeometry ellipseGeometry = new EllipseGeometry
        {
            Center = new Point(Radius, Radius),
            RadiusX = Radius,
            RadiusY = Radius
        };
        /// <summary>
        /// Shared by every handle and returned as the drawn geometry.
        /// </summary>
        private static readonly RectangleGeometry rectangleGeometry = new RectangleGeometry(
            new Rect(0, 0, Radius * 2, Radius * 2));
        public static readonly StyledProperty<Point> PositionProperty = AvaloniaProperty.Register<EditPointView, Point>("Position");
        public static readonly StyledProperty<bool> IsSelectedProperty = AvaloniaProperty.Register<EditPointView, bool>("IsSelected");
        public EditPointView(Canvas parent, EditPointRule editPointRule)
        {
            ParentCanvas = parent;
            this.Width = Radius * 2;
            this.Height = Radius * 2;
            EditPointRule = editPointRule;
            _dragMoveHelper = new EditPointDragMoveHelper(this, EditPointRule);
            _dragMoveHelper.DragMoveStart += _dragMoveHelper_DragMoveStart;
            _dragMoveHelper.DragMoveEnd += _dragMoveHelper_DragMoveEnd;
            // Binding updates go straight to the styled property and skip the Position setter, so
            // OnPositionChanged runs only on Loaded and through that setter.
            Bind(PositionProperty, new Binding(editPointRule.Property) { Mode = BindingMode.TwoWay });
            Loaded += EditPointView_Loaded;
        }

        /// <summary>
        /// Runs once. ParentCanvas must sit in a Panel, which receives the outer-line canvas.
        /// </summary>
        private void EditPointView_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= EditPointView_Loaded;
            // 初始化 显示vm传下来的点
            OnPositionChanged();

            // 设置外部线条
            var outerLine = OuterLine;

            Canvas container = new Canvas();
            // The low ZIndex keeps the outer line behind siblings with a higher ZIndex.
            container.ZIndex = -100;
            container.HorizontalAlignment = HorizontalAlignment.Left;
            container.VerticalAlignment = VerticalAlignment.Top;
            container.Children.Add(outerLine);
            (ParentCanvas.Parent as Panel).Children.Add(container);
        }

        public Canvas ParentCanvas { get; set; }
        public EditPointRule EditPointRule { get; protected set; }

        private EditPointDragMoveHelper _dragMoveHelper;
        Point _oldPosition;
        private void _dragMoveHelper_DragMoveStart(object sender, EventArgs e)
        {
            // Snapshot taken on the first move of a drag, since DragMoveStart is raised then.
            _oldPosition = this.Position;
        }


        private void _dragMoveHelper_DragMoveEnd(object sender, EventArgs e)
        {
            var newPosition = this.Position;
            if(_oldPosition==newPosition)
            {
                return;
            }

            if(this.DataContext is DocumentElementViewModel elementViewModel)
            {
                elementViewModel.OnPropertyChanged();
            }
        }

        protected virtual void OnIsSelectedChanged()
        {
        }

        protected virtual void OnPositionChanged()
        {
            Canvas.SetLeft(this, Position.X - Radius);
            Canvas.SetTop(this, Position.Y - Radius);
            if (EditPointRule.IsOutOfBounts(Position))
            {
                var startPoint = OuterLine.StartPoint = EditPointRule.GetOuterLineStartPoint(Position);
                OuterLine.StartPoint = new Point(startPoint.X, startPoint.Y);
                OuterLine.EndPoint = new Point(Position.X, Position.Y);
                OuterLine.IsVisible = true;
            }
            else
            {
                // Hides the line only if it exists, instead of creating it just to hide it.
                if (_outerLine != null)
                {
                    _outerLine.IsVisible = false;
                }
            }
        }
        Line _outerLine;
        /// <summary>
        /// Created lazily and hidden; EditPointsPanel looks at its Parent to remove the guide
        /// canvas.
        /// </summary>
        public Line OuterLine
        {
            get
            {
                if (_outerLine == null)
                {
                    _outerLine = new Line();
                    _outerLine.IsVisible = false;
                }
                return _outerLine;
            }
        }
        public bool IsSelected
        {
            get => GetValue<bool>(IsSelectedProperty);
            set
            {
                SetCurrentValue<bool>(IsSelectedProperty, value);
                OnIsSelectedChanged();
            }
        }

        public Point Position
        {
            get => GetValue<Point>(PositionProperty);
            set
            {
                SetCurrentValue<Point>(PositionProperty, value);
                OnPositionChanged();
            }
        }

        protected Geometry DefiningGeometry => rectangleGeometry;

        protected override Avalonia.Media.Geometry CreateDefiningGeometry()
        {
            PathGeometry pathGeometry = new PathGeometry();
            var pathFigure = new PathFigure
            {
                StartPoint = new Point(20, 10),
                IsClosed = true
            };
            pathGeometry.Figures.Add(pathFigure);
            return DefiningGeometry;
        }
    }
}
