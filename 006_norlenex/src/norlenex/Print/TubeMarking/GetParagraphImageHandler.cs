/*
 * Callback signature that returns the image for a ParagraphInfo.
 */
using norlenex.Util;

namespace norlenex.Print.TubeMarking
{
    public delegate IImage GetParagraphImageHandler(ParagraphInfo paragraphInfo);
}
