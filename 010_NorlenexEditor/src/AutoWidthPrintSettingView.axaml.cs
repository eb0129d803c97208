/*
 * An Avalonia user control whose layout comes entirely from its paired XAML.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace norlenex.Editor;

public partial class AutoWidthPrintSettingView : UserControl
{
    public AutoWidthPrintSettingView()
    {
        InitializeComponent();
    }
}
