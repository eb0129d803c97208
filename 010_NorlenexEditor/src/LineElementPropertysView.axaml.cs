/*
 * Avalonia user control for line element properties, whose constructor only loads its XAML-defined
 * layout.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels;

namespace norlenex.Editor;

public partial class LineElementPropertysView : UserControl
{
    public LineElementPropertysView()
    {
        // Builds the XAML content, so its controls exist once construction finishes.
        this.InitializeComponent();
    }
}
