/*
 * Avalonia user control code-behind that only builds its markup-defined content when constructed.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using norlenex.Languages;

namespace norlenex.Editor;

public partial class EllipsePropertysView : UserControl {

    public EllipsePropertysView() {
        // Loads the paired XAML markup; without this call the view would stay empty.
        InitializeComponent();
    }
}
