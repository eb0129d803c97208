/*
 * Maps pointer presses on a selected element to an action and checks whether two presses hit the
 * same target.
 */
namespace norlenex.Util;

public static class ElementEditPointerInteraction
{
    public static ElementPointerAction ResolveSelectedPress(bool hasEditMode, bool isTable, int clickCount)
    {
        // Example: a double click on a table with edit mode gives None; any single press starts a
        // drag move.
        if (clickCount >= 2)
        {
            return hasEditMode && !isTable
                ? ElementPointerAction.EnterEditMode
                : ElementPointerAction.None;
        }

        return ElementPointerAction.BeginDragMove;
    }

    public static bool WillDoubleTappedFire(object? firstCapturedOrSource, object? secondCapturedOrSource)
        => firstCapturedOrSource is not null
            && ReferenceEquals(firstCapturedOrSource, secondCapturedOrSource);
}
