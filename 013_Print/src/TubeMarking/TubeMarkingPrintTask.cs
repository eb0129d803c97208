using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Print.TubeMarking
{
    /// <summary>
    /// 管材标签机打印任务。
    /// </summary>
    public class TubeMarkingPrintTask : PrintTask
    {
        /// <summary>
        /// 获取或设置打印行号。
        /// </summary>
        internal int PrintRowIndex { get; set; }

        /// <summary>
        /// 获取或设置半切位置队列。
        /// </summary>
        internal Queue<int> HalfCutPositions { get; set; }

        /// <summary>
        /// 段落更改事件。
        /// </summary>
        public event ParagraphChangedHandler ParagraphChanged;

        /// <summary>
        /// 获取或设置段落的图片处理器。
        /// </summary>
        public GetParagraphImageHandler GetParagraphImageHandler { get; set; }

        /// <summary>
        /// 获取或设置正在打印的段落。
        /// </summary>
        public ParagraphInfo PrintingParagraph { get; set; }

        /// <summary>
        /// 通知界面正在打印哪一段数据。
        /// </summary>
        /// <param name="paragraphIndex">段落的索引。</param>
        public void SetCurrentParagraphIndex(int paragraphIndex)
        {
            // Task.Run runs the handlers on a thread-pool thread and returns at once. The print
            // loop does not wait for them, and handlers that touch WPF controls must go through
            // the dispatcher.
            var handler = ParagraphChanged;
            if (handler != null)
            {
                Task.Run(() => handler(paragraphIndex));
            }
        }

        /// <summary>
        /// 获取总打印数量。
        /// </summary>
        /// <returns>总打印数量。</returns>
        public override int GetTotalPrintCount()
        {
            // Sums RepeatCount over all paragraphs. For example, counts 3 and 2 give 5, and no
            // paragraphs give 0. LINQ sums int in checked mode, so a total above int.MaxValue
            // throws OverflowException.
            return base.PrintItem.Paragraphs.Sum(p => p.RepeatCount);
        }
    }
}
