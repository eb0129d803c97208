/*
 * Avalonia content control whose layout is defined in its paired XAML markup.
 */
using Avalonia.Controls;

namespace norlenex.Editor;

public partial class ArrowElementPropertysView : ContentControl
{
    public ArrowElementPropertysView()
    {
        // Builds the XAML-defined content; named children exist only after this call.
        InitializeComponent();
    }
}
