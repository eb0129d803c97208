/*
 * Code-behind for a user control that only loads its markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace norlenex.Editor.Controls;

public partial class LayoutCanvasView : UserControl {
    public LayoutCanvasView() {
        InitializeComponent();
    }
}
