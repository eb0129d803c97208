/*
 * A cone shape that has only the properties shared by every PathElement.
 */
using System.Xml.Serialization;

namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// 锥体
    /// </summary>
    public class ConeElement : PathElement
    {
        public ConeElement()
        {}
    }

}
