/*
 * Avalonia user control whose constructor only builds its XAML-declared layout.
 */
using Avalonia.Controls;
using norlenex.Editor.Controls;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using norlenex.Editor.Models;

namespace norlenex.Editor;

public partial class LabelPropertysView : UserControl
{
    public LabelPropertysView()
    {
        // Named child controls stay unset until this call loads the XAML.
        this.InitializeComponent();
    }
}
