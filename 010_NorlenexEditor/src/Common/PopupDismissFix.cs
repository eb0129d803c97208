/*
 * An opt-in attached property that gives a Popup its own dismissal tracking while it is open. On
 * open, one DismissSubscription per popup is stored in a static dictionary. It holds a press
 * handler on the owner TopLevel and a Deactivated handler on the host window and, when different,
 * the owner window. One dispatcher pass later the host window is looked up again. Deactivation
 * defers a focus check that may close the popup, and an outside press closes it through
 * PopupCloseHelper. Closing or disabling removes the stored handlers.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System;
using System.Collections.Generic;
using norlenex.Util;

namespace norlenex.Editor.Common
{
    /// <summary>
    /// Fixes popups at app window edges: Windows snap/z-order logic can close an IsOpen popup when
    /// the owner window blinks (deactivate/reactivate). Focus transitions between app windows still
    /// dismiss; OS focus loss (e.g. Windows key) keeps the popup open when this window stays active.
    /// Closing is deferred one dispatcher pass and focus-checked before IsOpen=false.
    /// </summary>
    public class PopupDismissFix
    {
        public static readonly AttachedProperty<bool> IsEnabledProperty =
            AvaloniaProperty.RegisterAttached<PopupDismissFix, Popup, bool>("IsEnabled");

        /// <summary>
        /// Keyed by popup, with an entry only between open and close; it keeps the exact delegates
        /// so they can be removed by reference.
        /// </summary>
        private static readonly Dictionary<Popup, DismissSubscription> _dismissHandlers = new();

        static PopupDismissFix()
        {
            IsEnabledProperty.Changed.AddClassHandler<Popup>(OnIsEnabledChanged);
        }

        private PopupDismissFix() { }

        public static void SetIsEnabled(Popup popup, bool value) =>
            popup.SetValue(IsEnabledProperty, value);

        public static bool GetIsEnabled(Popup popup) =>
            popup.GetValue(IsEnabledProperty);

        private static void OnIsEnabledChanged(Popup popup, AvaloniaPropertyChangedEventArgs e)
        {
            // Enabling only hooks Opened and Closed; disabling also tears down the subscription of
            // a popup that is open at that moment.
            if (e.GetNewValue<bool>())
            {
                popup.Opened += OnPopupOpened;
                popup.Closed += OnPopupClosed;
                return;
            }

            popup.Opened -= OnPopupOpened;
            popup.Closed -= OnPopupClosed;
            DetachDismissHandler(popup);
        }

        private static void OnPopupOpened(object? sender, EventArgs e)
        {
            // The ContainsKey check stops a repeated Opened from stacking a second set of handlers
            // on the same windows.
            if (sender is not Popup popup || _dismissHandlers.ContainsKey(popup))
                return;

            var subscription = new DismissSubscription();
            var pointerTopLevel = FindOwnerTopLevel(popup);
            if (pointerTopLevel != null)
            {
                // The lambda captures the popup so one handler method can serve many popups; the
                // delegate is stored so it can be removed later.
                EventHandler<PointerPressedEventArgs> handler = (_, args) => OnOwnerPointerPressed(popup, args);
                pointerTopLevel.AddHandler(InputElement.PointerPressedEvent, handler);
                subscription.PointerTopLevel = pointerTopLevel;
                subscription.PointerHandler = handler;
            }

            EventHandler deactivatedHandler = (_, _) => OnWindowDeactivated(popup);

            var hostWindow = GetPopupHostWindow(popup);
            if (hostWindow != null)
            {
                hostWindow.Deactivated += deactivatedHandler;
                subscription.HostWindow = hostWindow;
                subscription.DeactivatedHandler = deactivatedHandler;
            }

            // When the owner window is also the host window it is already subscribed, so the
            // handler is attached only once.
            if (pointerTopLevel is WindowBase ownerWindow && ownerWindow != subscription.HostWindow)
            {
                ownerWindow.Deactivated += deactivatedHandler;
                subscription.OwnerWindow = ownerWindow;
                subscription.DeactivatedHandler = deactivatedHandler;
            }

            // With neither a TopLevel nor a window found, nothing is recorded and no follow-up
            // pass is queued.
            if (subscription.PointerHandler == null && subscription.DeactivatedHandler == null)
                return;

            _dismissHandlers[popup] = subscription;

            Dispatcher.UIThread.Post(() => AttachPopupHostIfReady(popup, subscription, deactivatedHandler),
                DispatcherPriority.Loaded);
        }

        /// <summary>
        /// The popup host PopupRoot may not exist synchronously inside Popup.Opened.
        /// Attach its window right after open so an activation race cannot slip past.
        /// </summary>
        private static void AttachPopupHostIfReady(Popup popup, DismissSubscription subscription, EventHandler deactivatedHandler)
        {
            // Returns if the popup has closed, or closed and reopened, before this pass ran; the
            // reference comparison with the stored subscription detects a reopen.
            if (!popup.IsOpen || !_dismissHandlers.TryGetValue(popup, out var current) || current != subscription)
                return;

            var hostWindow = GetPopupHostWindow(popup);
            if (hostWindow == null || hostWindow == subscription.HostWindow)
                return;

            // A host window found at open time that differs from the new one moves into the empty
            // owner slot, so DetachDismissHandler still unsubscribes it.
            if (subscription.OwnerWindow == null && subscription.HostWindow != null && subscription.HostWindow != hostWindow)
                subscription.OwnerWindow = subscription.HostWindow;

            hostWindow.Deactivated += deactivatedHandler;
            subscription.HostWindow = hostWindow;
            subscription.DeactivatedHandler = deactivatedHandler;
        }

        private static void OnPopupClosed(object? sender, EventArgs e)
        {
            if (sender is Popup popup)
                DetachDismissHandler(popup);
        }

        private static void DetachDismissHandler(Popup popup)
        {
            if (!_dismissHandlers.TryGetValue(popup, out var subscription))
                return;

            _dismissHandlers.Remove(popup);

            if (subscription.PointerTopLevel != null && subscription.PointerHandler != null)
            {
                subscription.PointerTopLevel.RemoveHandler(InputElement.PointerPressedEvent, subscription.PointerHandler);
            }

            // Both windows received the same delegate, so the single stored reference removes it
            // from each.
            if (subscription.DeactivatedHandler != null)
            {
                if (subscription.HostWindow != null)
                    subscription.HostWindow.Deactivated -= subscription.DeactivatedHandler;
                if (subscription.OwnerWindow != null)
                    subscription.OwnerWindow.Deactivated -= subscription.DeactivatedHandler;
            }
        }

        private static void OnWindowDeactivated(Popup popup)
        {
            // IsActive is not fully updated inside the Deactivated event (z-order / snap fix).
            Dispatcher.UIThread.Post(() => CloseIfAppLostFocus(popup), DispatcherPriority.Input);
        }

        private static void CloseIfAppLostFocus(Popup popup)
        {
            if (!popup.IsOpen)
                return;

            // A TopLevel that is not a WindowBase counts as inactive.
            bool ownerActive = FindOwnerTopLevel(popup) is WindowBase ownerWindow && ownerWindow.IsActive;
            bool hostActive = GetPopupHostWindow(popup) is WindowBase hostWindow && hostWindow.IsActive;

            // PopupAppFocusDismiss.ShouldCloseOnDeactivated decides from the open state and both
            // activity flags; a false result leaves the popup open.
            if (!PopupAppFocusDismiss.ShouldCloseOnDeactivated(popup.IsOpen, ownerActive, hostActive))
                return;

            PopupCloseHelper.CloseNow(popup);
        }

        private static WindowBase? GetPopupHostWindow(Popup popup)
        {
            // The host window is the visual root of the popup's content; the result is null when
            // there is no Control child or the root is not a WindowBase.
            if (popup.Child is Control child &&
                child.GetVisualRoot() is TopLevel topLevel)
            {
                return topLevel as WindowBase;
            }

            return null;
        }

        private static TopLevel? FindOwnerTopLevel(Popup popup)
        {
            // Prefers PlacementTarget, then the logical parent, and only otherwise the popup
            // itself as the anchor for finding the TopLevel.
            var owner = popup.PlacementTarget ?? (popup.Parent as Control);
            return owner != null ? TopLevel.GetTopLevel(owner) : TopLevel.GetTopLevel(popup);
        }

        /// <summary>
        /// Fallback when Windows focus highlighting fails: a click in the owner window that
        /// lands outside this popup closes it after the click completes.
        /// </summary>
        private static void OnOwnerPointerPressed(Popup popup, PointerPressedEventArgs e)
        {
            if (!popup.IsOpen || e.Source is not Visual source)
                return;

            var placementTarget = popup.PlacementTarget;
            // Presses on or inside the placement target are left alone, as are presses inside the
            // popup content or anywhere in the popup's own visual root.
            if (placementTarget != null && (source == placementTarget || placementTarget.IsVisualAncestorOf(source)))
                return;

            var popupContent = popup.Child;
            if (popupContent != null && (source == popupContent || popupContent.IsVisualAncestorOf(source)))
                return;

            var popupRoot = popup.Child?.GetVisualRoot();
            if (popupRoot != null && source.GetVisualRoot() == popupRoot)
                return;

            PopupCloseHelper.CloseAfterPointer(popup);
        }

        private sealed class DismissSubscription
        {
            public TopLevel? PointerTopLevel;
            public EventHandler<PointerPressedEventArgs>? PointerHandler;
            public WindowBase? HostWindow;
            public WindowBase? OwnerWindow;
            public EventHandler? DeactivatedHandler;
        }
    }
}
