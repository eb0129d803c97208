/*
 * A frame with an inner part and a locked aspect ratio; InnerScale stays 0 until set.
 */
using System.Xml.Serialization;

namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// 方框
    /// </summary>
    public class FrameElement : PathWithInnerPart
    {
        public FrameElement()
        {
            this.LockAspectRatio = true;
        }
    }
}
