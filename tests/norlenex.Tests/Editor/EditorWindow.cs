using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Norlenex.Document.Views.Documents;
using Norlenex.Document.Views.Edit;
using Norlenex.Document.Views.ViewModels;
using Norlenex.Documents.ViewModels;
using norlenex.Tests.DocumentViews;

namespace norlenex.Tests.Editor
{
    /// <summary>
    /// A label open in the document editor, in a window of the test application, with the
    /// editor's element views (App.AddElementTemplates) registered as the program registers them.
    /// </summary>
    internal sealed class EditorWindow
    {
        private static norlenex.Editor.App _editorApp;

        public DocumentViewModel Document { get; }
        public DocumentEditor Editor { get; }
        public Window Window { get; }

        /// <summary>
        /// The editor's element views (App.AddElementTemplates) in the test application.
        /// </summary>
        internal static void AddElementTemplates()
        {
            var app = Application.Current!;
            if (_editorApp == null)
            {
                _editorApp = new norlenex.Editor.App();
                _editorApp.AddElementTemplates();
            }
            // Added for each label: the test application is not always the same one, and other
            // tests change its resources.
            foreach (var template in _editorApp.DataTemplates.Where(t => !app.DataTemplates.Contains(t)))
                app.DataTemplates.Add(template);
            foreach (var resource in _editorApp.Resources)
                app.Resources[resource.Key] = resource.Value;
        }

        /// <summary>
        /// What App.axaml gives the editor's views: the Fluent theme and the language, skin, icon
        /// and control resources (once per test application).
        /// </summary>
        internal static void AddEditorResources()
        {
            var app = Application.Current!;
            if (!app.Styles.OfType<Avalonia.Themes.Fluent.FluentTheme>().Any())
                app.Styles.Add(new Avalonia.Themes.Fluent.FluentTheme());
            foreach (var name in new[] { "Languages/zh-CN.xaml", "Views/Themes/SkinBrushesLight.axaml", "Views/Themes/Geometrys.axaml", "Views/Themes/Controls.axaml" })
            {
                var uri = new System.Uri("avares://norlenex.Editor/" + name);
                if (!app.Resources.MergedDictionaries.OfType<Avalonia.Markup.Xaml.Styling.ResourceInclude>().Any(r => r.Source == uri))
                    app.Resources.MergedDictionaries.Add(new Avalonia.Markup.Xaml.Styling.ResourceInclude(uri) { Source = uri });
            }
        }

        public EditorWindow(double width = 100, double height = 60)
        {
            AddElementTemplates();
            // The label view model zooms the label as a whole (DocumentResizeMode.Scale).
            Document = new TestLabel(new Document { Width = width, Height = height }) { ResizeMode = DocumentResizeMode.Scale };
            Editor = new DocumentEditor { DataContext = Document };
            Window = new Window { Content = Editor, Width = 1300, Height = 900 };
            Window.Show();
            Dispatcher.UIThread.RunJobs();
        }

        /// <summary>
        /// A point of the label (in its units, from its top left corner) in the window.
        /// </summary>
        public Point ToWindow(double x, double y) => Editor.ItemsPanel.TranslatePoint(new Point(x, y), Window)!.Value;

        public void Click(double x, double y, KeyModifiers modifiers = KeyModifiers.None)
        {
            var point = ToWindow(x, y);
            Window.MouseDown(point, MouseButton.Left, (RawInputModifiers)modifiers);
            Window.MouseUp(point, MouseButton.Left, (RawInputModifiers)modifiers);
            Dispatcher.UIThread.RunJobs();
        }

        public void Drag(double x0, double y0, double x1, double y1)
        {
            var from = ToWindow(x0, y0);
            var to = ToWindow(x1, y1);
            Window.MouseDown(from, MouseButton.Left);
            Window.MouseMove(new Point((from.X + to.X) / 2, (from.Y + to.Y) / 2), RawInputModifiers.LeftMouseButton);
            Window.MouseMove(to, RawInputModifiers.LeftMouseButton);
            Window.MouseUp(to, MouseButton.Left);
            Dispatcher.UIThread.RunJobs();
        }

        /// <summary>
        /// Runs a draw command of the label, then clicks where the new element goes.
        /// </summary>
        public DocumentElementViewModel Insert(System.Action draw, double x, double y)
        {
            draw();
            Dispatcher.UIThread.RunJobs();
            Click(x, y);
            return Document.Elements.Last();
        }

        public Control ViewOf(DocumentElementViewModel element) =>
            Editor.ItemsPanel.Children.OfType<DocumentElementEditContainer>().Single(c => c.DataContext == element);

        /// <summary>
        /// The rendered window as gray levels, and an element's rectangle in it (with a margin).
        /// </summary>
        public (byte[] Gray, int Width, int Height) Capture()
        {
            foreach (var element in Document.Elements)
                element.IsSelected = false;
            Dispatcher.UIThread.RunJobs();
            var frame = Window.CaptureRenderedFrame()!;
            using var locked = frame.Lock();
            int width = frame.PixelSize.Width, height = frame.PixelSize.Height;
            var raw = new int[locked.RowBytes / 4 * height];
            System.Runtime.InteropServices.Marshal.Copy(locked.Address, raw, 0, raw.Length);
            var gray = new byte[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    gray[y * width + x] = (byte)(raw[y * locked.RowBytes / 4 + x] & 0xFF);
            return (gray, width, height);
        }

        public PixelRect Area(DocumentElementViewModel element, int margin)
        {
            var view = ViewOf(element);
            // The corners in the window (a turned element's in any order).
            var corners = new[] { new Point(0, 0), new Point(view.Bounds.Width, view.Bounds.Height) }
                .Select(p => view.TranslatePoint(p, Window)!.Value).ToArray();
            int left = (int)corners.Min(p => p.X), top = (int)corners.Min(p => p.Y);
            return new PixelRect(left - margin, top - margin,
                (int)corners.Max(p => p.X) - left + 2 * margin, (int)corners.Max(p => p.Y) - top + 2 * margin);
        }
    }
}
