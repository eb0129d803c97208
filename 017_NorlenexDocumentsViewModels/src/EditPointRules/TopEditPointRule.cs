/*
 * Keeps the edit point on the top edge, optionally letting it move beyond the element's sides.
 */
using System.Windows;

namespace Norlenex.Documents.ViewModels.EditPointRules
{
    public class TopEditPointRule : EditPointRule
    {
        #region Overrides of EditPointRule

        /// <param name="property">关联属性</param>
        public TopEditPointRule(DocumentElementViewModel elementViewModel, string property) : base(elementViewModel, property)
        {
        }

        /// <summary>
        /// With CanOutOfBounds, x is clamped to [-Width, 2·Width]; otherwise to [0, Width]. y is
        /// always 0. For example, with width 100, mouse x 250 gives 200 or 100.
        /// </summary>
        public override Point GetEditPoint(Point mousePoint)
        {
            if (CanOutOfBounds)
            {
                var x = mousePoint.X;
                if (x > 2 * ElementVM.Width)
                {
                    x = 2 * ElementVM.Width;
                }
                if (x < -ElementVM.Width)
                {
                    x = -ElementVM.Width;
                }
                return new Point(x,0);
            }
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
                return new Point(x, 0);
            }
        }

        /// <summary>
        /// Chooses which clamping range GetEditPoint uses; it is false unless set.
        /// </summary>
        public bool CanOutOfBounds { get; set; }

        #endregion
    }
}
