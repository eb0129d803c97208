/*
 * Keeps a handle on the element's bottom edge: Y is fixed at Height, and X follows the mouse
 * clamped to 0..Width.
 */
using Avalonia;
namespace Norlenex.Document.Views.EditPointRules;
public class BottomEditPointRule : EditPointRule {
    public BottomEditPointRule(ViewModels.DocumentElementViewModel elementViewModel, string property) : base(elementViewModel, property) {

    }

    public override Point GetEditPoint(Point mousePoint) {
        var x = mousePoint.X;
        // Uses Width and Height, not the Actual sizes; with Width 100, mouse X 130 gives (100,
        // Height).
        if (x > this.ElementVM.Width) {
            x = this.ElementVM.Width;
        }
        if (x < 0) {
            x = 0;
        }
        double y = this.ElementVM.Height;
        return new Point(x, y);
    }
}
