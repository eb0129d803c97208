/*
 * Holds integer minimum and maximum x and y bounds of one merged range.
 */
using System;

namespace Norlenex.Templates.Mobile
{
    public class MergeInfo
    {
        public Int32 xMin { get; set; }
        public Int32 xMax { get; set; }
        public Int32 yMin { get; set; }
        public Int32 yMax { get; set; }
    }
}
