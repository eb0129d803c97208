/*
 * Extends PrintTask for tube marking with paragraph tracking. It holds the paragraph being
 * printed, raises ParagraphChanged without blocking, and counts the total labels over all
 * paragraphs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace norlenex.Print.TubeMarking
{
    public class TubeMarkingPrintTask : PrintTask
    {
        internal int PrintRowIndex { get; set; } = 0;
        internal Queue<int> HalfCutPositions { get; set; }
        public GetParagraphImageHandler GetParagraphImageHandler { get; set; }
        public ParagraphInfo PrintingParagraph { get; set; }
        public event ParagraphChangedHandler ParagraphChanged;

        /// <summary>
        /// Copies the event to a local before the null check, so an unsubscribe in between cannot
        /// null it. It then runs the handlers on the thread pool without waiting, so their
        /// exceptions do not reach the caller.
        /// </summary>
        public void SetCurrentParagraphIndex(int paragraphIndex)
        {
            var handler = ParagraphChanged;
            if (handler != null)
            {
                Task.Run(() => handler(paragraphIndex));
            }
        }

        /// <summary>
        /// The labels of all paragraphs: each paragraph's RepeatCount summed, as 013's copy counts them.
        /// </summary>
        public override int GetTotalPrintCount()
        {
            return PrintItem!.Paragraphs.Sum(p => p.RepeatCount);
        }
    }
}
