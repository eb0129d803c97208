/*
 * Callback signature passing the index of the changed paragraph.
 */
namespace norlenex.Print.TubeMarking
{
    public delegate void ParagraphChangedHandler(int paragraphIndex);
}
