/*
 * Horizontal placement of the print area: left, right or centre.
 */
namespace norlenex.Print
{
    public enum PrintPosition
    {
        Left,
        Right,
        Center
    }
}
