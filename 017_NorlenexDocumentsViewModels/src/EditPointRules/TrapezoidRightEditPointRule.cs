/*
 * Rules for the two top vertices of a trapezoid, each keeping its vertex at y=0. The right rule is
 * bounded below by EditPoint1.X, and the left rule above by EditPoint2.X. Trapezoid and ElementVM
 * refer to the same object passed to the constructor.
 */
using System.Windows;
using Norlenex.Documents.ViewModels.Paths;

namespace Norlenex.Documents.ViewModels.EditPointRules
{
    public class TrapezoidRightEditPointRule : EditPointRule
    {
        #region Overrides of EditPointRule

        /// <param name="property">关联属性</param>
        public TrapezoidRightEditPointRule(TrapezoidViewModel elementViewModel, string property) : base(elementViewModel,property)
        {
            Trapezoid = elementViewModel;
        }

        public TrapezoidViewModel Trapezoid { get; protected set; }
        /// <summary>
        /// With CanOutOfBounds, x is clamped to [0, 2·Width] and kept at or right of EditPoint1.X.
        /// If EditPoint1.X is negative, the span from it to x is capped at 2·Width. For example,
        /// with width 100, EditPoint1.X −30 and mouse 190, newX is 90, the span is 120 &gt; 100,
        /// and x becomes 170.
        /// </summary>
        public override Point GetEditPoint(Point mousePoint)
        {
            if (CanOutOfBounds)
            {
                var x = mousePoint.X;
                if (x < 0)
                {
                    x = 0;
                }
                if (x > 2*ElementVM.Width)
                {
                    x = 2*ElementVM.Width;
                }
                if (x < Trapezoid.EditPoint1.X)
                {
                    x = Trapezoid.EditPoint1.X;
                }
                if (x > Trapezoid.Width)
                {
                    if (Trapezoid.EditPoint1.X < 0) //如果向外扩展
                    {
                        var newX = x - Trapezoid.Width; //新的坐标距离最右边的点
                        if (newX - Trapezoid.EditPoint1.X > Trapezoid.Width)
                        {
                            x = Trapezoid.Width + (Trapezoid.Width + Trapezoid.EditPoint1.X);
                        }
                    }
                }
                return new Point(x,0);
            }
            {
                // Without out-of-bounds, x is capped at Width and then floored at EditPoint1.X.
                // The floor is applied last, so it wins when EditPoint1.X exceeds Width.
                var x = mousePoint.X;
                if (x > ElementVM.Width)
                {
                    x = ElementVM.Width;
                    
                }
                if (x < Trapezoid.EditPoint1.X)
                {
                    x = Trapezoid.EditPoint1.X;
                }
                return new Point(x, 0);
            }
            
        }

        public bool CanOutOfBounds { get; set; }

        #endregion
    }
    public class TrapezoidLeftEditPointRule : EditPointRule
    {
        #region Overrides of EditPointRule

        /// <param name="property">关联属性</param>
        public TrapezoidLeftEditPointRule(TrapezoidViewModel elementViewModel, string property) : base(elementViewModel, property)
        {
            Trapezoid = elementViewModel;
        }

        public TrapezoidViewModel Trapezoid { get; protected set; }
        /// <summary>
        /// With CanOutOfBounds, x is capped at 2·EditPoint2.X and floored at −Width. If x is
        /// negative while EditPoint2.X exceeds Width, the span up to EditPoint2.X is capped at
        /// 2·Width. For example, with width 100, EditPoint2.X 130 and mouse −90, the span is 220
        /// &gt; 200, so x becomes −70.
        /// </summary>
        public override Point GetEditPoint(Point mousePoint)
        {
            if (CanOutOfBounds)
            {
                var x = mousePoint.X;
                if (x > 2 * Trapezoid.EditPoint2.X)
                {
                    x = 2 * Trapezoid.EditPoint2.X;
                }
                if (x < -ElementVM.Width)
                {
                    x = -ElementVM.Width;
                }
                if (x<0)//如果向外扩展
                {
                    if (Trapezoid.EditPoint2.X > Trapezoid.Width)
                    {
                        if (Trapezoid.EditPoint2.X - x > Trapezoid.Width*2) //如果超出了平行四边形宽度的2倍，则x = -(2*平行四边形 - 顶点2X坐标)
                        {
                            x = -(2*Trapezoid.Width - Trapezoid.EditPoint2.X);
                        }
                    }
                }
                return new Point(x, 0);
            }
            {
                // Otherwise x stays within [0, EditPoint2.X], with the 0 floor applied last.
                var x = mousePoint.X;
                if (x > Trapezoid.EditPoint2.X)
                {
                    x = Trapezoid.EditPoint2.X;
                }
                if (x < 0)
                {
                    x = 0;
                }
                return new Point(x,0);
            }
        }

        public bool CanOutOfBounds { get; set; }

        #endregion
    }
}
