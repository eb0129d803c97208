/*
 * Pins a handle to the top edge (Y = 0), with X taken from the mouse. X is clamped to the
 * element's width or, when CanOutOfBounds is set, to a band one width past each side. The file
 * also declares the position enum used by RingEditPointRule.
 */
using Avalonia;
namespace Norlenex.Document.Views.EditPointRules;
public class TopEditPointRule : EditPointRule {

    public TopEditPointRule(ViewModels.DocumentElementViewModel elementViewModel, string property) : base(elementViewModel, property) {
    }

    public override Point GetEditPoint(Point mousePoint) {
        if (this.CanOutOfBounds) {
            var x = mousePoint.X;
            // With Width 100 the range is -100..200, so mouse X 250 gives (200, 0).
            if (x > 2 * this.ElementVM.Width) {
                x = 2 * this.ElementVM.Width;
            }
            if (x < -this.ElementVM.Width) {
                x = -this.ElementVM.Width;
            }
            double y = 0;
            return new Point(x, y);
        } else {
            var x = mousePoint.X;
            if (x > this.ElementVM.Width) {
                x = this.ElementVM.Width;
            }
            if (x < 0) {
                x = 0;
            }
            double y = 0;
            return new Point(x, y);
        }
    }
    public bool CanOutOfBounds {
        get; set;
    }
}
/// <summary>
/// Left is the default value, so a RingEditPointRule whose Position is never set uses the midline
/// track.
/// </summary>
public enum RingEditPointPosition {
    Left,
    Top
}
