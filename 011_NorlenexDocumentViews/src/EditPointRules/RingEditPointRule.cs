/*
 * Limits a ring's handle to a horizontal track over the left half of the element. Position picks
 * the track: the vertical midline for Left, the top edge for Top.
 */
using Avalonia;
namespace Norlenex.Document.Views.EditPointRules;
public class RingEditPointRule : EditPointRule {
    public RingEditPointRule(ViewModels.DocumentElementViewModel elementViewModel, string property) : base(elementViewModel, property) {
    }

    /// <summary>
    /// The constructor does not set this, so it stays at Left, the enum's first value, until it is
    /// assigned.
    /// </summary>
    public RingEditPointPosition Position {
        get; set;
    }

    public override Point GetEditPoint(Point mousePoint) {
        if (this.Position == RingEditPointPosition.Left) {
            double y = this.ElementVM.ActualHeight / 2;
            var x = mousePoint.X;
            if (x < 0) {
                x = 0;
            }
            // Both branches clamp X to 0..ActualWidth/2; with ActualWidth 120, mouse X 90 gives X
            // 60.
            if (x > this.ElementVM.ActualWidth / 2) {
                x = this.ElementVM.ActualWidth / 2;
            }
            return new Point(x, y);
        } else {
            var y = 0;
            var x = mousePoint.X;
            if (x < 0) {
                x = 0;
            }
            if (x > this.ElementVM.ActualWidth / 2) {
                x = this.ElementVM.ActualWidth / 2;
            }
            return new Point(x, y);
        }
    }
}
