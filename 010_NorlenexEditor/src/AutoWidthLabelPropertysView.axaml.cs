/*
 * Avalonia user control that builds its content from the paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using norlenex.Editor.Controls;

namespace norlenex.Editor;



public partial class AutoWidthLabelPropertysView : UserControl
{

    public AutoWidthLabelPropertysView()
    {
        // Loads the XAML content, so child controls exist only after this call.
        InitializeComponent();
    }

}
