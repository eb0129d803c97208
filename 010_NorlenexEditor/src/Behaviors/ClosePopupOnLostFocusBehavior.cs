/*
 * Closes an attached ComboBox's open drop-down when focus leaves it. After a short delay it checks
 * where focus landed, and keeps the drop-down open if that element is the ComboBox or lies inside
 * a popup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Avalonia.Xaml.Interactivity;
using System.Threading.Tasks;

namespace norlenex.Editor.Behaviors;

public class ClosePopupOnLostFocusBehavior : Behavior<ComboBox>
{
    /// <summary>
    /// Set only while CloseDropDown writes IsDropDownOpen, so a LostFocus raised by that write
    /// returns early instead of re-entering.
    /// </summary>
    private bool _closing;

    protected override void OnAttached()
    {
        base.OnAttached();
        if (AssociatedObject == null) return;
        AssociatedObject.LostFocus += OnLostFocus;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        if (AssociatedObject == null) return;
        AssociatedObject.LostFocus -= OnLostFocus;
    }

    private async void OnLostFocus(object? sender, RoutedEventArgs e)
    {
        if (_closing || AssociatedObject == null || !AssociatedObject.IsDropDownOpen)
            return;

        // Let click selections and menu routing finish before closing.
        await Task.Delay(50);

        // Re-checked after the await because the drop-down may have closed, or the behavior
        // detached, during the delay.
        if (AssociatedObject == null || !AssociatedObject.IsDropDownOpen)
            return;

        var topLevel = TopLevel.GetTopLevel(AssociatedObject);
        var focused = topLevel?.FocusManager?.GetFocusedElement() as Visual;

        if (IsFocusInsideComboBoxOrPopup(focused))
            return;

        CloseDropDown();
    }

    private void CloseDropDown()
    {
        if (AssociatedObject == null || _closing || !AssociatedObject.IsDropDownOpen)
            return;

        _closing = true;
        try
        {
            AssociatedObject.IsDropDownOpen = false;
        }
        finally
        {
            _closing = false;
        }
    }

    /// <summary>
    /// Walks up the visual parents from the focused visual; reaching the ComboBox, a Popup or a
    /// PopupRoot counts as inside, and a null focus counts as outside.
    /// </summary>
    private bool IsFocusInsideComboBoxOrPopup(Visual? focused)
    {
        if (focused == null || AssociatedObject == null)
            return false;

        Visual? v = focused;
        while (v != null)
        {
            if (v == AssociatedObject)
                return true;

            if (v is PopupRoot or Popup)
                return true;

            v = v.GetVisualParent();
        }

        return false;
    }
}
