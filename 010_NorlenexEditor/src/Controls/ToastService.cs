using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;

namespace norlenex.Editor.Controls;

/// <summary>
/// The editor's toast: one ToastServices2 on the main window (or the window given to Initialize),
/// shown from any thread.
/// </summary>
public static class ToastService
{
    private static ToastServices2? _toast;

    public static void Initialize(Window? window)
    {
        window ??= (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        _toast = window == null ? null : new ToastServices2(window);
    }

    public static Task SuccessAsync(string message) => ShowAsync(message, ToastType.Success);

    public static Task ErrorAsync(string message) => ShowAsync(message, ToastType.Error);

    private static Task ShowAsync(string message, ToastType type)
    {
        return Dispatcher.UIThread.InvokeAsync(() => _toast?.Show(message, type)).GetTask();
    }
}
