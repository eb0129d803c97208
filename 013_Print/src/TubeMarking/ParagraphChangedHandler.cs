/*
 * Callback that receives the index of a paragraph that changed.
 */
namespace Print.TubeMarking
{
    public delegate void ParagraphChangedHandler(int paragraphIndex);
}
