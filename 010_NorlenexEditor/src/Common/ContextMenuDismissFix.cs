/*
 * Attached behavior for context menus. Setting IsEnabled to true hooks the menu's Opened and
 * Closed events. On open, a tunneling pointer-pressed handler goes on the menu's owning top-level,
 * and any press outside the menu closes it. The handler and its owner are stored per menu and
 * removed when the menu closes or the property turns false, so a menu has at most one such handler
 * at a time.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;

namespace norlenex.Editor.Common;

/// <summary>
/// Forces a single left-click outside an open context menu to hide it immediately.
/// </summary>
public class ContextMenuDismissFix
{
    public static readonly AttachedProperty<bool> IsEnabledProperty =
        AvaloniaProperty.RegisterAttached<ContextMenuDismissFix, ContextMenu, bool>(
            "IsEnabled",
            defaultValue: false);

    /// <summary>
    /// The exact delegate is stored because the local function in OnMenuOpened is a new delegate
    /// each time, and RemoveHandler needs the same instance.
    /// </summary>
    private static readonly Dictionary<ContextMenu, (TopLevel Owner, EventHandler<PointerPressedEventArgs> Handler)>
        _dismissHandlers = new();

    static ContextMenuDismissFix()
    {
        // A class handler makes every ContextMenu react to the attached property without
        // per-instance setup.
        IsEnabledProperty.Changed.AddClassHandler<ContextMenu>(OnIsEnabledChanged);
    }

    private ContextMenuDismissFix()
    {
    }

    public static void SetIsEnabled(ContextMenu menu, bool value) => menu.SetValue(IsEnabledProperty, value);
    public static bool GetIsEnabled(ContextMenu menu) => menu.GetValue(IsEnabledProperty);

    private static void OnIsEnabledChanged(ContextMenu menu, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.GetNewValue<bool>())
        {
            menu.Opened += OnMenuOpened;
            menu.Closed += OnMenuClosed;
        }
        else
        {
            menu.Opened -= OnMenuOpened;
            menu.Closed -= OnMenuClosed;
            DetachDismissHandler(menu);
        }
    }

    private static void OnMenuOpened(object sender, RoutedEventArgs e)
    {
        // Skips a menu that already has a handler, so a repeated Opened cannot attach a second
        // one.
        if (sender is not ContextMenu menu || _dismissHandlers.ContainsKey(menu))
            return;

        var owner = FindOwnerTopLevel(menu);
        if (owner == null)
            return;

        // Captures the menu so the handler on the shared top-level knows which menu to check.
        void Handler(object s, PointerPressedEventArgs args) => OnOwnerPointerPressed(menu, args);

        // Tunnel first so the click is seen before bubbling press handlers.
        owner.AddHandler(
            InputElement.PointerPressedEvent,
            Handler,
            RoutingStrategies.Tunnel,
            handledEventsToo: true);

        // With handledEventsToo the handler still runs for presses that other handlers marked
        // handled.
        _dismissHandlers[menu] = (owner, Handler);
    }

    private static void OnMenuClosed(object sender, RoutedEventArgs e)
    {
        if (sender is ContextMenu menu)
            DetachDismissHandler(menu);
    }

    private static void DetachDismissHandler(ContextMenu menu)
    {
        if (_dismissHandlers.TryGetValue(menu, out var entry))
        {
            // The entry is removed before detaching, so the menu counts as free even if
            // RemoveHandler throws.
            _dismissHandlers.Remove(menu);
            entry.Owner.RemoveHandler(InputElement.PointerPressedEvent, entry.Handler);
        }
    }

    /// <summary>
    /// Prefers the popup's placement target, then the popup's parent control, and only then the
    /// menu itself, whose own top-level may be the popup root rather than the window receiving
    /// clicks.
    /// </summary>
    private static TopLevel FindOwnerTopLevel(ContextMenu menu)
    {
        if (menu.Parent is Popup popup && popup.PlacementTarget is { } target)
            return TopLevel.GetTopLevel(target);

        if (menu.Parent is Popup { Parent: Control ctrl })
            return TopLevel.GetTopLevel(ctrl);

        return TopLevel.GetTopLevel(menu);
    }

    private static void OnOwnerPointerPressed(ContextMenu menu, PointerPressedEventArgs e)
    {
        // The handler can still be attached after the menu closed by other means, so closed menus
        // are ignored.
        if (!menu.IsOpen)
            return;

        if (e.Source is not Visual source)
            return;

        // Presses on the menu or anything inside it, such as its items, leave it open.
        if (source == menu || menu.IsVisualAncestorOf(source))
            return;

        menu.Close();
    }
}
