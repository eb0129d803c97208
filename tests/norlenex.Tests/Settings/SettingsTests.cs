using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Newtonsoft.Json.Linq;
using norlenex.Editor.Models;
using norlenex.Editor.ViewModels;
using norlenex.Languages;
using norlenex.Tests.Users;
using norlenex.Util;
using Xunit;

namespace norlenex.Tests.Settings
{
    /// <summary>
    /// The editor's settings (SettingsViewModel, Settings.json): language and theme switched as the
    /// Help menu and the theme toggle switch them, applied to the application's resources, written
    /// to the settings file and read back by the next start.
    /// </summary>
    public class SettingsTests
    {
        static string SettingsFile => Path.Combine(EnvironmentUtil.GetDocDataDir(), "Settings.json");

        static JObject Saved() => JObject.Parse(File.ReadAllText(SettingsFile));

        static string Text(string key) => (string)Application.Current!.FindResource(key)!;

        static Color Brush(string key) => ((ISolidColorBrush)Application.Current!.FindResource(key)!).Color;

        [AvaloniaFact]
        public void Language_theme_and_window_are_applied_saved_and_read_back()
        {
            var app = Application.Current!;
            var before = app.Resources.MergedDictionaries.ToList();
            var variant = app.RequestedThemeVariant;
            // Only App.axaml's dictionaries (Chinese, light skin), merged before the settings load,
            // answer here: not the ones other tests leave.
            app.Resources.MergedDictionaries.Clear();
            using var resources = new EditorResources();
            try
            {
                // The first start writes its defaults.
                File.Delete(SettingsFile);
                var settings = new SettingsViewModel();
                Assert.NotNull(Saved()["Language"]);

                // The language is swapped there and back: each time the new texts answer.
                settings.Language = LanguageManager.English;
                Assert.Equal("Help", Text("Menu.Help"));
                Assert.Equal("en-US", (string)Saved()["Language"]!);
                settings.Language = LanguageManager.Chinese;
                Assert.Equal("帮助", Text("Menu.Help"));
                Assert.Equal("zh-CN", (string)Saved()["Language"]!);

                // The first start's theme choice (ChangeThemeView), then the toggle (AppViewModel.UpdateTheme).
                settings.CompleteThemeGuide(ThemeManager.Dark);
                Assert.Equal(Color.Parse("#DDDDDD"), Brush("Panel.Header.Foreground"));
                settings.Theme = ThemeManager.Light;
                Assert.Equal(Color.Parse("#333333"), Brush("Panel.Header.Foreground"));
                Assert.Equal("Light", (string)Saved()["Theme"]!);

                // The main window's bounds at closing.
                settings.WindowRect = new Rect(40, 30, 1300, 820);

                var restarted = new SettingsViewModel();
                Assert.Same(LanguageManager.Chinese, restarted.Language);
                Assert.True(restarted.ThemeGuided);
                Assert.Same(ThemeManager.Light, restarted.Theme);
                Assert.Equal(new Rect(40, 30, 1300, 820), restarted.WindowRect);
            }
            finally
            {
                app.Resources.MergedDictionaries.Clear();
                before.ForEach(app.Resources.MergedDictionaries.Add);
                app.RequestedThemeVariant = variant;
            }
        }
    }
}
