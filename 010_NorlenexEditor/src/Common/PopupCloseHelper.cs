/*
 * Closes a popup while tolerating ArgumentOutOfRangeException. A popup templated by a ComboBox is
 * closed through IsDropDownOpen, and any other open popup through IsOpen. Whether that attempt
 * threw, and whether a host window exists, go to Util.PopupCloseSafety, which decides whether to
 * hide the host and whether to force a combo box's drop-down flag off. CloseAfterPointer posts
 * CloseNow to the UI dispatcher at Input priority instead of running it at once.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace norlenex.Editor.Common;

/// <summary>
/// Defers popup close until after pointer hit-testing / release has finished.
/// Closing synchronously can throw ArgumentOutOfRangeException while the popup tree is being reset.
/// </summary>
public static class PopupCloseHelper
{
    public static void CloseAfterPointer(Popup popup)
    {
        Dispatcher.UIThread.Post(() => CloseNow(popup), DispatcherPriority.Input);
    }

    public static void CloseNow(Popup popup)
    {
        // The host is read before any close attempt changes the popup.
        var host = popup.Child?.GetVisualRoot() as WindowBase;
        var comboBox = popup.TemplatedParent as ComboBox;
        var synchronousCloseThrew = false;

        if (comboBox != null)
        {
            try
            {
                if (comboBox.IsDropDownOpen)
                    comboBox.IsDropDownOpen = false;
            }
            catch (ArgumentOutOfRangeException)
            {
                synchronousCloseThrew = true;
            }
        }
        else if (popup.IsOpen)
        {
            try
            {
                popup.IsOpen = false;
            }
            catch (ArgumentOutOfRangeException)
            {
                synchronousCloseThrew = true;
            }
        }

        // The host is hidden only when the safety rule says so; any exception from Hide is
        // swallowed.
        if (Util.PopupCloseSafety.ShouldForceHideHost(synchronousCloseThrew, host != null))
        {
            try { host.Hide(); }
            catch { /* host teardown only */ }
        }

        if (comboBox != null
            && Util.PopupCloseSafety.ShouldForceDropDownClosed(
                synchronousCloseThrew,
                comboBox.IsDropDownOpen))
        {
            try
            {
                // SetCurrentValue changes the value without replacing a binding or style on the
                // property.
                comboBox.SetCurrentValue(ComboBox.IsDropDownOpenProperty, false);
            }
            catch (ArgumentOutOfRangeException)
            {
                /* host hide already tore down the popup */
            }
        }
    }
}
