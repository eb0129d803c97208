/*
 * Groups child elements in its own list, which starts empty; only this class or its subclasses can
 * replace the list.
 */
using System.Collections.Generic;

namespace Norlenex.Documents.Elements
{
    public class CombinationElement : DocumentElement, IElementsPanel
    {
        public CombinationElement()
        {
            this.Elements = new List<DocumentElement>();
        }
        public List<DocumentElement> Elements
        {
            get;

            protected set;
        }
    }
}
