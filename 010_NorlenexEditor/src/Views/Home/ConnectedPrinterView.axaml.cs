using Avalonia.Controls;

namespace norlenex.Editor.Views.Home;

public partial class ConnectedPrinterView : UserControl
{
    public ConnectedPrinterView()
    {
        // The layout and its resources are built in code (ConnectedPrinterView.Layout); they must exist
        // before controls are used.
        BuildLayout(null, this);
    }
}
