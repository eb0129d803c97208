/*
 * A ring with an inner part and a locked aspect ratio; InnerScale starts at 0.
 */
using System.Xml.Serialization;

namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// 圆环
    /// </summary>
    public class RingElement : PathWithInnerPart
    {
        public RingElement()
        {
            this.LockAspectRatio = true;
        }
    }
}
