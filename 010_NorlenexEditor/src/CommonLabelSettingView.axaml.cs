/*
 * Avalonia user control whose constructor only loads the markup-defined layout.
 */
using Avalonia.Controls;

namespace norlenex.Editor;

public partial class CommonLabelSettingView : UserControl
{
    public CommonLabelSettingView()
    {
        // Builds the child controls from the paired markup.
        InitializeComponent();
    }
}
