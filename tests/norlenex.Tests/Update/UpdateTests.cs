using System.Reflection;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Norlenex.Update;
using Xunit;

namespace norlenex.Tests.Update
{
    public class UpdateTests
    {
        /// <summary>
        /// Yes to the update check's question (AppViewModel.CheckUpdate) starts the updater beside
        /// the program (UpdaterV8/Updater.exe, its stand-in here) and closes the editor, on Linux too.
        /// </summary>
        [AvaloniaFact]
        public void StartUpdater_StartsTheUpdater_AndClosesTheEditor()
        {
            var app = Application.Current!;
            var before = app.ApplicationLifetime;
            using var lifetime = new ClassicDesktopStyleApplicationLifetime();
            var closed = false;
            lifetime.Exit += (s, e) => closed = true;
            // The test application is set up already: its lifetime is set as the desktop start sets it.
            var field = typeof(Application).GetField("_applicationLifetime", BindingFlags.Instance | BindingFlags.NonPublic)!;
            field.SetValue(app, lifetime);
            try
            {
                // The editor closes only once the updater has started.
                AppManager.StartUpdater();
                Assert.True(closed);
            }
            finally
            {
                field.SetValue(app, before);
            }
        }
    }
}
