/*
 * The outline shapes a document can take; Rect is the enum's default value.
 */
namespace Norlenex.Documents
{
    public enum DocumentShape
    {
        Rect,
        RoundRect,
        Ellipse,
        Circle,
    }
}
