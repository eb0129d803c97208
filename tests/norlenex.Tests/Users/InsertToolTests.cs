using System;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Norlenex.Document.Views.Image;
using Norlenex.Document.Views.ViewModels.Commands;
using norlenex.Print.Series;
using Norlenex.Templates;
using Norlenex.WebApi;
using norlenex.Editor.Tools;
using norlenex.Editor.ViewModels;
using norlenex.Tests.WebApi;
using Xunit;
using static norlenex.Tests.Users.UserAccountTests;

namespace norlenex.Tests.Users
{
    /// <summary>
    /// The insert tool bar's pop-ups (logos, borders, symbols) with the stand-in's catalogues, as
    /// the label being edited gets what is picked there.
    /// </summary>
    [Collection("Editor app")]
    public class InsertToolTests : IClassFixture<StandInServer>
    {
        private readonly StandInServer _server;

        public InsertToolTests(StandInServer server)
        {
            _server = server;
        }

        /// <summary>A label open for editing (with one paragraph for a tube-marking series), and the
        /// pop-up opened beside a button of a window.</summary>
        private static (LabelViewModel Label, Window Window) Open(Popup popup, string series = null)
        {
            var app = App;
            var info = new LabelInfo { Name = popup.GetType().Name, Width = 50, Height = 30, SeriesID = series };
            if (series != null)
                info.Paragraphs.Add(new LabelInfo { Width = 50, Height = 30, SeriesID = series });
            app.AddLabel(new LabelViewModel(info), false);
            var button = new Button { Content = "insert" };
            var panel = new StackPanel();
            panel.Children.Add(button);
            panel.Children.Add(popup);
            popup.PlacementTarget = button;
            var window = new Window { Content = panel, Width = 1000, Height = 800 };
            window.Show();
            popup.IsOpen = true;
            Dispatcher.UIThread.RunJobs();
            return (app.EditingParagraph, window);
        }

        /// <summary>The pop-up's picture buttons once their images came from the stand-in.</summary>
        private static Button[] Pictures(Popup popup, int count)
        {
            Button[] buttons = null;
            WaitUntil(() => (buttons = popup.Child.GetVisualDescendants().OfType<Button>()
                .Where(b => b.Name == "ImageButton" && b.GetVisualDescendants().OfType<Image>().Any(i => i.Source != null)).ToArray()).Length >= count);
            return buttons;
        }

        /// <summary>A click on the control, in the pop-up's own window.</summary>
        private static void Click(Control control)
        {
            var root = (TopLevel)control.GetVisualRoot();
            var point = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), root)!.Value;
            root.MouseDown(point, MouseButton.Left);
            root.MouseUp(point, MouseButton.Left);
            Dispatcher.UIThread.RunJobs();
        }

        /// <summary>The wheel turned over the control, in the pop-up's own window.</summary>
        private static void Wheel(Control control)
        {
            var root = (TopLevel)control.GetVisualRoot();
            root.MouseWheel(control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), root)!.Value, new Vector(0, -1));
            Dispatcher.UIThread.RunJobs();
        }

        [AvaloniaFact]
        public void SymbolView_ListsTheSymbols_AndThePickedOneIsTheLabelsNextImage()
        {
            using var resources = new EditorResources();
            var view = new SymbolView();
            var (label, window) = Open(view);
            Assert.Contains(view.Child.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "Marks");

            // The wheel over the list scrolls it; the pop-up goes on.
            Wheel(Pictures(view, 2).First());
            Click(Pictures(view, 2).First());
            var image = Assert.IsType<ImageElement>(Assert.IsType<AddElementCommand>(label.CurrentCommand).Args);
            Assert.EndsWith(".png", image.Source);
            window.Close();
        }

        [AvaloniaFact]
        public void LogosView_ListsTheLogosOfAClassification_AndThePickedOneIsTheLabelsNextImage()
        {
            using var resources = new EditorResources();
            var view = new LogosView();
            var (label, window) = Open(view);
            // The public classification (a signed-in user's own logos come first).
            Click(view.Child.GetVisualDescendants().OfType<ListBoxItem>().Single(i => i.GetVisualDescendants().OfType<TextBlock>().Any(t => t.Text == "General")));
            Assert.Contains(view.Child.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "Signs");

            Click(Pictures(view, 1).First());
            var image = Assert.IsType<ImageElement>(Assert.IsType<AddElementCommand>(label.CurrentCommand).Args);
            Assert.EndsWith(".png", image.Source);
            window.Close();
        }

        [AvaloniaFact]
        public void MyLogo_OpenedFromAFile_IsUploadedAsMine_AndDeleted()
        {
            var app = App;
            SignUp(_server, "13900018101", "secret18");
            var logos = app.GetLogosViewModel();
            var file = Path.Combine(Path.GetTempPath(), $"mylogo{Guid.NewGuid():N}.png");
            using (var picture = new SixLabors.ImageSharp.Image<SixLabors.ImageSharp.PixelFormats.Rgba32>(8, 8))
                SixLabors.ImageSharp.ImageExtensions.SaveAsPng(picture, file);
            var name = Path.GetFileNameWithoutExtension(file);
            Norlenex.WebApi.Model.Logo Listed() => LogoApi.GetPrivateLogoList(1, 20).Data?.SingleOrDefault(l => l.logo_name == name);

            // The logo pop-up's "open picture" (LogosView.OpenButton_Click) adds the file to my logos.
            logos.Add(file);
            WaitUntil(() => Listed() != null);
            // The server holds the picture itself, not the path on this machine.
            Assert.True(File.Exists(Path.Combine(_server.DataDir, "files", Listed().logo_image.TrimStart('/'))), Listed().logo_image);

            // "My" logos list it; its remove button deletes it from the cloud.
            LogoViewModel mine = null;
            WaitUntil(() => (mine = logos.SelectedLogos.FirstOrDefault(l => l.Info.logo_name == name)) != null);
            logos.Delete(mine);
            WaitUntil(() => Listed() == null);
        }

        [AvaloniaFact]
        public void BordersView_FramesTheTubeLabelsParagraph_WithThePickedBorder()
        {
            using var resources = new EditorResources();
            var view = new BordersView();
            var (paragraph, window) = Open(view, ((int)PrinterSeriesType.TubeMarking).ToString());
            Assert.IsType<ParagraphViewModel>(paragraph);
            Assert.Contains(view.Child.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "Lines");

            Wheel(Pictures(view, 2).Last());
            Click(Pictures(view, 2).Last());
            Assert.EndsWith(".png", paragraph.Model.ContentBorder.Source);
            Assert.NotNull(paragraph.ContentBorderOriginalBitmap);
            window.Close();
        }
    }
}
