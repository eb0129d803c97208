using Avalonia.Controls;

namespace norlenex.Editor.Views.Home;

public partial class ConnectedPrinterView : UserControl
{
    public ConnectedPrinterView()
    {
        // Loads the layout from markup; must run before controls are used.
        InitializeComponent();
    }
}
