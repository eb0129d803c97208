/*
 * Closes popups that belong to controls opted in through EnableAutoClose when the pointer is
 * pressed outside both the control and the popup. Setting the property to true hooks visual-tree
 * attach and detach. On attach, the popups come from the Popups property or a search of ancestor
 * panels, are stored on the control, and a tunneling press handler is added to the TopLevel. That
 * handler compares each open popup's bounds with the press and closes it, unchecking a
 * ToggleButton owner.
 */
using System; 
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using System.Collections.Generic;
using System.Linq;

namespace norlenex.Editor.Behaviors
{
    public class EasyColorButtonPopupFixBehavior
    {
        // Attached property to enable/disable behavior
        public static readonly AttachedProperty<bool> EnableAutoCloseProperty =
            AvaloniaProperty.RegisterAttached<Control, bool>(
                "EnableAutoClose",
                typeof(EasyColorButtonPopupFixBehavior),
                false);

        // Store popups
        public static readonly AttachedProperty<List<Popup>> PopupsProperty =
            AvaloniaProperty.RegisterAttached<Control, List<Popup>>(
                "Popups",
                typeof(EasyColorButtonPopupFixBehavior));

        public static bool GetEnableAutoClose(Control element) =>
            element.GetValue(EnableAutoCloseProperty);

        public static void SetEnableAutoClose(Control element, bool value) =>
            element.SetValue(EnableAutoCloseProperty, value);

        public static List<Popup>? GetPopup(Control element) =>
            element.GetValue(PopupsProperty);

        public static void SetPopup(Control element, List<Popup> value) =>
            element.SetValue(PopupsProperty, value);

        // Store handler references for cleanup
        private static readonly AttachedProperty<EventHandler<PointerPressedEventArgs>> HandlerProperty =
            AvaloniaProperty.RegisterAttached<Control, EventHandler<PointerPressedEventArgs>>(
                "Handler",
                typeof(EasyColorButtonPopupFixBehavior));

        /// <summary>
        /// A class handler here wires up any Control whose EnableAutoClose changes, whether it is
        /// set from XAML or from code.
        /// </summary>
        static EasyColorButtonPopupFixBehavior()
        {
            EnableAutoCloseProperty.Changed.AddClassHandler<Control>((control, args) =>
                OnEnableAutoCloseChanged(control, args));
        }

        private static void OnEnableAutoCloseChanged(Control control, AvaloniaPropertyChangedEventArgs args)
        {
            if (args.NewValue is bool enabled && enabled)
            {
                control.AttachedToVisualTree += OnControlAttached;
                control.DetachedFromVisualTree += OnControlDetached;
            }
            else
            {
                control.AttachedToVisualTree -= OnControlAttached;
                control.DetachedFromVisualTree -= OnControlDetached;
            }
        }

        private static void OnControlAttached(object? sender, VisualTreeAttachmentEventArgs e)
        {
            if (sender is not Control control)
                return;

            // An explicitly set Popups list wins; otherwise the search result is used, and if no
            // popup is found nothing is registered.
            var popup = GetPopup(control) ?? FindPopupForControl(control);

            if (popup == null)
                return;

            var topLevel = control.GetVisualRoot() as TopLevel;
            if (topLevel == null)
                return;

            // The delegate is kept in HandlerProperty so OnControlDetached can remove the same
            // instance from the TopLevel.
            EventHandler<PointerPressedEventArgs> handler = OnPointerPressed;
            control.SetValue(HandlerProperty, handler);
            control.SetValue(PopupsProperty, popup);

            // Tunnel routing gives the TopLevel the press before any child control sees it, so a
            // child marking the press handled does not hide it from this check.
            topLevel.AddHandler(InputElement.PointerPressedEvent, handler, RoutingStrategies.Tunnel);
        }

        private static void OnControlDetached(object? sender, VisualTreeAttachmentEventArgs e)
        {
            if (sender is not Control control)
                return;

            var topLevel = control.GetVisualRoot() as TopLevel;
            if (topLevel != null)
            {
                var handler = control.GetValue(HandlerProperty);
                if (handler != null)
                {
                    topLevel.RemoveHandler(InputElement.PointerPressedEvent, handler);
                }
            }
        }

        /// <summary>
        /// sender is the TopLevel the handler was added to; the scan covers every enabled control
        /// beneath it, not only the control that registered this handler.
        /// </summary>
        private static void OnPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            var topLevel = sender as Visual;

            // Find all Controls with EnableAutoClose = true
            var controlsWithAutoClose = topLevel?.GetVisualDescendants()
                .OfType<Control>()
                .Where(c => GetEnableAutoClose(c))
                .ToList();

            foreach (var control in controlsWithAutoClose!)
            {
                var popup = GetPopup(control);
                if (popup == null)
                    continue;

                foreach (var p in popup)
                {

                    if (p?.IsOpen != true)
                        continue;

                    var top = control.GetVisualRoot() as Visual;
                    if (top == null)
                        continue;

                    // The press position, control bounds and popup bounds are all mapped into the
                    // control's visual root so they can be compared; a missing transform falls
                    // back to the identity matrix.
                    var pointerPos = e.GetPosition(top);

                    var controlBounds = control.Bounds.TransformToAABB(
                        control.TransformToVisual(top) ?? Matrix.Identity);

                    // insidePopup stays false when the popup has no child or its bounds cannot be
                    // computed, so such a press is judged against the control alone.
                    bool insidePopup = false;
                    var popupChild = p.Child;
                    if (popupChild != null)
                    {
                        try
                        {
                            var popupBounds = popupChild.Bounds.TransformToAABB(
                            popupChild.TransformToVisual(top) ?? Matrix.Identity);

                            insidePopup = popupBounds.Contains(pointerPos);
                        }
                        catch
                        {
                            // Popup geometry might not be ready yet
                        }
                    }

                    // Example with rectangles as x,y,width,height: control (0,0,100,30), popup
                    // (0,30,200,150). A press at (150,10) lies outside both and closes the popup;
                    // a press at (150,60) lies inside the popup and keeps it open.
                    bool insideControl = controlBounds.Contains(pointerPos);

                    // Close only if clicked outside both control and popup
                    if (!insideControl && !insidePopup)
                    {
                        p.IsOpen = false;
                        if (control is ToggleButton tb)
                        {
                            // Unchecking the ToggleButton keeps its checked state in step with the
                            // popup it just closed.
                            tb.IsChecked = false;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Walks up the logical Parent chain and collects the Popup children of every Panel along
        /// the way, nearest panel first. It returns null instead of an empty list, so callers treat
        /// "none found" as null.
        /// </summary>
        private static List<Popup>? FindPopupForControl(Control control)
        {
            List<Popup> PopupFinds = new();

            var parent = control.Parent;
            while (parent != null)
            {
                if (parent is Panel panel)
                {
                    var children = panel.Children.OfType<Popup>();
                    if (children != null && children.ToList().Count > 0)
                    {
                        PopupFinds.AddRange(children);
                    }
                }

                parent = parent.Parent;
            }

            if(PopupFinds.Count > 0)
            {
                return PopupFinds;
            }
            else
            {
                return null;
            }
          
        }
    }

}
