/*
 * Loads the view's markup, then makes the content panel's render transforms pivot about its
 * center.
 */
using Avalonia.Controls;
using Avalonia;

namespace Norlenex.Document.Views;

public partial class ElementMirrorView : UserControl
{
    public ElementMirrorView()
    {
        InitializeComponent();
        // The origin step runs only when loading produced a ContentPanel, so there is no null
        // dereference.
        if (ContentPanel is not null)
        {
            ContentPanel.RenderTransformOrigin = RelativePoint.Center;
        }
    }
}
