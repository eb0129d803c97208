namespace norlenex.Util
{
    /// <summary>
    /// A control that DragMoveHelper tells after each drag step.
    /// </summary>
    public interface IDragMoveTarget
    {
        void OnDragMove();
    }
}
