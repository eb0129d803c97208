/*
 * Avalonia user control whose constructor loads its XAML-defined layout through
 * InitializeComponent.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace norlenex.Editor;

public partial class BarCodeElementPropertysView : UserControl
{
    public BarCodeElementPropertysView()
    {
        InitializeComponent();
    }
}
