/*
 * Base rule that maps a mouse position to an edit handle position for one element view model and a
 * named property. The default returns the mouse point unchanged, and subclasses override
 * GetEditPoint to constrain it. IsOutOfBounts and GetOuterLineStartPoint test and project points
 * against the element's Width and Height.
 */
using Avalonia;
namespace Norlenex.Document.Views.EditPointRules;
public class EditPointRule{
    public EditPointRule(ViewModels.DocumentElementViewModel elementViewModel,string property) {
        this.Property = property;
        this.ElementVM = elementViewModel;
    }
    public virtual ViewModels.DocumentElementViewModel ElementVM {
        get;
        protected set;
    }
    public string Property {
        get;
        protected set;
    }
    public virtual Point GetEditPoint(Point mousePoint) {
        return mousePoint;
    }

    /// <summary>
    /// True when the point lies outside 0..Width by 0..Height; points on an edge count as inside.
    /// </summary>
    public bool IsOutOfBounts(Point editPoint) {
        return
            editPoint.X < 0
            || editPoint.Y < 0
            || editPoint.X > this.ElementVM.Width
            || editPoint.Y > this.ElementVM.Height;
    }

    /// <summary>
    /// 获取该控制点外层控制线的起始点
    /// </summary>
    /// <param name="editPoint"></param>
    /// <returns></returns>
    public virtual Point GetOuterLineStartPoint(Point editPoint) {
        // X is tested before Y, so with Width 100 the point (150, -10) returns (100, -10); a point
        // inside returns (0, 0).
        if (editPoint.X < 0) {
            return new Point(0, editPoint.Y);
        }
        if (editPoint.X > this.ElementVM.Width) {
            return new Point(this.ElementVM.Width, editPoint.Y);
        }
        if (editPoint.Y < 0) {
            return new Point(editPoint.X, 0);
        }
        if (editPoint.Y > this.ElementVM.Height) {
            return new Point(editPoint.X, this.ElementVM.Height);
        }
        return new Point(0, 0);
    }
}
