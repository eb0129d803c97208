/*
 * Avalonia behavior that forwards PointerPressed on its attached control to a bound ICommand. It
 * passes the raw PointerPressedEventArgs as the parameter to both CanExecute and Execute. The
 * handler is added in OnAttached and removed in OnDetaching, so forwarding stops once the behavior
 * detaches. When no command is bound, presses are ignored.
 */
using Avalonia.Input;
using Avalonia.Xaml.Interactivity;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;

namespace Norlenex.Document.Views.ViewModels.Behaviors;

/// <summary>
/// Pointer 이벤트 발생 시, Command 실행
/// </summary>
public class PointerPressedWithArgsBehavior : Behavior<Control>
{
    public static readonly StyledProperty<ICommand> CommandProperty =
        AvaloniaProperty.Register<PointerPressedWithArgsBehavior, ICommand>(
            "Command", defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    public ICommand Command
    {
        get => GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.PointerPressed += OnPointerPressed;
    }

    protected override void OnDetaching()
    {
        AssociatedObject.PointerPressed -= OnPointerPressed;
        base.OnDetaching();
    }

    private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (Command?.CanExecute(e) ?? false)
        {
            Command.Execute(e);
        }
    }
}
