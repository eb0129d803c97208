/*
 * Runs a bound command when the left pointer button is released over the control this behavior is
 * attached to. OnAttached registers a bubbling PointerReleased handler on that control and
 * OnDetaching removes it. The handler first asks CanExecute, then executes, always with a null
 * parameter.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Xaml.Interactivity;

namespace norlenex.Editor.Behaviors;

public class ExecuteCommandOnPointerReleasedBehavior : Behavior<Avalonia.Controls.Control>
{
    public ICommand? Command
    {
        get => GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public static readonly StyledProperty<ICommand?> CommandProperty =
        AvaloniaProperty.Register<ExecuteCommandOnPointerReleasedBehavior, ICommand?>(nameof(Command));

    public MouseButton MouseButton
    {
        get => GetValue(MouseButtonProperty);
        set => SetValue(MouseButtonProperty, value);
    }

    public static readonly StyledProperty<MouseButton> MouseButtonProperty =
        AvaloniaProperty.Register<ExecuteCommandOnPointerReleasedBehavior, MouseButton>(
            nameof(MouseButton),
            MouseButton.Left);

    protected override void OnAttached()
    {
        base.OnAttached();
        // Because the handler is added for the bubble phase without handling already-handled
        // events, it never runs if a child control marks the release as handled first.
        AssociatedObject?.AddHandler(
            InputElement.PointerReleasedEvent,
            OnPointerReleased,
            RoutingStrategies.Bubble);
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        // Removing the same handler on detach stops the control from calling into a behavior that
        // is no longer attached.
        AssociatedObject?.RemoveHandler(
            InputElement.PointerReleasedEvent,
            OnPointerReleased);
    }

    private void OnPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (Command?.CanExecute(null) == true)
        {
            var point=e.GetCurrentPoint(AssociatedObject);
            // PointerUpdateKind names the button whose state changed in this event, so releasing
            // another button while the left one is held does not count.
            if ((point.Properties.PointerUpdateKind is PointerUpdateKind.LeftButtonReleased))
            {
                Command.Execute(null);
            }
        }
    }
}
