using Avalonia.Controls;
using Norlenex.Documents.ViewModels.Paths;

namespace Norlenex.Document.Views.Edit.Adorners
{
    /// <summary>
    /// An overlay drawn for one edit container on the document's adorner layer.
    /// </summary>
    public class DocumentElementAdorner : Canvas
    {
        public DocumentElementAdorner(Control adornedElement)
        {
            AdornedElement = adornedElement;
        }

        public Control AdornedElement { get; }
    }

    /// <summary>
    /// Chooses the selection view that matches the kind of element being edited (a mirror, a
    /// line, or any other element) and hosts it as the only child (Avalonia port of 018's WPF
    /// adorner).
    /// </summary>
    public class SelectedDocumentElementAdorner : DocumentElementAdorner
    {
        private readonly SelectedDocumentElementViewBase _selectedView;

        public SelectedDocumentElementAdorner(DocumentElementEditContainerBase element)
            : base(element)
        {
            _selectedView = GetSelectedView(element);
            _selectedView.DataContext = element.DataContext;
            Children.Add(_selectedView);
        }

        public SelectedDocumentElementViewBase SelectedView => _selectedView;

        protected virtual SelectedDocumentElementViewBase GetSelectedView(DocumentElementEditContainerBase element)
        {
            // The mirror check comes first, so a mirror view is chosen even when its data is a line.
            if (element is ElementMirrorEditView mirror)
            {
                return new SelectedDocumentElementMirrorView(mirror);
            }
            else if (element.DataContext is ILineViewModel)
            {
                return new LineEditView(element);
            }
            return new SelectedDocumentElementView(element);
        }
    }
}
