/*
 * Minimizes the hosting window after base click handling, and does nothing outside a Window.
 */
using Avalonia.Controls;
using Avalonia.VisualTree;

namespace norlenex.Editor.Controls.WindowButtons;

public class MinimizedButton : WindowButton
{
    protected override void OnClick()
    {
        base.OnClick();
        var window = ParentWindow;
        if (window != null)
        {
            window.WindowState = WindowState.Minimized;
        }
    }
}
