/*
 * Runs a command when a key gesture is pressed on a chosen Target element, by attaching its own
 * KeyDown handlers to that element instead of relying on a KeyBindings collection. Whenever Target
 * changes, both handlers move from the old element to the new one. Tab is caught in the tunnel
 * phase, and all other keys in the bubble phase. A matching gesture runs Command only when
 * Command.CanExecute agrees and CanExecuteFlag is not false. Keys coming from text boxes are
 * ignored. Dispose detaches from the current target.
 */
using System;
using System.Windows.Input;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Reactive;
using Avalonia.VisualTree;

namespace norlenex.Editor.Views;

/// <summary>
/// 必须挂载到一个可聚焦的对象 如果是独立的 那么只能响应聚焦对象下的热键事件
/// </summary>
public class MyInputBinding : KeyBinding
{
    public static readonly StyledProperty<ICommand?> CommandProperty =
        AvaloniaProperty.Register<MyInputBinding, ICommand?>(nameof(Command));

    public static readonly StyledProperty<object?> CommandParameterProperty =
        AvaloniaProperty.Register<MyInputBinding, object?>(nameof(CommandParameter));

    public static readonly StyledProperty<IInputElement?> TargetProperty =
        AvaloniaProperty.Register<MyInputBinding, IInputElement?>(nameof(Target));

    public static readonly StyledProperty<KeyGesture?> GestureProperty =
        AvaloniaProperty.Register<MyInputBinding, KeyGesture?>(nameof(Gesture));

    public static readonly StyledProperty<bool?> CanExecuteFlagProperty =
        AvaloniaProperty.Register<MyInputBinding, bool?>(nameof(CanExecuteFlag));

    /// <summary>
    /// The element whose handlers are currently attached, kept so they can be removed when Target
    /// changes or on Dispose.
    /// </summary>
    private IInputElement? _currentTarget;

    public ICommand? Command
    {
        get => GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object? CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    public IInputElement? Target
    {
        get => GetValue(TargetProperty);
        set => SetValue(TargetProperty, value);
    }

    public KeyGesture? Gesture
    {
        get => GetValue(GestureProperty);
        set => SetValue(GestureProperty, value);
    }
    public bool? CanExecuteFlag
    {
        get => GetValue(CanExecuteFlagProperty);
        set => SetValue(CanExecuteFlagProperty, value);
    }

    public MyInputBinding()
    {
        // GetObservable emits the current value first and then every change, so OnTargetChanged
        // sees each Target assignment.
        Avalonia.AvaloniaObjectExtensions.GetObservable(this, TargetProperty)
        .Subscribe(new AnonymousObserver<IInputElement?>(OnTargetChanged));
    }

    /// <summary>
    /// Moves both handlers from the old target to the new one; assigning null only detaches.
    /// </summary>
    private void OnTargetChanged(IInputElement? newTarget)
    {
        // 解绑旧target
        if (_currentTarget != null)
        {
            _currentTarget.KeyDown -= Target_KeyDown;
            _currentTarget.RemoveHandler(InputElement.KeyDownEvent, Target_TabKeyDown);
        }

        _currentTarget = newTarget;

        // 绑定新target
        if (newTarget != null)
        {
            newTarget.KeyDown += Target_KeyDown;
            // Tunnel routing lets this handler see the key before bubbling handlers along the
            // route.
            newTarget.AddHandler(InputElement.KeyDownEvent, Target_TabKeyDown, RoutingStrategies.Tunnel);
        }
    }

    /// <summary>
    /// Tab: the window's focus navigation takes it before any bubbling handler, so a Tab gesture is
    /// matched on the way down.
    /// </summary>
    private void Target_TabKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Tab)
        {
            Target_KeyDown(sender, e);
        }
    }

    private void Target_KeyDown(object? sender, KeyEventArgs e)
    {
        // Keys typed into text inputs are left alone so that shortcuts do not take over ordinary
        // typing.
        if (e.Source is TextBox || e.Source is AutoCompleteBox)
        {
            return;
        }
        if (Gesture != null && Gesture.Matches(e))
        {
            if (Command != null && Command.CanExecute(CommandParameter))
            {
                // A null CanExecuteFlag adds no condition; false blocks execution even when the
                // command allows it.
                if (!CanExecuteFlag.HasValue || CanExecuteFlag.Value)
                {
                    Command.Execute(CommandParameter);
                    // The event is marked handled only after the command runs, so non-matching
                    // keys keep routing. A Tab handled in the tunnel pass is not passed again to
                    // the bubbling KeyDown handler.
                    e.Handled = true;
                }
            }
        }
    }

    /// <summary>
    /// Detaches from the current target; a second call does nothing because the field is cleared.
    /// </summary>
    public void Dispose()
    {
        if (_currentTarget != null)
        {
            _currentTarget.KeyDown -= Target_KeyDown;
            _currentTarget.RemoveHandler(InputElement.KeyDownEvent, Target_TabKeyDown);
            _currentTarget = null;
        }
    }
}
