/*
 * Mirrors a bool attached property onto the ":selected" pseudo-class of any Control, so styles can
 * target it. The static constructor subscribes once to changes of the property on all controls.
 * The handler then sets or clears the pseudo-class from the new value.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Reactive;
using Avalonia.Xaml.Interactivity;

namespace norlenex.Editor.Behaviors;

public static class PseudoClassBehavior
{
    public static readonly AttachedProperty<bool> IsSelectedProperty =
        AvaloniaProperty.RegisterAttached<Control, bool>(
            "IsSelected",
            typeof(PseudoClassBehavior));

    static PseudoClassBehavior()
    {
        IsSelectedProperty.Changed.Subscribe(new AnonymousObserver<AvaloniaPropertyChangedEventArgs<bool>>(OnIsSelectedChanged));
    }

    private static void OnIsSelectedChanged(AvaloniaPropertyChangedEventArgs<bool> e)
    {
        // Senders that are not a Control are ignored, because only a Control has a Classes
        // collection to update.
        if (e.Sender is Control control)
        {
            ((IPseudoClasses)control.Classes).Set(":selected", e.NewValue.Value);
        }
    }

    // 用於 AXAML 綁定的輔助方法
    public static void SetIsSelected(Control obj, bool value) => obj.SetValue(IsSelectedProperty, value);
    public static bool GetIsSelected(Control obj) => obj.GetValue(IsSelectedProperty);
}
