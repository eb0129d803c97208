/*
 * Pins a handle to the right edge at X = Width while Y follows the mouse clamped to 0..Height;
 * with Height 80, mouse Y -5 gives (Width, 0).
 */
namespace Norlenex.Document.Views.EditPointRules;
using Avalonia;
using Norlenex.Document.Views.ViewModels;
public class RightEditPointRule : EditPointRule {
    public RightEditPointRule(ViewModels.DocumentElementViewModel elementViewModel, string property) : base(elementViewModel, property) {
    }

    public override Point GetEditPoint(Point mousePoint) {
        var x = this.ElementVM.Width;
        var y = mousePoint.Y;
        if (y > this.ElementVM.Height) {
            y = this.ElementVM.Height;
        }
        if (y < 0) {
            y = 0;
        }
        return new Point(x, y);
    }
}
