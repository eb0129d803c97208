/*
 * Code-behind for an Avalonia user control whose constructor only loads the layout declared in its
 * paired XAML.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using norlenex.Editor.Controls;
using Norlenex.Document.Views.ViewModels;

namespace norlenex.Editor;

public partial class CombinationPropertysView : UserControl
{
    public CombinationPropertysView()
    {
        // Builds the child controls from the markup, so named elements exist only after this call.
        InitializeComponent();
    }
}
