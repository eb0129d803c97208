using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace norlenex.Editor.Views.Home
{
    public partial class ConnectedPrinterView : UserControl
    {
    }
}
