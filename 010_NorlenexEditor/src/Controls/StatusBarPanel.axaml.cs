/*
 * Loads the status bar's markup and sets its data context to AppViewModel.Instance for bindings.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using norlenex.Editor.ViewModels;

namespace norlenex.Editor.Controls;

public partial class StatusBarPanel : UserControl
{
  public StatusBarPanel()
  {
    InitializeComponent();
    DataContext = AppViewModel.Instance;
  }
}
