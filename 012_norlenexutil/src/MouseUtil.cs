/*
 * Sets the mouse cursor on one window of a classic desktop Avalonia application, inside
 * UIAction.Run. It picks the active window first, then the main window, then the first open
 * window. Any exception is logged instead of thrown.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using System;
using System.Linq;

namespace norlenex.Util
{
    public class MouseUtil
    {
        public static void SetCursor(Cursor cursor)
        {
            UIAction.Run(() =>
            {
                try
                {
                    var desktop = Application.Current?.ApplicationLifetime
                        as IClassicDesktopStyleApplicationLifetime;

                    // This returns without effect when there is no current application or its
                    // lifetime is not the classic desktop kind.
                    if (desktop == null)
                        return;

                    var window =
                        desktop.Windows.FirstOrDefault(w => w.IsActive)
                        ?? desktop.MainWindow
                        ?? desktop.Windows.FirstOrDefault();

                    if (window == null)
                        return;

                    window.Cursor = cursor;

                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
            });
        }

    }
}
