/*
 * Document element that carries a single TwoDimensionalCode in its Code property.
 */
using Codes.TwoDimensionalCodes;

namespace Norlenex.Document.Views.Elements.Codes
{
    public class TwoDimensionalCodeElement : DocumentElement
    {
        public TwoDimensionalCode Code
        {
            get;
            set;
        }
    }
}
