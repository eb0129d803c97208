using Avalonia.Controls;
using Norlenex.Document.Views.Controls;

namespace norlenex.Editor.Controls.WindowButtons;

/// <summary>
/// ParentWindow returns the button's top-level when it is a Window, otherwise null.
/// </summary>
public abstract class WindowButton : EasyColorButton
{
    public Window ParentWindow
    {
        get
        {
            var topLevel = TopLevel.GetTopLevel(this);
            return topLevel as Window;
        }
    }
}
