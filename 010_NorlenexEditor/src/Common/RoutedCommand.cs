/*
 * An ICommand with a name and an optional key gesture. It can always execute, and Execute calls
 * every handler bound to this instance in CommandManager.
 */
using System;
using System.Windows.Input;
using Avalonia.Input;

namespace norlenex.Editor.Common;

public class RoutedCommand : ICommand
{
    private readonly KeyGesture _gesture;

    public string Name { get; }
    public KeyGesture Gesture => _gesture;

    public event EventHandler CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    public RoutedCommand(string name, KeyGesture gesture = null)
    {
        Name = name;
        _gesture = gesture;
    }

    public bool CanExecute(object parameter) => true;

    public void Execute(object parameter)
    {
        CommandManager.ExecuteCommand(this, parameter);
    }
}
