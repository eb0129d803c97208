/*
 * Passes drag deltas to MoveThumb's UpdatePosition with both signs flipped, so a (5, -3) drag
 * arrives as (-5, 3).
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;

namespace Norlenex.Document.Views.Edit
{
    public class ElementMirrorMoveThumb : MoveThumb
    {
        protected override void UpdatePosition(Control view, double deltaX, double deltaY)
        {
            base.UpdatePosition(view, -deltaX, -deltaY);
        }
    }
}
