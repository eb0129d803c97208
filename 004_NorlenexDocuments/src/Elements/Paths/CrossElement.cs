/*
 * A cross whose inner part starts at 0.33 scale, with the aspect ratio locked.
 */
using System.Xml.Serialization;

namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// 十字形
    /// </summary>
    public class CrossElement : PathWithInnerPart
    {
        public CrossElement()
        {
            this.InnerScale = 0.33;
            this.LockAspectRatio = true;
        }

    }
}
