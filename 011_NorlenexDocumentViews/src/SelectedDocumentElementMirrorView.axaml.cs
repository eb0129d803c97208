/*
 * Builds the selection view for a mirror element by passing its ElementMirrorEditView to the base
 * constructor, then loading the Avalonia markup.
 */
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Norlenex.Document.Views.Edit;
using Norlenex.Document.Views.Edit.Adorners;

namespace Norlenex.Document.Views;

public partial class SelectedDocumentElementMirrorView: SelectedDocumentElementViewBase
{
    public SelectedDocumentElementMirrorView(ElementMirrorEditView target) 
        : base(target)
    {
        // Runs after the base constructor, so the markup's controls are created after the base has
        // received the target.
        InitializeComponent();
    }
}
