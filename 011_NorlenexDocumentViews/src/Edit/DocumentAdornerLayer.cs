/*
 * A Canvas subclass used as the document's adorner layer.
 */
using Avalonia.Controls;

namespace Norlenex.Document.Views.Edit
{
    public class DocumentAdornerLayer : Canvas
    {
        public DocumentAdornerLayer() { }
    }
}
