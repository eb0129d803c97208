/*
 * Avalonia user control whose constructor only loads the layout defined in its paired markup.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;

namespace norlenex.Editor;

public partial class TextElementPropertysView : UserControl
{
    public TextElementPropertysView()
    {
        InitializeComponent();
    }
}
