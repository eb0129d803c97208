/*
 * View for editing a selected line element; passes its edit container to the base view.
 */
using Norlenex.Document.Views.Edit.Adorners;
using Norlenex.Document.Views.Edit;
using Avalonia.Controls;

namespace Norlenex.Document.Views;

/*前台文档线条编辑视图*/
/// <summary>线条编辑视图</summary>
public partial class LineEditView : SelectedDocumentElementViewBase
{
    public LineEditView(DocumentElementEditContainerBase target) : base(target)
    {
        // Loads the controls declared in the matching AXAML layout.
        this.InitializeComponent();
    }
}
