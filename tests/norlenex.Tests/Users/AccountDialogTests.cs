/*
 * Runs the editor's account-related windows inside the headless test application. One test checks
 * that the program's AppBuilder callback installs Avalonia's scheduler for ReactiveUI. Another
 * checks that the message box takes its colours from the dark skin. A third checks that typing
 * into the sign-up view's code box reaches its view model. EditorResources moves the editor App's
 * merged dictionaries, with the skin include swapped for the requested one, along with its own
 * resources and its styles, into the running application. Its Dispose removes those same
 * instances, so each test wraps its views in a using block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using Avalonia.VisualTree;
using MsBox.Avalonia.Enums;
using norlenex.Editor;
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels.Users;
using ReactiveUI;
using Xunit;

namespace norlenex.Tests.Users
{
    /// <summary>
    /// The account windows as the program shows them: the program's start-up wiring, themes and
    /// the sign-up view's input.
    /// </summary>
    [Collection("Editor app")]
    public class AccountDialogTests
    {
        [AvaloniaFact]
        public void StartUp_HandsTheWindowsReactiveCommandsToTheUIThread()
        {
            // SimpleWindow's close button runs a ReactiveCommand, whose state changes arrive on
            // ReactiveUI's main-thread scheduler (a worker thread, which threw, unless set up).
            var scheduler = RxApp.MainThreadScheduler;
            // The finally restores the earlier scheduler, so later tests do not run on the one
            // this test installs.
            try
            {
                // Program is found by its type name, and its static BuildAvaloniaApp is invoked
                // with no arguments.
                var builder = (AppBuilder)typeof(norlenex.Editor.App).Assembly.GetType("norlenex.Editor.Program")!
                    .GetMethod("BuildAvaloniaApp")!.Invoke(null, null)!;
                // Only the after-platform-services callback runs, not a full start, so the
                // assertion sees just what that callback sets.
                builder.AfterPlatformServicesSetupCallback(builder);
                Assert.IsType<AvaloniaScheduler>(RxApp.MainThreadScheduler);
            }
            finally
            {
                RxApp.MainThreadScheduler = scheduler;
            }
        }

        [AvaloniaFact]
        public void MessageBox_InTheDarkSkin_TakesTheSkinsColours()
        {
            using var resources = new EditorResources("SkinBrushesDark");
            var box = CustomMessageBox.GetNewInstance("Shelf labels", null, ButtonEnum.OkCancel);
            // Jobs run after Show so the template and layout exist before the visual tree is
            // searched.
            box.Show();
            Dispatcher.UIThread.RunJobs();
            var background = (ISolidColorBrush)box.ContentBackground;
            // Single fails unless exactly one TextBlock shows the message text.
            var text = ((ISolidColorBrush)box.GetVisualDescendants().OfType<TextBlock>().Single(t => t.Text == "Shelf labels").Foreground!).Color;
            Assert.Equal(((ISolidColorBrush)box.FindResource("Panel.Background")!).Color, background.Color);
            Assert.Equal(((ISolidColorBrush)box.FindResource("Panel.Header.Foreground")!).Color, ((ISolidColorBrush)box.TitleBarForeground).Color);
            // The text must differ from the background, or it could not be read.
            Assert.NotEqual(background.Color, text);
            box.Close();
        }

        [AvaloniaFact]
        public void SignUpView_TakesTheCodeTypedIntoItsCodeBox()
        {
            // Read only for its side effects; the value is discarded.
            _ = UserAccountTests.App;
            using var resources = new EditorResources();
            var view = new RegistView();
            var window = new Window { Content = view, Width = 1300, Height = 800 };
            window.Show();
            Dispatcher.UIThread.RunJobs();

            // A click at the box's left, where its empty text area is, then the code.
            var box = view.GetVisualDescendants().OfType<VerifyCodeBox>().Single();
            // The point lies 20 from the box's left, halfway down, and is translated to window
            // coordinates because the headless mouse calls take window points.
            var point = box.TranslatePoint(new Point(20, box.Bounds.Height / 2), window)!.Value;
            window.MouseDown(point, MouseButton.Left);
            window.MouseUp(point, MouseButton.Left);
            window.KeyTextInput("350426");
            Dispatcher.UIThread.RunJobs();

            Assert.Equal("350426", ((RegistViewModel)view.DataContext!).VerifyCode);
            window.Close();
        }
    }

    /// <summary>
    /// The editor's resources and styles (what App.axaml loads, with the given skin) in the test
    /// application while a test shows the program's views; taken out again afterwards.
    /// </summary>
    internal sealed class EditorResources : IDisposable
    {
        /// <summary>
        /// The exact instances added are kept so Dispose removes only these.
        /// </summary>
        private readonly List<IResourceProvider> _dictionaries = new();
        private readonly List<IStyle> _styles = new();

        public EditorResources(string skin = "SkinBrushesLight")
        {
            var app = Application.Current!;
            // A separate editor App whose Initialize loads its XAML serves only as the source of
            // resources and styles.
            var editor = new norlenex.Editor.App();
            editor.Initialize();
            var skinUri = new Uri($"avares://norlenex.Editor/Views/Themes/{skin}.axaml");
            // The list is copied because the loop removes from the collection it walks.
            foreach (var dictionary in editor.Resources.MergedDictionaries.ToList())
            {
                editor.Resources.MergedDictionaries.Remove(dictionary);
                _dictionaries.Add(dictionary is ResourceInclude { Source: var source } && source!.ToString().Contains("SkinBrushes")
                    ? new ResourceInclude(skinUri) { Source = skinUri } : dictionary);
            }
            // The editor's top-level entries are copied key by key into a fresh dictionary,
            // because the editor's Resources object itself is not moved.
            var own = new ResourceDictionary();
            foreach (var resource in editor.Resources.ToList())
                own[resource.Key] = resource.Value;
            _dictionaries.Add(own);
            _dictionaries.ForEach(app.Resources.MergedDictionaries.Add);
            foreach (var style in editor.Styles.ToList())
            {
                // Each style leaves the editor's collection before it joins the application's.
                editor.Styles.Remove(style);
                _styles.Add(style);
                app.Styles.Add(style);
            }
        }

        public void Dispose()
        {
            var app = Application.Current!;
            // Removal is by reference, so dictionaries the application held beforehand stay in
            // place.
            _dictionaries.ForEach(d => app.Resources.MergedDictionaries.Remove(d));
            _styles.ForEach(s => app.Styles.Remove(s));
        }
    }
}
