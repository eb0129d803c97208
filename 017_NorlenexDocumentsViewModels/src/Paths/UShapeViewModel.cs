/*
 * Draws a U as one closed outline with two arms mirrored about the vertical center. The arm width
 * comes from the first handle on the top edge, and the depth of the notch between the arms comes
 * from the second handle on the center line. The edit rules are inherited from the base class.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Documents.ViewModels.Paths
{
    /// <summary>
    /// 表示U型的<see cref="PathViewModel"/>
    /// </summary>
    public class UShapeViewModel : PathWithTwoEditPointViewModel
    {
        /// <summary>
        /// 初始化<see cref="UShapeViewModel"/>的新实例
        /// </summary>
        public UShapeViewModel(UShapeElement element, DocumentViewModel parent)
            : base(element, parent)
        {
        }

        #region ViewModel

        /// <summary>
        /// 获取实际使用的编辑点1所在比例（X轴百分比）
        /// </summary>
        public override double ActualEditPoint1Percent
        {
            get
            {
                // Kept between 0.01 and 0.5 of the width; at 0.5 the arms meet at the center and
                // the notch has no width.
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

        /// <summary>
        /// 获取实际使用的编辑点2所在比例
        /// </summary>
        public override double ActualEditPoint2Percent
        {
            get
            {
                // Notch depth as a fraction of Height, kept between 0 and 0.99 so the base below
                // the notch keeps some height.
                if (Model.EditPoint2Percent < 0)
                {
                    return 0;
                }
                else if (Model.EditPoint2Percent > 0.99)
                {
                    return 0.99;
                }
                else
                {
                    return Model.EditPoint2Percent;
                }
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
            // Ignored, as in the base class, so the arm width changes only through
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
                // Pinned to the horizontal center; only its height follows the fraction.
                return new Point(Width / 2, ActualEditPoint2Percent * Height);
            }
            set
            {
                if (EditPoint2 != value)
                {
                    // Stores Y over ActualHeight, so Y 60 on an ActualHeight of 80 saves 0.75.
                    Model.EditPoint2Percent = value.Y / ActualHeight;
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

            // Worked example with Width 100, Height 80 and fractions 0.2 and 0.75: EditPoint1 is
            // (20, 0) and EditPoint2 is (50, 60). The outline runs (0,0), (20,0), (20,60),
            // (80,60), (80,0), (100,0), (100,80), (0,80) and closes up the left side.
            PathFigure figure = new PathFigure { IsClosed = true, StartPoint = new Point(0, 0) };
            figure.Segments.Add(new LineSegment { Point = EditPoint1 });
            figure.Segments.Add(new LineSegment { Point = new Point(EditPoint1.X, EditPoint2.Y) });
            figure.Segments.Add(new LineSegment { Point = new Point(Width - EditPoint1.X, EditPoint2.Y) });
            figure.Segments.Add(new LineSegment { Point = new Point(Width - EditPoint1.X, 0) });
            figure.Segments.Add(new LineSegment { Point = new Point(Width, 0) });
            figure.Segments.Add(new LineSegment { Point = new Point(Width, Height) });
            figure.Segments.Add(new LineSegment { Point = new Point(0, Height) });
            result.Figures.Add(figure);
            return result;
        }

        /// <summary>
        /// 获取当前模式下此元素的预览图标
        /// </summary>
        /// <returns></returns>
        public override Cursor GetCursor()
        {
            // Loads the cursor image registered under the name UShape.
            return CursorFactory.GetImageCursor("UShape");
        }

        #endregion //ViewModel

    }
}
