/*
 * Attached behavior that closes opted-in light-dismiss popups after a window deactivates. Popups
 * with IsEnabled true are tracked between their Opened and Closed events. Initialize must run once
 * to subscribe to IsActive changes of every window. On a deactivation, each tracked popup that is
 * still open with light dismiss on may, per PopupAppFocusDismiss, have light dismiss switched off
 * and a close posted at Input priority. The posted close rechecks owner and host activity, closes
 * through PopupCloseHelper.CloseNow, and restores light dismiss in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Reactive;
using Avalonia.Threading;
using Avalonia.VisualTree;
using norlenex.Util;

namespace norlenex.Editor.Common;

/// <summary>
/// Closes light-dismiss popups when the host application window deactivates.
/// </summary>
public class PopupDeactivationCloseFix
{
    public static readonly AttachedProperty<bool> IsEnabledProperty =
        AvaloniaProperty.RegisterAttached<PopupDeactivationCloseFix, Popup, bool>(
            "IsEnabled",
            defaultValue: false);

    /// <summary>
    /// Holds popups from Opened until Closed, or until IsEnabled turns false.
    /// </summary>
    private static readonly HashSet<Popup> _openPopups = new();

    /// <summary>
    /// Popups whose light-dismiss was suppressed while app focus flips.
    /// </summary>
    private static readonly HashSet<Popup> _lightDismissSuppressed = new();

    private static IDisposable? _isActiveSubscription;
    /// <summary>
    /// Makes repeated Initialize calls no-ops, so only one IsActive subscription is made.
    /// </summary>
    private static bool _initialized;

    static PopupDeactivationCloseFix()
    {
        IsEnabledProperty.Changed.AddClassHandler<Popup>(OnIsEnabledChanged);
    }

    private PopupDeactivationCloseFix()
    {
    }

    public static void SetIsEnabled(Popup popup, bool value) => popup.SetValue(IsEnabledProperty, value);
    public static bool GetIsEnabled(Popup popup) => popup.GetValue(IsEnabledProperty);

    public static void Initialize()
    {
        if (_initialized)
            return;

        _initialized = true;
        // The property's static Changed observable fires for every window, so one subscription
        // covers all of them.
        _isActiveSubscription = Window.IsActiveProperty.Changed.Subscribe(
            new AnonymousObserver<AvaloniaPropertyChangedEventArgs<bool>>(OnWindowIsActiveChanged));
    }

    private static void OnIsEnabledChanged(Popup popup, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.GetNewValue<bool>())
        {
            popup.Opened += OnPopupOpened;
            popup.Closed += OnPopupClosed;
        }
        else
        {
            popup.Opened -= OnPopupOpened;
            popup.Closed -= OnPopupClosed;
            _openPopups.Remove(popup);
        }
    }

    private static void OnPopupOpened(object? sender, EventArgs e)
    {
        if (sender is Popup popup)
            _openPopups.Add(popup);
    }

    private static void OnPopupClosed(object? sender, EventArgs e)
    {
        if (sender is Popup popup)
            _openPopups.Remove(popup);
    }

    private static void OnWindowIsActiveChanged(AvaloniaPropertyChangedEventArgs<bool> e)
    {
        // Activations and senders that are not windows are ignored.
        if (e.NewValue.Value || e.Sender is not WindowBase)
            return; // only when a window was deactivated

        SuppressSynchronousLightDismissClose();
    }

    private static void SuppressSynchronousLightDismissClose()
    {
        // Iterates over a copy so the set can change without breaking the loop.
        var snapshot = _openPopups.ToArray();
        for (var i = 0; i < snapshot.Length; i++)
        {
            var popup = snapshot[i];
            if (!popup.IsOpen || !popup.IsLightDismissEnabled)
                continue;

            var isOwnerActive = FindOwnerTopLevel(popup) is WindowBase owner && owner.IsActive;
            if (!PopupAppFocusDismiss.ShouldSuppressSynchronousLightDismissClose(
                popup.IsLightDismissEnabled,
                popup.IsOpen,
                isOwnerActive))
                continue;

            // Add returns false while a close is already pending for this popup, so no second
            // close is posted.
            if (!_lightDismissSuppressed.Add(popup))
                continue;

            // Light dismiss stays off until the posted close runs and turns it back on.
            popup.SetCurrentValue(Popup.IsLightDismissEnabledProperty, false);
            Dispatcher.UIThread.Post(() => CloseDeferred(popup), DispatcherPriority.Input);
        }
    }

    private static void CloseDeferred(Popup popup)
    {
        try
        {
            var wasOwnerActive = FindOwnerTopLevel(popup) is WindowBase owner && owner.IsActive;
            var isHostActive = popup.Child?.GetVisualRoot() is WindowBase host && host.IsActive;

            if (popup.IsOpen && PopupAppFocusDismiss.ShouldDeferLightDismissClose(
                true,
                true,
                wasOwnerActive,
                isHostActive))
            {
                PopupCloseHelper.CloseNow(popup);
            }
        }
        catch (ArgumentOutOfRangeException)
        {
            // Popup tree was reset during close; nothing left to close.
        }
        finally
        {
            // Remove succeeds only once per suppression, so light dismiss is restored exactly
            // once, even when the close throws.
            if (_lightDismissSuppressed.Remove(popup))
                popup.SetCurrentValue(Popup.IsLightDismissEnabledProperty, true);
        }
    }

    private static TopLevel? FindOwnerTopLevel(Popup popup)
    {
        // Uses the placement target, else the parent control, else the popup itself.
        var placementTarget = popup.PlacementTarget ?? popup.Parent as Control;
        return placementTarget != null
            ? TopLevel.GetTopLevel(placementTarget)
            : TopLevel.GetTopLevel(popup);
    }
}
