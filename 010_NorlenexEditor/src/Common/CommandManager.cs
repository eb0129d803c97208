/*
 * Keeps one process-wide table from each command to the (target, handler) pairs bound to it.
 * Executing a command calls every bound handler in the order it was added. RoutedCommand.Execute
 * forwards here, and its CanExecuteChanged subscriptions are stored on RequerySuggested.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace norlenex.Editor.Common;

public static class CommandManager
{
    private static readonly Dictionary<ICommand, List<(object Target, EventHandler<ExecutedRoutedEventArgs> Handler)>> _bindings =
        new Dictionary<ICommand, List<(object, EventHandler<ExecutedRoutedEventArgs>)>>();

    public static event EventHandler RequerySuggested;

    public static void AddCommandBinding(ICommand command, object target, EventHandler<ExecutedRoutedEventArgs> handler)
    {
        if (!_bindings.ContainsKey(command))
            _bindings[command] = new List<(object, EventHandler<ExecutedRoutedEventArgs>)>();
        // Duplicates are not checked, so binding the same pair twice makes it run twice per
        // execution.
        _bindings[command].Add((target, handler));
    }

    public static void ExecuteCommand(ICommand command, object parameter)
    {
        // A command with no bindings does nothing.
        if (_bindings.TryGetValue(command, out var handlers))
        {
            foreach (var (target, handler) in handlers)
            {
                // Each handler gets fresh args, so a handler setting Handled neither stops the
                // later handlers nor is seen by them.
                var args = new ExecutedRoutedEventArgs(command, parameter);
                handler(target, args);
            }
        }
    }
}

public class ExecutedRoutedEventArgs : EventArgs
{
    public ICommand Command { get; }
    public object Parameter { get; }
    public bool Handled { get; set; }

    public ExecutedRoutedEventArgs(ICommand command, object parameter)
    {
        Command = command;
        Parameter = parameter;
    }
}
