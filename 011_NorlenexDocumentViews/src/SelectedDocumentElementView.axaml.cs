/*
 * Builds an Avalonia view for a selected document element, passing its edit container to the base
 * class.
 */
using Avalonia;
using Avalonia.Input;
using Norlenex.Document.Views.Edit;
using Norlenex.Document.Views.Edit.Adorners;

namespace Norlenex.Document.Views;
public partial class SelectedDocumentElementView : SelectedDocumentElementViewBase
{
    private Point _dragStartPoint;
    private double _startLeft;
    private double _startTop;

    public SelectedDocumentElementView(DocumentElementEditContainerBase target) : base(target)
    {
        // Loads the markup-defined content, after the base constructor has taken the target.
        InitializeComponent();
    }
}
