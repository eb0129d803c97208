/*
 * Avalonia content control whose constructor builds its layout from the paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace norlenex.Editor;


public partial class BracketsPropertysView : ContentControl
{
    public BracketsPropertysView()
    {
        this.InitializeComponent();
    }
}
