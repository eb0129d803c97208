/*
 * Helpers to find the window or top level hosting a control, and the application's main window.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.VisualTree;

namespace norlenex.util
{
    public static class ControlExtensions
    {
        public static Window? GetWindow(this Control control)
        {
            // Takes the fast path when the top level is a Window; otherwise walks up the visual
            // parents, starting with the control itself, and returns null if none is a Window.
            if (TopLevel.GetTopLevel(control) is Window topLevelWindow)
                return topLevelWindow;

            for (Visual? visual = control; visual != null; visual = visual.GetVisualParent())
            {
                if (visual is Window window) return window;
            }

            return null;
        }

        public static TopLevel? GetTopLevel(this Control control) => TopLevel.GetTopLevel(control);

        public static Window? GetMainWindow(this Control control)
        {
            // The control argument is not used; any lifetime other than classic desktop yields
            // null.
            if (global::Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
            {
                return lifetime.MainWindow;
            }
            return null;
        }
    }
}
