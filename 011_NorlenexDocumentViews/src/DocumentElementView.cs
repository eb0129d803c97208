/*
 * Defines a bare ContentPresenter subtype that adds no behavior or state.
 */
using Avalonia.Controls.Presenters;

namespace Norlenex.Document.Views
{
    public class DocumentElementView : ContentPresenter
    {
        public DocumentElementView()
        {
        }
    }
}
