/*
 * Avalonia user control whose constructor only loads its XAML-defined layout via
 * InitializeComponent.
 */
using Avalonia.Controls;
using norlenex.Editor.Controls;
namespace norlenex.Editor;

public partial class TubeMarkingPrintSettingView : UserControl
{
    public TubeMarkingPrintSettingView()
    {
        InitializeComponent();
    }
}
