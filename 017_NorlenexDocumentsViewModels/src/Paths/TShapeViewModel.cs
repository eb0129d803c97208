/*
 * Draws a T from two handles. The first handle sits on the left edge and sets the bar height. The
 * second sits on the bottom edge and sets the stem's left side, which is mirrored about the
 * vertical center line. Both handles can be dragged, and this class replaces the base edit rules
 * with left-edge and bottom-edge rules.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Norlenex.Documents.Elements.Paths;
using Norlenex.Documents.ViewModels.EditPointRules;

namespace Norlenex.Documents.ViewModels.Paths
{
    /// <summary>
    /// 表示T型的<see cref="PathViewModel"/>
    /// </summary>
    public class TShapeViewModel : PathWithTwoEditPointViewModel
    {
        /// <summary>
        /// 初始化<see cref="TShapeViewModel"/>的新实例
        /// </summary>
        public TShapeViewModel(TShapeElement element, DocumentViewModel parent)
            : base(element, parent)
        {
        }

        #region ViewModel

        /// <summary>
        /// 获取或设置第1个编辑点的位置
        /// </summary>
        public override Point EditPoint1
        {
            get
            {
                // Left-edge point at the fraction of Height that the base clamps to 0.01 to 0.99.
                return new Point(0, ActualEditPoint1Percent * Height);
            }
            set
            {
                if (EditPoint1 != value)
                {
                    // Stores Y over ActualHeight, so a drag to Y 30 on an ActualHeight of 120
                    // saves 0.25.
                    Model.EditPoint1Percent = value.Y / ActualHeight;
                    this.OnPropertyChanged(() => EditPoint1);
                    this.OnPropertyChanged(() => Geometry);
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 获取实际使用的编辑点2所在比例
        /// </summary>
        public override double ActualEditPoint2Percent
        {
            get
            {
                // Capped at 0.49 so the stem's left edge stays left of the center and its mirrored
                // right edge at Width - x stays right of it, leaving the stem at least 2% of the
                // width wide. Negative fractions are used as 0.
                if (Model.EditPoint2Percent > 0.49)
                {
                    return 0.49;
                }
                if (Model.EditPoint2Percent < 0)
                {
                    return 0;
                }

                return Model.EditPoint2Percent;
            }
        }

        /// <summary>
        /// 获取或设置第2个编辑点的位置
        /// </summary>
        public override Point EditPoint2
        {
            get
            {
                return new Point(Width * ActualEditPoint2Percent, Height);
            }
            set
            {
                if (EditPoint2 != value)
                {
                    // Stores X over ActualWidth as the stem's left edge, expressed as a fraction
                    // of the width.
                    Model.EditPoint2Percent = value.X / ActualWidth;
                    this.OnPropertyChanged(() => EditPoint2);
                    this.OnPropertyChanged(() => Geometry);
                }
                OnPropertyChanged();
            }
        }

        protected override List<EditPointRule> GetEditPointRules()
        {
            // A left-edge rule for the bar handle and a bottom-edge rule for the stem handle, in
            // place of the base rules.
            return new List<EditPointRule>()
            {
                new LeftEditPointRule(this, "EditPoint1"),
                new BottomEditPointRule(this, "EditPoint2"),
            };
        }

        /// <summary>
        /// 获取<see cref="Norlenex.Documents.ViewModels.Paths.PathWithTwoEditPointViewModel"/>所绘制的路径
        /// </summary>
        /// <returns>表示图形的<see cref="Geometry"/>.</returns>
        protected override Geometry GetGeometry()
        {
            // Worked example with Width 100, Height 80 and fractions 0.25 and 0.4: EditPoint1 is
            // (0, 20) and EditPoint2 is (40, 80). The outline runs (0,0), (0,20), (40,20),
            // (40,80), (60,80), (60,20), (100,20), (100,0) and closes along the top.
            PathGeometry result = new PathGeometry();

            PathFigure figure = new PathFigure { IsClosed = true, StartPoint = new Point(0, 0) };
            figure.Segments.Add(new LineSegment { Point = EditPoint1 });
            figure.Segments.Add(new LineSegment { Point = new Point(EditPoint2.X, EditPoint1.Y) });
            figure.Segments.Add(new LineSegment { Point = EditPoint2 });
            figure.Segments.Add(new LineSegment { Point = new Point(Width - EditPoint2.X, EditPoint2.Y) });
            figure.Segments.Add(new LineSegment { Point = new Point(Width - EditPoint2.X, EditPoint1.Y) });
            figure.Segments.Add(new LineSegment { Point = new Point(Width, EditPoint1.Y) });
            figure.Segments.Add(new LineSegment { Point = new Point(Width, 0) });
            result.Figures.Add(figure);
            return result;
        }

        /// <summary>
        /// 获取当前模式下此元素的预览图标
        /// </summary>
        /// <returns></returns>
        public override Cursor GetCursor()
        {
            return CursorFactory.GetImageCursor("TShape");
        }

        #endregion //ViewModel

    }
}
