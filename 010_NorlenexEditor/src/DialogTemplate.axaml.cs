/*
 * Loads the dialog window's markup and binds the window to a new view model.
 */
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels;

namespace norlenex.Editor;

public partial class DialogTemplate : SimpleWindow
{
    public DialogTemplate()
    {
        InitializeComponent();
        // Each window instance gets its own separate view model.
        DataContext = new DialogTemplatViewModel();
    }
}
