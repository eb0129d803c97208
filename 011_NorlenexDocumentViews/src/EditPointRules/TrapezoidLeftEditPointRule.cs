/*
 * Limits the top-left handle of a trapezoid along Y = 0 relative to the other top handle,
 * EditPoint2. That handle is read from the same view model, kept typed as Trapezoid.
 */
using Avalonia;
using Norlenex.Document.Views.ViewModels.Paths;
namespace Norlenex.Document.Views.EditPointRules;
public class TrapezoidLeftEditPointRule : EditPointRule {
    public TrapezoidLeftEditPointRule(TrapezoidViewModel elementViewModel, string property) : base(elementViewModel, property) {
        this.Trapezoid = elementViewModel;
    }

    public TrapezoidViewModel Trapezoid {
        get;
        protected set;
    }

    public override Point GetEditPoint(Point mousePoint) {
        if (this.CanOutOfBounds) {
            double x = mousePoint.X;
            // Out of bounds, X may run from -Width up to twice EditPoint2.X.
            if (x > 2 * this.Trapezoid.EditPoint2.X) {
                x = 2 * this.Trapezoid.EditPoint2.X;
            }
            if (x < -this.ElementVM.Width) {
                x = -this.ElementVM.Width;
            }
            // When EditPoint2 lies past the right edge, the two handles stay at most 2*Width
            // apart. With Width 100, EditPoint2.X 150 and mouse -80, the gap is 230, so X becomes
            // -50.
            if (x < 0 && this.Trapezoid.EditPoint2.X > this.Trapezoid.Width && this.Trapezoid.EditPoint2.X - x > this.Trapezoid.Width * 2) {
                x = -(this.Trapezoid.Width * 2 - this.Trapezoid.EditPoint2.X);
            }
            return new Point(x, 0);
        } else {
            double x = mousePoint.X;
            // In bounds, the handle can pass neither EditPoint2 nor the left edge.
            if (x > this.Trapezoid.EditPoint2.X) {
                x = this.Trapezoid.EditPoint2.X;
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
