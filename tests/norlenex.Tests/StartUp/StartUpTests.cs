using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Norlenex.Document.Views.Controls;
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
            try
            {
                var window = Start(lifetime);

                var tabs = window.GetVisualDescendants().OfType<TabControl>().Single(t => t.Name == "MainTabControl");
                var home = Assert.IsType<HomeViewModel>(Assert.Single(tabs.Items));
                Assert.Same(home, tabs.SelectedItem);
                Assert.Single(window.GetVisualDescendants().OfType<HomeView>());
            }
            finally
            {
                Stop(lifetime);
            }
        }

        /// <summary>
        /// SIGTERM (a session's logout, a plain kill) reaches the start-up's host, which takes it
        /// from the runtime and asks the application to stop: the main window is asked to close, as
        /// by its close button (its close path saves and ends the process).
        /// </summary>
        [AvaloniaFact]
        public void HostStop_ClosesTheMainWindow()
        {
            using var resources = new EditorResources();
            var lifetime = new ClassicDesktopStyleApplicationLifetime { Args = Array.Empty<string>() };
            try
            {
                var window = Start(lifetime);
                // The first start's theme guide holds the window open until a theme is chosen.
                foreach (var guide in window.OwnedWindows.OfType<ChangeThemeView>().ToList())
                {
                    guide.GetVisualDescendants().OfType<EasyColorButton>().Single().RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
                var closings = 0;
                // Kept open here: the window's close ends the process (MainWindow_Closed).
                window.Closing += (s, e) => { closings++; e.Cancel = true; };

                norlenex.Editor.App.ServiceProvider!.GetRequiredService<IHostApplicationLifetime>().StopApplication();
                Dispatcher.UIThread.RunJobs();

                Assert.NotEqual(0, closings);
            }
            finally
            {
                Stop(lifetime);
            }
        }

        static MainWindow Start(ClassicDesktopStyleApplicationLifetime lifetime)
        {
            var app = new norlenex.Editor.App { ApplicationLifetime = lifetime };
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
            return window;
        }

        static void Stop(ClassicDesktopStyleApplicationLifetime lifetime)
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
