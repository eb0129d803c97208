/*
 * Closes open popups inside opted-in toolbars when the pointer is pressed elsewhere in the same
 * window. Setting the attached flag subscribes a toolbar to its own visual-tree attach and detach
 * events. Attaching adds a tunnelling PointerPressed handler to the visual root, and detaching
 * removes it. On each press, the handler collects every open Popup beneath every flagged toolbar.
 * It closes each one through PopupCloseHelper.CloseAfterPointer unless the press landed inside
 * that popup's child or its placement target.
 */
using System.Linq;
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using ToolBarControls.Avalonia;

namespace norlenex.Editor.Behaviors;

/// <summary>
/// 修復 ToolBarControls 的 Popup 在外部點擊時無法關閉的問題
/// </summary>
public static class ToolBarFlyoutFixBehavior
{
    public static readonly AttachedProperty<bool> EnableAutoCloseProperty =
        AvaloniaProperty.RegisterAttached<ToolBar, bool>(
            "EnableAutoClose",
            typeof(ToolBarFlyoutFixBehavior),
            false);

    public static bool GetEnableAutoClose(ToolBar element) =>
        element.GetValue(EnableAutoCloseProperty);

    public static void SetEnableAutoClose(ToolBar element, bool value) =>
        element.SetValue(EnableAutoCloseProperty, value);

    static ToolBarFlyoutFixBehavior()
    {
        // A class handler fires for the property change on each ToolBar instance, so every toolbar
        // gets its own subscription.
        EnableAutoCloseProperty.Changed.AddClassHandler<ToolBar>(OnEnableAutoCloseChanged);
    }

    private static void OnEnableAutoCloseChanged(ToolBar toolbar, AvaloniaPropertyChangedEventArgs args)
    {
        // Any value other than true unsubscribes, including a reset to the false default.
        if (args.NewValue is bool enabled && enabled)
        {
            toolbar.AttachedToVisualTree += OnToolbarAttached;
            toolbar.DetachedFromVisualTree += OnToolbarDetached;
        }
        else
        {
            toolbar.AttachedToVisualTree -= OnToolbarAttached;
            toolbar.DetachedFromVisualTree -= OnToolbarDetached;
        }
    }

    private static void OnToolbarAttached(object? sender, VisualTreeAttachmentEventArgs e)
    {
        if (sender is ToolBar toolbar && toolbar.GetVisualRoot() is InputElement root)
        {
            // Tunnelling lets the root see the press before the clicked element, so a child that
            // handles the press cannot hide it from this check.
            root.AddHandler(InputElement.PointerPressedEvent, OnRootPointerPressed, RoutingStrategies.Tunnel);
        }
    }

    private static void OnToolbarDetached(object? sender, VisualTreeAttachmentEventArgs e)
    {
        if (sender is ToolBar toolbar && toolbar.GetVisualRoot() is InputElement root)
        {
            root.RemoveHandler(InputElement.PointerPressedEvent, OnRootPointerPressed);
        }
    }

    private static void OnRootPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // 找出所有啟用此功能的 ToolBar
        if (e.Source is not Visual source)
        {
            return;
        }

        if (sender is not Visual root)
        {
            return;
        }

        // The whole root is searched again on every press. ToList captures the open popups before
        // any of them is closed, so closing cannot disturb the enumeration.
        var openedPopups = root.GetVisualDescendants().OfType<ToolBar>().Where(GetEnableAutoClose).SelectMany(toolbar => toolbar.GetVisualDescendants().OfType<Popup>()).Where(p => p.IsOpen).ToList();

        foreach (var popup in openedPopups)
        {
            // 檢查點擊是否不在彈出層範圍內
            var popupChild = popup.Child;

            if (popupChild != null)
            {
                // A press within the popup's own content leaves it open.
                if (IsVisualDescendantOf(source, popupChild))
                {
                    continue;
                }
            }

            // 檢查點擊是否不在觸發按鈕範圍內
            var placementTarget = popup.PlacementTarget;
            // A press on the control the popup is placed against is skipped here and left to that
            // control's own handling.
            if (placementTarget != null && IsVisualDescendantOf(source, placementTarget))
            {
                continue;
            }

            // 關閉彈出層
            Common.PopupCloseHelper.CloseAfterPointer(popup);
        }
    }

    /// <summary>
    /// Walks the parent chain upward from the descendant. The starting visual counts as its own
    /// descendant: if the source is the popup child itself, the first iteration already returns
    /// true.
    /// </summary>
    private static bool IsVisualDescendantOf(this Visual descendant, Visual ancestor)
    {
        if (descendant == null || ancestor == null)
        {
            return false;
        }


        // The loop ends when GetVisualParent returns null at the top of the tree, and the method
        // then returns false.
        for (var current = descendant; current != null; current = current.GetVisualParent())
        {
            if (current == ancestor)
            {
                return true;
            }
        }

        return false;
    }
}
