/*
 * Title-bar button that toggles its window between maximized and a fixed 1200x800 normal size. It
 * mirrors the window's state in its own WindowState property. On Loaded it copies the current
 * state and subscribes to the window's PropertyChanged to follow later WindowState changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.VisualTree;

namespace norlenex.Editor.Controls.WindowButtons;

public class MaximizedButton : WindowButton
{
    public static readonly StyledProperty<WindowState> WindowStateProperty = AvaloniaProperty.Register<MaximizedButton, WindowState>("WindowState");

    public WindowState WindowState
    {
        get { return GetValue(WindowStateProperty); }
        // SetCurrentValue keeps any binding or style on the property in place.
        set { SetCurrentValue(WindowStateProperty, value); }
    }

    public MaximizedButton()
    {
        Loaded += WindowButton_Loaded;
    }

    private void WindowButton_Loaded(object sender, RoutedEventArgs e)
    {
        Window window = ParentWindow;
        if (window != null)
        {
            WindowState = window.WindowState;
            // Removing the handler first means a button loaded again does not subscribe twice.
            window.PropertyChanged -= ParentWindow_StateChanged;  // 避免重复订阅
            window.PropertyChanged += ParentWindow_StateChanged;
        }
    }

    private void ParentWindow_StateChanged(object sender, AvaloniaPropertyChangedEventArgs e)
    {
        // Matches by property name, so any property named WindowState triggers the update.
        if (e.Property.Name == nameof(Window.WindowState))
        {
            Window window = ParentWindow;
            WindowState = window.WindowState;
        }
    }

    protected override void OnClick()
    {
        base.OnClick();
        var window = ParentWindow;
        if (window != null)
        {
            if (window.WindowState == WindowState.Maximized)
            {
                // 当前为最大化，点击后还原
                window.Width = 1200;
                window.Height = 800;
                window.WindowState = WindowState.Normal;
            }
            else
            {
                var topLevel = TopLevel.GetTopLevel(window);
                var screens = topLevel?.Screens;
                if (screens != null)
                {
                    var screen = screens.ScreenFromTopLevel(topLevel);
                    if (screen != null)
                    {
                        // Sizes the window to the screen's working area before maximizing; without
                        // screen information only the state changes.
                        var workingArea = screen.WorkingArea;
                        window.Width = workingArea.Size.Width;
                        window.Height = workingArea.Size.Height;
                    }
                }
                window.WindowState = WindowState.Maximized;
            }
        }
    }
}
