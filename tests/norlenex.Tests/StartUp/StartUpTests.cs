using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using norlenex.Editor.ViewModels.Home;
using norlenex.Editor.ViewModels.Navigates;
using norlenex.Editor.Views;
using norlenex.Editor.Views.Home;
using norlenex.Tests.Users;
using Xunit;

namespace norlenex.Tests.StartUp
{
    // The start-up starts the printer manager, which looks for the USB stand-in: not beside the print tests.
    [Collection("USB stand-in")]
    public class StartUpTests
    {
        /// <summary>
        /// App's start-up as Program.Main runs it (a desktop lifetime): splash, AppViewModel, then
        /// the main window with the Home tab showing the Home page.
        /// </summary>
        [AvaloniaFact]
        public void App_OpensMainWindowWithTheHomeTab()
        {
            using var resources = new EditorResources();
            var lifetime = new ClassicDesktopStyleApplicationLifetime { Args = Array.Empty<string>() };
            var app = new norlenex.Editor.App { ApplicationLifetime = lifetime };
            try
            {
                app.OnFrameworkInitializationCompleted();
                // The main window is made on the UI thread from a worker: run the UI's jobs until it shows.
                var deadline = DateTime.UtcNow.AddSeconds(60);
                while (lifetime.MainWindow is not { IsVisible: true } && DateTime.UtcNow < deadline)
                {
                    Dispatcher.UIThread.RunJobs();
                    Thread.Sleep(10);
                }
                var window = Assert.IsType<MainWindow>(lifetime.MainWindow);
                Dispatcher.UIThread.RunJobs();

                var tabs = window.GetVisualDescendants().OfType<TabControl>().Single(t => t.Name == "MainTabControl");
                var home = Assert.IsType<HomeViewModel>(Assert.Single(tabs.Items));
                Assert.Same(home, tabs.SelectedItem);
                Assert.Single(window.GetVisualDescendants().OfType<HomeView>());
            }
            finally
            {
                // Closing the main window ends the process (MainWindow_Closed): the windows are
                // hidden, the main window stops taking the program's actions, and the start-up's
                // service container is let go (other tests start their own). The hidden window
                // lets go of its views too: the Home page's lists follow the editor's file lists,
                // which later tests change without the editor's resources. (The lifetime is not the
                // test application's, so its Windows list does not hold the main window.)
                foreach (var window in lifetime.Windows.Append(lifetime.MainWindow).OfType<Window>().Distinct().ToList())
                {
                    window.Hide();
                    window.Content = null;
                }
                typeof(ActionManager).GetField(nameof(ActionManager.DoActionRequest), BindingFlags.Instance | BindingFlags.NonPublic)!
                    .SetValue(ActionManager.Instance, null);
                typeof(norlenex.Editor.App).GetProperty(nameof(norlenex.Editor.App.ServiceProvider))!.SetValue(null, null);
            }
        }
    }
}
