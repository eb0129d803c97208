/*
 * A straight line that carries only the shared path properties.
 */
using System.Xml.Serialization;


namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// 直线
    /// </summary>
    public class LineElement : PathElement
    {
        public LineElement()
        {
        }
    }
}
