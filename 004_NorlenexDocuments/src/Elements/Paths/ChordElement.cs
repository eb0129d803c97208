using System.Xml.Serialization;

namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// 弦
    /// </summary>
    public class ChordElement : ArcElement
    {
        /// <summary>
        /// Reuses the start and end angles of ArcElement.
        /// </summary>
        public ChordElement()
        { }
    }
}
