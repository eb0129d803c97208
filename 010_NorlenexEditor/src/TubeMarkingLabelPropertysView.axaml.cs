using Avalonia.Markup.Xaml;
using Avalonia.Controls;
using System.CodeDom.Compiler;

namespace norlenex.Editor;

public partial class TubeMarkingLabelPropertysView : UserControl
{
    public TubeMarkingLabelPropertysView()
    {
        InitializeComponent();
    }

}
