/*
 * Avalonia user control whose code only loads its XAML-defined content when constructed.
 */
using Avalonia.Controls;

namespace norlenex.Editor;

public partial class PCBannersView : UserControl
{
    public PCBannersView()
    {
        InitializeComponent();
    }
}
