/*
 * Avalonia user control whose constructor builds its layout from the matching AXAML markup.
 */
using Avalonia.Controls;

namespace norlenex.Editor;

public partial class ImageElementPropertysView : UserControl
{
    public ImageElementPropertysView()
    {
        InitializeComponent();
    }
}
