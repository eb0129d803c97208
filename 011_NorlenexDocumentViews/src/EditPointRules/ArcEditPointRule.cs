/*
 * Moves a dragged handle onto the ellipse that fits inside the element's actual width and height.
 * It stretches the ellipse into a circle, projects the mouse point onto the circle, then scales
 * the result back.
 */
using Avalonia;
namespace Norlenex.Document.Views.EditPointRules;
public class ArcEditPointRule : EditPointRule {
    public ArcEditPointRule(ViewModels.DocumentElementViewModel elementViewModel, string property) : base(elementViewModel, property) {
    }

    public override Point GetEditPoint(Point mousePoint) {
        // Y is divided by H/W, which turns the ellipse into a circle of diameter ActualWidth
        // centred at (W/2, W/2). With W 200 and H 100, mouse (200,50) becomes (200,100), projects
        // to (200,100) and returns (200,50).
        double pathRatio = this.ElementVM.ActualHeight / this.ElementVM.ActualWidth;
        var mousePoint1 = new Point(mousePoint.X, mousePoint.Y / pathRatio);
        var center = this.ElementVM.ActualWidth / 2;
        var centerPoint = new Point(center, center);
        Vector directionVector = mousePoint1 - centerPoint;
        directionVector = directionVector.Normalize();
        directionVector = directionVector * center;
        var point = centerPoint + directionVector;
        return new Point(point.X, point.Y * pathRatio);
    }
}
