/*
 * Draws a trapezoid from two handles on the top edge whose fractions of the width may run past the
 * box: the first between -0.99 and 0.99, the second up to 1.99. GetGeometry keeps the shape inside
 * the box by turning any overshoot into an inward shift of the matching bottom corner, so dragging
 * past an edge tilts that side the other way. Only the second handle can be set through its point;
 * the first moves only through the model.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Norlenex.Documents.Elements.Paths;
using Norlenex.Documents.ViewModels.EditPointRules;

namespace Norlenex.Documents.ViewModels.Paths
{
    /// <summary>
    /// 表示梯形的<see cref="PathViewModel"/>
    /// </summary>
    public class TrapezoidViewModel : PathWithTwoEditPointViewModel
    {
        /// <summary>
        /// 初始化<see cref="TrapezoidViewModel"/>的新实例
        /// </summary>
        /// <param name="element"></param>
        /// <param name="parent"></param>
        public TrapezoidViewModel(TrapezoidElement element, DocumentViewModel parent)
            : base(element, parent)
        {
        }

        #region ViewModel

        protected override List<EditPointRule> GetEditPointRules()
        {
            // CanOutOfBounds is set on both rules, matching clamps that accept fractions below 0
            // and above 1.
            return new List<EditPointRule>()
            {
                new TrapezoidLeftEditPointRule(this, "EditPoint1") { CanOutOfBounds = true },
                new TrapezoidRightEditPointRule(this,"EditPoint2") { CanOutOfBounds = true },
            };
        }

        /// <summary>
        /// 获取实际使用的编辑点1所在比例（X轴百分比）
        /// </summary>
        public override double ActualEditPoint1Percent
        {
            get
            {
                // A first fraction above the second is pulled back to it, so the handles never
                // cross. For example, stored values of 0.6 and 0.4 both resolve to 0.4, and the
                // top edge shrinks to a point, giving a triangle.
                if (Model.EditPoint1Percent < -0.99)
                {
                    return -0.99;
                }
                if (Model.EditPoint1Percent > Model.EditPoint2Percent
                    || Model.EditPoint1Percent > 0.99)
                {
                    return Math.Min(Model.EditPoint2Percent, 0.99);
                }

                return Model.EditPoint1Percent;
            }
        }
        /// <summary>
        /// 获取实际使用的编辑点2所在比例
        /// </summary>
        public override double ActualEditPoint2Percent
        {
            get
            {
                // Compared against the resolved first fraction before the other bounds, so a
                // second fraction below it takes its value.
                if (Model.EditPoint2Percent < ActualEditPoint1Percent)
                {
                    return ActualEditPoint1Percent;
                }
                if (Model.EditPoint2Percent < 0)
                {
                    return 0D;
                }
                if (Model.EditPoint2Percent > 1.99)
                {
                    return 1.99;
                }
                return Model.EditPoint2Percent;
            }
        }

        /// <summary>
        /// 获取或设置第1个编辑点的位置
        /// </summary>
        public override Point EditPoint1
        {
            get
            {
                return new Point(ActualEditPoint1Percent * Width, 0);
            }
            // Assignments are ignored, so the first handle moves only through
            // Model.EditPoint1Percent.
            set
            {
                //不可能应用，该元素没有设置百分比1
            }
        }

        /// <summary>
        /// 获取或设置第2个编辑点的位置
        /// </summary>
        public override Point EditPoint2
        {
            get
            {
                // Both handles sit on the top edge at y 0.
                return new Point(Width * ActualEditPoint2Percent, 0);
            }
            set
            {
                if (EditPoint2 != value)
                {
                    // Stores X over ActualWidth, so a drag to X 130 on an ActualWidth of 100 saves
                    // 1.3, within the 1.99 cap.
                    Model.EditPoint2Percent = value.X / ActualWidth;
                    this.OnPropertyChanged(() => EditPoint2);
                    this.OnPropertyChanged(() => Geometry);
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 获取<see cref="Norlenex.Documents.ViewModels.Paths.PathWithTwoEditPointViewModel"/>所绘制的路径
        /// </summary>
        /// <returns>表示图形的<see cref="Geometry"/>.</returns>
        protected override Geometry GetGeometry()
        {
            PathGeometry result = new PathGeometry();

            PathFigure figure = new PathFigure();
            figure.IsClosed = true;

            Point ep1 = EditPoint1;
            Point ep2 = EditPoint2;

            // a and b are the top corners; c and d are the bottom corners, which start at the
            // box's lower left and right.
            Point a = ep1;
            Point b = ep2;
            Point c = new Point(0, Height);
            Point d = new Point(Width, Height);
            // Worked example with Width 100: a first fraction of -0.2 gives ep1.X -20, so the
            // top-left corner is held at 0 and the bottom-left corner moves in to 20.
            if (ep1.X < 0)
            {
                a.X = 0;
                c.X = -ep1.X;
            }

            // Likewise, a second fraction of 1.3 gives ep2.X 130, so the top-right corner is held
            // at 100 and the bottom-right corner moves in to 200 - 130 = 70.
            if (ep2.X > Width)
            {
                b.X = Width;
                d.X = Width * 2 - ep2.X;
            }

            // Drawn top-left, top-right, bottom-right, bottom-left, then closed.
            figure.StartPoint = a;
            figure.Segments.Add(new LineSegment { Point = b });
            figure.Segments.Add(new LineSegment { Point = d });
            figure.Segments.Add(new LineSegment { Point = c });

            result.Figures.Add(figure);
            return result;
        }

        /// <summary>
        /// 获取当前模式下此元素的预览图标
        /// </summary>
        /// <returns></returns>
        public override Cursor GetCursor()
        {
            // Loads the cursor image registered under the name Trapezoid.
            return CursorFactory.GetImageCursor("Trapezoid");
        }
        #endregion //ViewModel
    }
}
