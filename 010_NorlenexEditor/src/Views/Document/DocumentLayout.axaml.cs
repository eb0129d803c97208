using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.LogicalTree;
using norlenex.Editor.ViewModels.Controls.Document;

namespace norlenex.Editor.Views.Document;

public partial class DocumentLayout : UserControl {
    /// <summary>
    /// InitializeComponent loads the markup; named controls exist only after it returns.
    /// </summary>
    public DocumentLayout() {
        InitializeComponent();
    }
}
