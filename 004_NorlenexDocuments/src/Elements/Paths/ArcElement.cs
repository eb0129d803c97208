/*
 * An arc given by a start angle and an end angle, both 0 until set; its aspect-ratio lock starts
 * on.
 */
using System.Xml.Serialization;

namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// 圆弧
    /// </summary>
    public class ArcElement : PathElement
    {
        public ArcElement()
        {
            this.LockAspectRatio = true;
        }

       
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
    }
}
