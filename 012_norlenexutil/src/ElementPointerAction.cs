namespace norlenex.Util;

/// <summary>
/// What a pointer press on a selected element does (see ElementEditPointerInteraction).
/// </summary>
public enum ElementPointerAction
{
    None,
    BeginDragMove,
    EnterEditMode,
    ExitTextEdit,
    BlockDragMove
}
