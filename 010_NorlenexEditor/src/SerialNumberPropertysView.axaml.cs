/*
 * Avalonia code-behind for a user control whose content comes entirely from its paired markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using norlenex.Editor.Controls;
using norlenex.Editor.TemplateSelectors;
using Norlenex.Templates;

namespace norlenex.Editor;
public partial class SerialNumberPropertysView : UserControl
{
    public SerialNumberPropertysView()
    {
        // Loads the paired markup; without this call the control shows nothing.
        this.InitializeComponent();
    }
}
