/*
 * Keeps an edit point on the element's bottom edge.
 */
using System.Windows;

namespace Norlenex.Documents.ViewModels.EditPointRules
{
    public class BottomEditPointRule : EditPointRule
    {
        #region Overrides of EditPointRule

        /// <param name="property">关联属性</param>
        public BottomEditPointRule(DocumentElementViewModel elementViewModel, string property) : base(elementViewModel, property)
        {
        }

        /// <summary>
        /// Fixes y at Height and clamps x to [0, Width]. For example, with width 80, mouse (95,10)
        /// gives (80, Height). This uses Width and Height, not the actual sizes.
        /// </summary>
        public override Point GetEditPoint(Point mousePoint)
        {
            var x = mousePoint.X;
            if (x > ElementVM.Width)
            {
                x = ElementVM.Width;
            }
            if (x < 0)
            {
                x = 0;
            }
            return new Point(x, ElementVM.Height);
        }

        #endregion
    }
}
