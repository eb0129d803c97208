/*
 * Avalonia user control whose code-behind adds no behaviour.
 */
using Avalonia.Controls;
using norlenex.Editor.ViewModels;

namespace norlenex.Editor;

public partial class TerminalPanelPropertysView : UserControl
{
    /// <summary>
    /// InitializeComponent builds the control tree from its markup.
    /// </summary>
    public TerminalPanelPropertysView() => InitializeComponent();
}
