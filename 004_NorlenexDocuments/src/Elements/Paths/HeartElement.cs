/*
 * A heart shape that has only the shared path properties.
 */
using System.Xml.Serialization;

namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// 心形
    /// </summary>
    public class HeartElement : PathElement
    {
        public HeartElement()
        { }
    }
}
