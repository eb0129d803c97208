using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Themes.Fluent;
using Xunit;

namespace norlenex.Tests.Resources
{
    /// <summary>
    /// The resource files of the editor (010 Views/Themes, Languages) as App.axaml merges them:
    /// every built view loads and finds every resource key it names, and the files that are
    /// swapped at run time (language, light/dark skin) hold the same keys.
    /// </summary>
    public class ResourceTests
    {
        // What App.axaml merges into the application's resources, in its order.
        static readonly string[] AppDictionaries =
        {
            "avares://norlenex.Editor/Languages/zh-CN.xaml",
            "avares://norlenex.Editor/Views/Themes/SkinBrushesLight.axaml",
            "avares://norlenex.Editor/Views/Themes/Geometrys.axaml",
            "avares://norlenex.Editor/Views/Themes/Controls.axaml",
        };

        static readonly Regex KeyUse = new(@"\{(?:Static|Dynamic)Resource\s+(?:ResourceKey=)?([^{}\s,]+)\s*\}");
        static readonly Regex KeyDef = new(@"x:Key=""([^""{]+)""");

        static string RepoRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "norlenex.sln"))) dir = dir.Parent;
            return dir!.FullName;
        }

        static ResourceInclude Include(string uri) => new ResourceInclude(new Uri(uri)) { Source = new Uri(uri) };

        /// <summary>
        /// The editor's XAML files that are built: their x:Class is a type of the editor into which
        /// the XAML compiler wrote its populate method.
        /// </summary>
        static IEnumerable<(string File, string Text, Type Type)> BuiltViews()
        {
            var editor = typeof(norlenex.Editor.Controls.SimpleWindow).Assembly;
            var root = RepoRoot();
            foreach (var part in new[] { "010_NorlenexEditor/src", "011_NorlenexDocumentViews/src" })
                foreach (var file in Directory.EnumerateFiles(Path.Combine(root, part), "*.*", SearchOption.AllDirectories)
                             .Where(f => f.EndsWith(".axaml") || f.EndsWith(".xaml")))
                {
                    var text = File.ReadAllText(file);
                    var cls = Regex.Match(text, @"x:Class=""([^""]+)""");
                    var type = cls.Success ? editor.GetType(cls.Groups[1].Value) : null;
                    if (type != null && type.GetMethods(BindingFlags.Static | BindingFlags.NonPublic).Any(m => m.Name.StartsWith("!XamlIlPopulate"))) yield return (Path.GetRelativePath(root, file), text, type);
                }
        }

        [AvaloniaFact]
        public void Built_views_load_and_find_every_resource_they_name()
        {
            var app = Application.Current!;
            var fluent = new FluentTheme();
            app.Styles.Add(fluent);
            var includes = AppDictionaries.Select(Include).ToList();
            includes.ForEach(app.Resources.MergedDictionaries.Add);
            // App.axaml's own entries (App itself is not in the build yet).
            app.Resources["DisplayFontSizeConverter"] = new Norlenex.Document.Views.Converters.DisplayFontSizeConverter();
            app.Resources["LayoutScaleConverter"] = new Norlenex.Document.Views.Converters.LayoutScaleConverter();
            try
            {
                var missing = new List<string>();
                var views = BuiltViews().ToList();
                Assert.NotEmpty(views);
                foreach (var (file, text, type) in views)
                {
                    var own = KeyDef.Matches(text).Select(m => m.Groups[1].Value).ToHashSet();
                    foreach (var key in KeyUse.Matches(text).Select(m => m.Groups[1].Value).Distinct())
                        if (!own.Contains(key) && !app.TryFindResource(key, out _))
                            missing.Add($"{file}: {key}");
                    // A static resource that no dictionary defines throws while the view loads.
                    if (typeof(Control).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
                    {
                        try { Activator.CreateInstance(type); }
                        catch (Exception e)
                        {
                            for (var inner = e; inner != null; inner = inner.InnerException)
                                if (inner is KeyNotFoundException) { missing.Add($"{file}: {inner.Message}"); break; }
                        }
                    }
                }
                Assert.True(missing.Count == 0, string.Join("\n", missing));
            }
            finally
            {
                includes.ForEach(i => app.Resources.MergedDictionaries.Remove(i));
                app.Resources.Remove("DisplayFontSizeConverter");
                app.Resources.Remove("LayoutScaleConverter");
                app.Styles.Remove(fluent);
            }
        }

        [AvaloniaFact]
        public void Swapped_files_hold_the_same_keys()
        {
            // Each language file (SettingsViewModel swaps them) and the dark skin (ThemeApplier
            // swaps it for the light one) must answer every key the first one answers.
            var languages = Directory.EnumerateFiles(Path.Combine(RepoRoot(), "010_NorlenexEditor/src/Languages"), "*.xaml")
                .Select(f => $"avares://norlenex.Editor/Languages/{Path.GetFileName(f)}").OrderBy(u => !u.EndsWith("zh-CN.xaml")).ToList();
            Assert.True(languages.Count > 1);
            var groups = new[]
            {
                languages,
                new List<string> { "avares://norlenex.Editor/Views/Themes/SkinBrushesLight.axaml", "avares://norlenex.Editor/Views/Themes/SkinBrushesDark.axaml" },
            };
            var gaps = new List<string>();
            foreach (var group in groups)
            {
                var dicts = group.Select(u => (Uri: u, Dict: (ResourceDictionary)Include(u).Loaded)).ToList();
                var keys = dicts.SelectMany(d => d.Dict.Keys).Distinct().ToList();
                foreach (var (uri, dict) in dicts)
                    foreach (var key in keys)
                        if (!dict.TryGetValue(key, out var value) || value is string s && s.Length == 0)
                            gaps.Add($"{uri}: {key}");
            }
            Assert.True(gaps.Count == 0, string.Join("\n", gaps));
        }
    }
}
