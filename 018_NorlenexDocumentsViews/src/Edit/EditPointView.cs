/*
 * Draws a draggable 12-unit square handle on a Canvas, centred on a Position that is two-way bound
 * to the view-model property named by its EditPointRule. An EditPointDragMoveHelper moves the
 * handle. The drag start records the old position, and the drag end notifies the
 * DocumentElementViewModel only if the position changed. Each Position change repositions the
 * handle and, when the rule reports the point out of bounds, shows a guide line from the rule's
 * start point to the handle. That line lives in its own canvas, added behind its siblings in the
 * parent canvas's parent panel when the view first loads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

using Norlenex.Documents.ViewModels;
using Norlenex.Documents.ViewModels.EditPointRules;

namespace Norlenex.Documents.Views.Edit
{
    /// <summary>
    /// 编辑点的控件
    /// </summary>
    public class EditPointView : Shape
    {
        #region 常量、字段
        //  注意：Left、Top、Width、Height属性不支持样式的修改、样式修改将导致错误
        const double Radius = 6;

        private Point _oldPosition;

        /// <summary>
        /// 辅助绘制的线条
        /// </summary>
        Line _outerLine = null;

        /// <summary>
        /// 拖动功能支持类
        /// </summary>
        EditPointDragMoveHelper _dragMoveHelper;

        /// <summary>
        /// Every instance shares both geometries, so they are frozen, which makes them read-only
        /// and usable across threads. The centre at (Radius, Radius) keeps the circle inside the 12
        /// by 12 box.
        /// </summary>
        static EditPointView()
        {
            ellipseGeometry = new EllipseGeometry()
            {
                Center = new Point(Radius, Radius),//与Stroke 属性相结合，可以使椭圆与矩形几何图形不会超出绘图图面的边界
                RadiusX = Radius, RadiusY = Radius
            };
            //  矩形几何图形
            rectangleGeometry = new RectangleGeometry(new Rect(0, 0,
                2 * Radius, 2 * Radius));
            ellipseGeometry.Freeze();
            rectangleGeometry.Freeze();
        }
        #endregion


        #region 依赖属性

        /// <summary>
        /// 圆形
        /// </summary>
        private static readonly EllipseGeometry ellipseGeometry;

        private static readonly RectangleGeometry rectangleGeometry;

        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register("Position", typeof(Point), typeof(EditPointView),
            new PropertyMetadata(default(Point), OnPositionChanged));

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(Boolean), typeof(EditPointView), new PropertyMetadata(false, OnIsSelectedChanged));

        #endregion

        public EditPointView(Canvas parent, EditPointRule editPointRule)
        {
            this.ParentCanvas = parent;

            // The size matches the 2 * Radius geometry, which the Radius offsets in
            // OnPositionChanged rely on to centre the handle.
            this.Width = Radius * 2;
            this.Height = Radius * 2;
            //  点拖动规则
            this.EditPointRule = editPointRule;
            //  拖动处理器
            _dragMoveHelper = new EditPointDragMoveHelper(this, this.EditPointRule);

            _dragMoveHelper.DragMoveStart += _dragMoveHelper_DragMoveStart;

            _dragMoveHelper.DragMoveEnd += _dragMoveHelper_DragMoveEnd;

            // TwoWay lets drag moves, which set Position through SetCurrentValue, flow back to the
            // view-model property named by the rule. The binding source is the inherited
            // DataContext.
            this.SetBinding(PositionProperty, new Binding(editPointRule.Property) { Mode= BindingMode.TwoWay });

            this.Loaded += this.EditPointView_Loaded;
        }

        private void EditPointView_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first keeps a later reload from adding a second guide canvas.
            this.Loaded -= this.EditPointView_Loaded;

            this.OnPositionChanged();

            //  需要保证OuturLine辅助线是第一个子元素
            Line line = this.OuterLine;
            Canvas pCon = new Canvas();
            // A z-index of -100 draws the guide canvas behind siblings left at the default z-index
            // of zero.
            Canvas.SetZIndex(pCon, -100);

            pCon.HorizontalAlignment = HorizontalAlignment.Left;
            pCon.VerticalAlignment = VerticalAlignment.Top;
            pCon.Children.Add(line);
            // The guide goes into the parent canvas's parent panel rather than the canvas itself,
            // and EditPointsPanel removes it from there when it rebuilds its points.
            var parent = this.ParentCanvas.Parent as Panel;
            parent.Children.Add(pCon);
        }

        #region 父画布

        public Canvas ParentCanvas
        {
            get;
            set;
        }

        #endregion

        #region 编辑点对应的属性

        /// <summary>
        /// 编辑点对应的属性
        /// </summary>
        public EditPointRule EditPointRule
        {
            get;
            protected set;
        }

        #endregion

        private void _dragMoveHelper_DragMoveStart(object sender, EventArgs e)
        {
            this._oldPosition = this.Position;
        }

        private void _dragMoveHelper_DragMoveEnd(object sender, EventArgs e)
        {
            Point p = this.Position;
            // Comparing with the position captured at drag start skips the notification for drags
            // that end where they began.
            if(_oldPosition!=p)
            {
                DocumentElementViewModel svm = this.DataContext as DocumentElementViewModel;
                if (svm != null)
                {
                    svm.OnPropertyChanged();
                }
            }
        }

        #region 事件函数

        private static void OnIsSelectedChanged(object sender,
            DependencyPropertyChangedEventArgs args)
        {
            (sender as EditPointView).OnIsSelectedChanged();
        }


        /// <summary>
        /// 依赖属性Position发生变化之后进行调用
        /// </summary>
        private static void OnPositionChanged(object sender,
            DependencyPropertyChangedEventArgs args)
        {
            (sender as EditPointView).OnPositionChanged();
        }

        protected virtual void OnIsSelectedChanged()
        {

        }

        /// <summary>
        /// The handle is shifted by Radius so its centre sits on Position. For a Position of (50,
        /// 30), the left edge goes to 44 and the top to 24.
        /// </summary>
        protected virtual void OnPositionChanged()
        {
            //  根据Position坐标值重新定位------由于面板不支持子控件的定位属性,所以必须自己定位
            Canvas.SetLeft(this, this.Position.X - Radius);
            Canvas.SetTop(this, this.Position.Y - Radius);
            //  修正外界线条
            if (this.EditPointRule.IsOutOfBounts(this.Position))
            {
                // The line runs from the rule's start point to the handle's centre, both given in
                // the same coordinates as Position.
                Point startPoint = this.EditPointRule.GetOuterLineStartPoint(this.Position);
                this.OuterLine.X1 = startPoint.X;
                this.OuterLine.Y1 = startPoint.Y;
                this.OuterLine.X2 = this.Position.X;
                this.OuterLine.Y2 = this.Position.Y;
                //  可视
                this.OuterLine.Visibility = Visibility.Visible;
            }
            else
            {
                // The null check avoids creating the line just to hide it.
                if (this._outerLine != null)
                {
                    _outerLine.Visibility = Visibility.Collapsed;
                }
            }
        }

        #endregion

        #region 外界线条

        /// <summary>
        /// 点外界线条
        /// </summary>
        public Line OuterLine
        {
            get
            {
                if (this._outerLine == null)
                {
                    _outerLine = new Line();
                    _outerLine.Visibility = Visibility.Collapsed;
                }

                return this._outerLine;
            }
        }

        #endregion

        #region 属性说明

        #region 依赖属性Position

        public Boolean IsSelected
        {
            set
            {
                this.SetCurrentValue(IsSelectedProperty, value);
            }
            get
            {
                return (Boolean)GetValue(IsSelectedProperty);
            }
        }

        /// <summary>
        /// 相对于父画布的坐标，实际坐标即开启拖动功能需要保存的时候返回的坐标值
        /// </summary>
        public Point Position
        {
            set
            {
                this.SetCurrentValue(PositionProperty, value);
            }
            get
            {
                return (Point)GetValue(PositionProperty);
            }
        }

        #endregion

        #endregion

        #region 重写父类
        protected override Geometry DefiningGeometry
        {
            get
            {
                return rectangleGeometry;
            }
        }

        /// <summary>
        /// Returning null turns off clipping to the layout slot, so stroke drawn beyond the 12-unit
        /// box stays visible.
        /// </summary>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            return null;
        }
        #endregion
    }
}
