/*
 * Pins a handle to the left edge: X is 0, and Y follows the mouse clamped to 0..Height, e.g. mouse
 * Y beyond Height gives (0, Height).
 */
using Avalonia;
namespace Norlenex.Document.Views.EditPointRules;
public class LeftEditPointRule : EditPointRule {

    public LeftEditPointRule(ViewModels.DocumentElementViewModel elementViewModel, string property) : base(elementViewModel, property) {
    }

    public override Point GetEditPoint(Point mousePoint) {
        var y = mousePoint.Y;
        if (y > this.ElementVM.Height) {
            y = this.ElementVM.Height;
        }
        if (y < 0) {
            y = 0;
        }
        double x = 0;
        return new Point(x, y);
    }
}
