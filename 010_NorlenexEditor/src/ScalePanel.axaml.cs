/*
 * A panel view whose bindings use the single shared AppViewModel instance.
 */
using Avalonia.Controls;
using norlenex.Editor.ViewModels;

namespace norlenex.Editor
{
    public partial class ScalePanel : UserControl
    {
        public ScalePanel()
        {
            InitializeComponent();
            DataContext = AppViewModel.Instance;
        }
    }
}
