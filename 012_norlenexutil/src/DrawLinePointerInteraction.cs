/*
 * Starts a line insert only on a left-button press when no insert has begun.
 */
namespace norlenex.Util;

public static class DrawLinePointerInteraction
{
    public static bool ShouldBeginInsert(bool isLeftButtonPressed, bool alreadyStarted)
        => isLeftButtonPressed && !alreadyStarted;
}
