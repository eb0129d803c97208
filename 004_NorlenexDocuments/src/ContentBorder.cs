/*
 * A content border is an image element that adds no state of its own.
 */
using Norlenex.Documents.Elements.Image;

namespace Norlenex.Documents
{
    public class ContentBorder : ImageElement
    {
        public ContentBorder()
        { }
    }
}
