/*
 * An arc subtype that adds InnerScale, starting at 0.66, and keeps the arc's locked aspect ratio.
 */
using System.Xml.Serialization;

namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// 拱形
    /// </summary>
    public class ArchElement : ArcElement
    {
        public ArchElement()
        {
            InnerScale = 0.66;
        }

        public double InnerScale
        {
            get;
            set;
        }
    }
}
