/*
 * A path element whose geometry is held as a string in Data, with carving turned on.
 */
using System.Xml.Serialization;

namespace Norlenex.Documents.Elements.Paths
{
    public class SVGElement : PathElement
    {
        public SVGElement()
        {
            this.IsCarve = true;
        }
        public string Data
        {
            get;
            set;
        }
    }
}
