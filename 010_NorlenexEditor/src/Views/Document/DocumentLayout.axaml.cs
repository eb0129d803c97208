/*
 * Code-behind for the document layout control, which only loads its markup.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.LogicalTree;

namespace norlenex.Editor.Views.Document;

public partial class DocumentLayout : UserControl {
    public DocumentLayout() {
        InitializeComponent();
    }
}
