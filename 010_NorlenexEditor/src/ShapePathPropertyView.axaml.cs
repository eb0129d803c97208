/*
 * Avalonia user control whose visual content comes from its paired XAML markup.
 */
using Avalonia;
using Avalonia.Controls;

namespace norlenex.Editor;

public partial class ShapePathPropertyView : UserControl
{
    public ShapePathPropertyView()
    {
        // Builds the XAML-defined content; named child controls are null until this runs.
        InitializeComponent();
    }
}
