/*
 * Avalonia content control whose constructor loads its paired markup layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace norlenex.Editor;

public partial class PathPropertyView : ContentControl
{
    public PathPropertyView()
    {
        this.InitializeComponent();
    }
}
