/*
 * A move thumb that negates both drag offsets before the base update, so a drag of 10 to the right
 * reaches it as -10.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Norlenex.Documents.Views.Edit
{
    public class ElementMirrorMoveThumb : MoveThumb
    {
        protected override void UpdatePosition(FrameworkElement view, double deltaX, double deltaY)
        {
            base.UpdatePosition(view, -deltaX, -deltaY);
        }
    }
}
