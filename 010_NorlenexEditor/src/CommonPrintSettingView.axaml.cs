/*
 * Avalonia user control whose code-behind only loads its XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace norlenex.Editor;

public partial class CommonPrintSettingView : UserControl
{
    public CommonPrintSettingView()
    {
        // Without this call, the paired markup never loads and the control stays empty.
        InitializeComponent();
    }
}
