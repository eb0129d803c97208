/*
 * A chord shape that adds nothing to ArcElement, so it keeps the locked aspect ratio.
 */
using System.Xml.Serialization;
using Norlenex.Document.Views.Elements.Paths;

namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// 弦
    /// </summary>
    public class ChordElement : ArcElement
    {
        public ChordElement()
        { }
    }
}
