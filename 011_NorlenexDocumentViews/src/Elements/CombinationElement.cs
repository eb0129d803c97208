/*
 * Groups child document elements in a list that starts empty and that only subclasses can replace.
 */
using System.Collections.Generic;
using Norlenex.Documents.Elements;

namespace Norlenex.Document.Views.Elements;

public class CombinationElement : DocumentElement, IElementsPanel
{
    public CombinationElement()
    {
        Elements = [];
    }

    public List<DocumentElement> Elements { get; protected set; }
  
}
