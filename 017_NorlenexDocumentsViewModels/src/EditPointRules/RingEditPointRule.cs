/*
 * Constrains a ring's edit point to a horizontal track across the left half of the element's
 * actual width.
 */
using System.Windows;
using Norlenex.Documents.ViewModels.Paths;
using Utils;

namespace Norlenex.Documents.ViewModels.EditPointRules
{
    public class RingEditPointRule : EditPointRule
    {
        #region Overrides of EditPointRule

        /// <param name="property">关联属性</param>
        public RingEditPointRule(DocumentElementViewModel elementViewModel, string property) : base(elementViewModel, property)
        {
        }

        /// <summary>
        /// Left places the point at mid-height; any other position places it on the top edge.
        /// </summary>
        public RingEditPointPosition Position { get; set; }
        /// <summary>
        /// Clamps x to [0, ActualWidth/2] in both branches. For example, at 200×100 a mouse at
        /// (130,7) gives (100,50) with Left and (100,0) otherwise.
        /// </summary>
        public override Point GetEditPoint(Point mousePoint)
        {
            if (Position==RingEditPointPosition.Left)
            {
                var y = ElementVM.ActualHeight/2;
                var x = mousePoint.X;
                if (x<0)
                {
                    x = 0;
                }
                if (x>ElementVM.ActualWidth/2)
                {
                    x = ElementVM.ActualWidth/2;
                }
                return new Point(x,y);
            }
            else
            {
                var y = 0;
                var x = mousePoint.X;
                if (x < 0)
                {
                    x = 0;
                }
                if (x > ElementVM.ActualWidth / 2)
                {
                    x = ElementVM.ActualWidth / 2;
                }
                return new Point(x, y);
            }
        }

        #endregion
    }
}
