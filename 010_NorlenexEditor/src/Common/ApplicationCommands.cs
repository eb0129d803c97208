/*
 * Declares shared routed commands for close, save and open, each with its shortcut: Alt+F4, Ctrl+S
 * and Ctrl+O.
 */
using Avalonia.Input;

namespace norlenex.Editor.Common;

public static class ApplicationCommands
{
    public static readonly RoutedCommand Close = new RoutedCommand("Close", new KeyGesture(Key.F4, KeyModifiers.Alt));
    public static readonly RoutedCommand Save = new RoutedCommand("Save", new KeyGesture(Key.S, KeyModifiers.Control));
    public static readonly RoutedCommand Open = new RoutedCommand("Open", new KeyGesture(Key.O, KeyModifiers.Control));
}
