/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace Norlenex.Document.Views;

public partial class ScaleSelector : UserControl
{
    public ScaleSelector()
    {
        InitializeComponent();
    }
}
