/*
 * Mirror of the left trapezoid rule, for the handle that must stay at or to the right of
 * EditPoint1. It is pinned to Y = 0 and clamped by Width or, with CanOutOfBounds, by 0..2*Width.
 */
using Avalonia;
using Norlenex.Document.Views.ViewModels.Paths;
namespace Norlenex.Document.Views.EditPointRules;
public class TrapezoidRightEditPointRule : EditPointRule {
    public TrapezoidRightEditPointRule(TrapezoidViewModel elementViewModel, string property) : base(elementViewModel, property) {
        this.Trapezoid = elementViewModel;
    }

    public TrapezoidViewModel Trapezoid {
        get;
        protected set;
    }

    public override Point GetEditPoint(Point mousePoint) {
        if (this.CanOutOfBounds) {
            var x = mousePoint.X;
            if (x < 0) {
                x = 0;
            }
            if (x > 2 * this.ElementVM.Width) {
                x = 2 * this.ElementVM.Width;
            }
            // Applied after the 0..2*Width clamp, so when EditPoint1.X is above 2*Width the handle
            // sits at EditPoint1.X.
            if (x < this.Trapezoid.EditPoint1.X) {
                x = this.Trapezoid.EditPoint1.X;
            }
            // When EditPoint1 lies left of the element, the span x - EditPoint1.X is capped at
            // 2*Width. With Width 100, EditPoint1.X -50 and mouse 180, the span is 230, so X
            // becomes 150.
            if (x > this.Trapezoid.Width && this.Trapezoid.EditPoint1.X < 0 && x - this.Trapezoid.Width - this.Trapezoid.EditPoint1.X > this.Trapezoid.Width) {
                x = this.Trapezoid.Width + (this.Trapezoid.Width + this.Trapezoid.EditPoint1.X);
            }
            return new Point(x, 0);
        } else {
            var x = mousePoint.X;
            if (x > this.ElementVM.Width) {
                x = this.ElementVM.Width;
            }
            // Runs after the Width cap, so EditPoint1.X wins if it exceeds Width; no lower clamp
            // to 0 applies in this branch.
            if (x < this.Trapezoid.EditPoint1.X) {
                x = this.Trapezoid.EditPoint1.X;
            }
            var y = 0;
            return new Point(x, y);
        }
    }
    public bool CanOutOfBounds {
        get; set;
    }
}
