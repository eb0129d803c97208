/*
 * Avalonia tab control whose bindings read from AppViewModel.Instance, the shared view model.
 */
using Avalonia.Controls;
using norlenex.Editor.ViewModels;

namespace norlenex.Editor;

public partial class LabelsTab : UserControl
{
    public LabelsTab()
    {
        InitializeComponent();
        DataContext = AppViewModel.Instance;
    }
}
