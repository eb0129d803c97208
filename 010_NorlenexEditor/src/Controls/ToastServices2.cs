/*
 * Shows a transient message in a popup over a window. The constructor builds one CustomToast
 * inside a Popup and adds it to the window's root content. Show sets the text and type, positions
 * and opens the popup, and closes it after durationMs with a DispatcherTimer. Each Show replaces
 * the previous timer, so only the latest countdown closes the toast.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using System;

namespace norlenex.Editor.Controls;

public class ToastServices2
{
    private Popup _popup;
    private CustomToast _toastControl;
    private Window _parentWindow;
    private DispatcherTimer _timer;

    public ToastServices2(Window window)
    {
        _parentWindow = window;
        InitializePopup();
    }

    private void InitializePopup()
    {
        _toastControl = new CustomToast();
        _popup = new Popup
        {
            Placement = PlacementMode.Pointer,
            PlacementTarget = _parentWindow,
            Child = _toastControl,
            IsLightDismissEnabled = false
        };

        // 将Popup添加到窗口的可视树中
        ((Grid)_parentWindow.Content).Children.Add(_popup);  // 假设Window内容是Panel
    }

    public void Show(string message, ToastType type = ToastType.Info, int durationMs = 3000)
    {
        _toastControl.Message = message;
        _toastControl.Type = type;

        // 设置Popup显示位置
        var position = new Point((_parentWindow.Bounds.Width - 200) / 2, 50);
        _popup.Placement = PlacementMode.AnchorAndGravity;
        _popup.HorizontalOffset = position.X;
        _popup.VerticalOffset = position.Y;

        _popup.Open();

        // Stops an earlier toast's timer so it cannot close this one early.
        _timer?.Stop();
        _timer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(durationMs)
        };
        _timer.Tick += (s, e) =>
        {
            _popup.Close();
            // Stopping the timer makes it fire once per Show.
            _timer.Stop();
        };
        _timer.Start();
    }
}
