/*
 * Holds a command and an optional parameter for a control. Its pointer-pressed handler runs the
 * command only while the right button is down, and only if CanExecute agrees for that parameter.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Xaml.Interactivity;

namespace norlenex.Editor.Behaviors;

public class RightClickBehavior : Behavior<Avalonia.Controls.Control>
{
    public ICommand? Command
    {
        get => GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public static readonly StyledProperty<ICommand?> CommandProperty =
        AvaloniaProperty.Register<RightClickBehavior, ICommand?>(nameof(Command));


    public object? CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    public static readonly StyledProperty<object?> CommandParameterProperty =
        AvaloniaProperty.Register<RightClickBehavior, object?>(nameof(CommandParameter));


    /// <summary>
    /// Checks the current point's button state relative to the associated control, so pressing the
    /// left or middle button passes through untouched.
    /// </summary>
    private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // 只有點右鍵才觸發
        if (e.GetCurrentPoint(AssociatedObject).Properties.IsRightButtonPressed)
        {
            // The parameter is read once so that CanExecute and Execute receive the same value.
            object? cm=CommandParameter;
            if (Command?.CanExecute(cm) == true)
            {
                Command.Execute(cm);
                // 標記事件已處理，這會阻止事件繼續傳遞給其他抓取指標的元素
                e.Handled = true;
            }
        }
    }

}
