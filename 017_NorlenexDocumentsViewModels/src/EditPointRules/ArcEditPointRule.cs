/*
 * Snaps an edit point onto the ellipse inscribed in the element, using its actual rendered size.
 */
using System.Windows;
using Utils;

namespace Norlenex.Documents.ViewModels.EditPointRules
{
    /// <summary>
    /// 画圆的编辑点，编辑点的坐标是一定是落在圆上的
    /// </summary>
    public class ArcEditPointRule : EditPointRule
    {
        #region Overrides of EditPointRule

        /// <param name="property">关联属性</param>
        public ArcEditPointRule(DocumentElementViewModel elementViewModel, string property) : base(elementViewModel, property)
        {
            
        }

        /// <summary>
        /// Divides y by k = height/width to turn the ellipse into a circle of radius width/2. It
        /// then projects the mouse point onto that circle and scales y back. For example, at 100×50
        /// a mouse at (100,25) gives p=(100,50), v=(50,0) and a result of (100,25).
        /// </summary>
        public override Point GetEditPoint(Point mousePoint)
        {
            var k = ElementVM.ActualHeight/ElementVM.ActualWidth;
            var p =  new Point(mousePoint.X, mousePoint.Y/k);

            var r = ElementVM.ActualWidth/2;

            var center = new Point(r,r); //圆心
            var v = p - center; //向量

            v.Normalize(); //单位化
            v *= r; //向量延长为半径，确保落在圆上

            var endP= center + v;
            return new Point(endP.X,endP.Y*k);
            
        }

        #endregion
    }
}
