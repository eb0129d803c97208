/*
 * Base rule that maps a mouse position to an edit point in element coordinates. It is bound to one
 * element view model and the name of the property it edits. Subclasses replace GetEditPoint, while
 * the bounds helpers here use Width and Height.
 */
using System.Windows;
using Norlenex.Documents.ViewModels.Paths;

namespace Norlenex.Documents.ViewModels.EditPointRules
{
    public class EditPointRule 
    {
        public EditPointRule(DocumentElementViewModel elementViewModel,string property)
        {
            Property = property;
            ElementVM = elementViewModel;
        } 

        public virtual DocumentElementViewModel ElementVM { get; protected set; }

        public string Property { get; protected set; }
        /// <summary>
        /// 返回指定坐标点位置的编辑点(不同的元素可以算法可能不一样)
        /// </summary>
        public virtual Point GetEditPoint(Point mousePoint)
        {
            return mousePoint;
        }
        /// <summary>
        /// 视否在元素之外 （旋转元素：4个点外面；竖直和水平元素：竖直的有2个点在外面；水平的有2个点在外面）
        /// </summary>
        public bool IsOutOfBounts(Point editPoint)
        {
            // Comparisons are strict, so a point lying exactly on an edge counts as inside.
            return editPoint.X < 0 || editPoint.Y < 0 || editPoint.X > ElementVM.Width || editPoint.Y > ElementVM.Height;
        }

        /// <summary>
        /// Projects an outside point onto the first crossed edge, testing left, right, top and
        /// bottom in that order. For example, (-10,20) gives (0,20), but (-10,-5) gives (0,-5). A
        /// point inside the bounds yields (0,0).
        /// </summary>
        public virtual Point GetOuterLineStartPoint(Point editPoint)
        {
            if (editPoint.X < 0)
            {
                return new Point(0, editPoint.Y
                    );
            }
            if (editPoint.X > ElementVM.Width)
            {
                return new Point(ElementVM.Width, editPoint.Y);
            }
            if (editPoint.Y < 0)
            {
                return new Point(editPoint.X, 0);
            }
            if (editPoint.Y > ElementVM.Height)
            {
                return new Point(editPoint.X, ElementVM.Height);
            }
            return new Point(0, 0);
        }
    }
}
