/*
 * A sector shape that adds nothing to ArcElement, so its aspect ratio stays locked.
 */
using System.Xml.Serialization;
using Norlenex.Document.Views.Elements.Paths;

namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// 扇形
    /// </summary>
    public class SectorElement : ArcElement
    {
        public SectorElement()
        {
        }
    }
}
