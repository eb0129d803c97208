/*
 * Two rules that pin the edit point to a vertical side: the left rule to x=0 and the right rule to
 * x=Width. Each clamps y into [0, Height].
 */
using System.Windows;

namespace Norlenex.Documents.ViewModels.EditPointRules
{
    public class LeftEditPointRule : EditPointRule
    {
        #region Overrides of EditPointRule

        /// <param name="property">关联属性</param>
        public LeftEditPointRule(DocumentElementViewModel elementViewModel, string property) : base(elementViewModel, property)
        {
            
        }

        /// <summary>
        /// For example, with height 50, mouse (30,-8) gives (0,0) and mouse (30,20) gives (0,20).
        /// </summary>
        public override Point GetEditPoint(Point mousePoint)
        {
            var y = mousePoint.Y;
            if (y > ElementVM.Height)
            {
                y = ElementVM.Height;
            }
            if (y < 0)
            {
                y = 0;
            }
            return new Point(0,y);
        }

        #endregion
    }
    public class RightEditPointRule : EditPointRule
    {
        #region Overrides of EditPointRule

        /// <param name="property">关联属性</param>
        public RightEditPointRule(DocumentElementViewModel elementViewModel, string property) : base(elementViewModel, property)
        {
            
        }

        /// <summary>
        /// Uses the same y clamping as the left rule, but x is always Width. For example, at 100×50
        /// a mouse at (5,70) gives (100,50).
        /// </summary>
        public override Point GetEditPoint(Point mousePoint)
        {
            var x = ElementVM.Width;
            var y = mousePoint.Y;
            if (y > ElementVM.Height)
            {
                y = ElementVM.Height;
            }
            if (y < 0)
            {
                y = 0;
            }
            return new Point(x, y);
        }

        #endregion
    }
}
