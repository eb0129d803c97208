/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace norlenex.Editor.Views.Home;

public partial class AdvertView : UserControl
{
    public AdvertView()
    {
        // Without this call, the control shows none of its markup content.
        InitializeComponent();

    }
}
