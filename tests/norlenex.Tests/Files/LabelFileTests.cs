/*
 * Saves a fully filled label through the editor's save path, opens it again, and checks that every
 * label setting and element property comes back, along with the recent-files entry and its
 * preview. The tests share the App from UserAccountTests, and each one removes the label tabs it
 * adds in a finally block, so every test in the "Editor app" collection starts from the same tab
 * list. Other tests cover a file whose text is not a label, the save prompt raised by a changed
 * tab's close button, and a tab header's bound title. The helpers compare JSON snapshots path by
 * path and click a control at its centre.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using Avalonia.Headless.XUnit;
using Avalonia.Layout;
using Avalonia.Media;
using Codes.TwoDimensionalCodes;
using Newtonsoft.Json.Linq;
using Norlenex.BarCodes;
using Norlenex.Document.Views;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.Elements.Codes;
using Norlenex.Document.Views.Elements.Tables;
using Norlenex.Document.Views.Image;
using Norlenex.Documents.Elements.Codes;
using Norlenex.Documents.Elements.Image;
using Norlenex.Documents.Elements.Paths;
using Norlenex.Documents.ViewModels;
using Norlenex.Templates;
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels;
using norlenex.Editor.ViewModels.Navigates;
using norlenex.Editor.Views;
using norlenex.Tests.Labels;
using norlenex.Tests.Users;
using norlenex.Editor.ViewModels.Files;
using norlenex.Tests.Editor;
using norlenex.Tests.PrintViews;
using Xunit;
using static norlenex.Tests.Users.UserAccountTests;

namespace norlenex.Tests.Files
{
    /// <summary>
    /// A label saved to its .pl file and opened again, as the editor's Save and Open do.
    /// </summary>
    [Collection("Editor app")]
    public class LabelFileTests
    {
        /// <summary>
        /// Base64 text of a PNG image. It is written to disk as the image element's Source and also
        /// kept as its Base64String, so the element holds the same bytes both ways.
        /// </summary>
        private const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAAAAABX3VL4AAAADElEQVR4nGNg+A+EAAYAAf+T0eSJAAAAAElFTkSuQmCC";

        /// <summary>
        /// Builds a label whose settings and six elements of different kinds set many properties,
        /// so any value the file drops or rewrites shows up as a difference after reopening.
        /// </summary>
        private static LabelInfo Label(string imagePath)
        {
            var label = new LabelInfo
            {
                Name = "Shelf", Width = 60, Height = 40, PrintDirection = norlenex.Print.PrintDirection.Rotate180,
                PrintDensity = 12, PrintSpeed = 3, PaperGapTye = norlenex.Print.PaperGapType.Black,
                MirrorType = Norlenex.Documents.MirrorType.LeftRight, PageMargin = 1.5, MarginLeft = 1, MarginTop = 2,
                MarginRight = 3, MarginBottom = 4, IsAutoCut = false, TailLength = 5, OffsetX = 0.5, OffsetY = -0.5,
            };
            // The text element sets every style flag, a rotation, a lock and both colours, so each
            // of them passes through the file.
            label.Elements.Add(new TextElement
            {
                Text = "Price 4.99", Left = 2, Top = 3, Width = 30, Height = 6, FontSize = 14, FontFamily = "DejaVu Sans",
                IsBold = true, IsItalics = true, IsUnderline = true, IsStrikethrough = true, TextAlignment = TextAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center, CharacterSpacing = 0.5, LineSpacing = 1.5, IsFill = true,
                RotateAngle = 90, ZIndex = 1, IsLocked = true, Foreground = "ffff0000", Background = "ff00ff00",
                IsHorizontalMirror = true, HasElementMirror = true,
            });
            label.Elements.Add(new BarCodeElement
            {
                Text = "6901234567892", System = BarCodeSystem.EAN_13, TextPosition = TextPosition.Top,
                Left = 2, Top = 12, Width = 30, Height = 10, FontSize = 8, FontFamily = "DejaVu Sans", ZIndex = 2,
            });
            // IsPrint is false here, so the round trip must keep a value that is not the usual
            // true.
            label.Elements.Add(new TwoDimensionalCodeElement
            {
                Code = new TwoDimensionalCode { Text = "https://example.com/a", System = TwoDimensionalCodeSystem.QR_CODE, Level = 2 },
                Left = 40, Top = 2, Width = 15, Height = 15, ZIndex = 3, IsPrint = false,
            });
            label.Elements.Add(new ImageElement
            {
                Source = imagePath, Base64String = Png, ImageType = ImageType.BlackWhite, Threshold = 100,
                LockAspectRatio = true, Left = 40, Top = 20, Width = 8, Height = 8, ZIndex = 4,
            });
            label.Elements.Add(new EllipseElement
            {
                EllipseType = EllipseType.Ellipse, Left = 50, Top = 20, Width = 8, Height = 6, StrokeThickness = 0.4, IsFill = true, ZIndex = 5,
            });
            // The table's size matches its parts: row heights 6 + 8 = 14 equal Height, and column
            // widths 12 + 18 = 30 equal Width. Its first cell spans both columns.
            var table = new TableElement { Left = 2, Top = 24, Width = 30, Height = 14, BorderThickness = 0.3, ZIndex = 6 };
            table.Rows.AddRange(new[] { new TableRow { Height = 6 }, new TableRow { Height = 8 } });
            table.Columns.AddRange(new[] { new TableColumn { Width = 12 }, new TableColumn { Width = 18 } });
            table.Cells.Add(new TableCell { Row = 0, Column = 0, ColumnSpan = 2, Text = "Item", FontSize = 9, IsBold = true, TextAlignment = TextAlignment.Center });
            table.Cells.Add(new TableCell { Row = 1, Column = 0, Text = "Apples", FontSize = 8 });
            table.Cells.Add(new TableCell { Row = 1, Column = 1, Text = "2 kg", FontSize = 8, IsItalics = true });
            label.Elements.Add(table);
            return label;
        }

        /// <summary>Each property the element's JSON holds, by its path (a table's cells' too), but
        /// the Guid: a session's id of the element, which the file does not keep.</summary>
        private static void AssertSame(JObject want, object actual)
        {
            // Serializes the actual object and checks each leaf value of want at the same path, so
            // a cell's text at Cells[0].Text is checked against got's Cells[0].Text. A pair counts
            // as the same if DeepEquals holds or both print as an empty string, so null against a
            // missing path passes. Properties that only actual has are not checked.
            var got = JObject.FromObject(actual);
            var diffs = want.Descendants().OfType<JValue>().Where(v => !v.Path.EndsWith("Guid"))
                .Where(value => !JToken.DeepEquals(value, got.SelectToken(value.Path)) && !($"{value}" == "" && $"{got.SelectToken(value.Path)}" == ""))
                .Select(value => $"{actual.GetType().Name}.{value.Path}: {value} ≠ {got.SelectToken(value.Path)}").ToList();
            // All differences go into one failure message, one per line, each named by type and
            // path.
            Assert.True(diffs.Count == 0, string.Join("\n", diffs));
        }

        [AvaloniaFact]
        public void Label_IsSavedToItsFile_AndOpensWithEveryElementAndProperty()
        {
            // The shared editor app owns the tab list that OpenLabelAsync adds the opened label
            // to.
            var app = App;
            // The element views and themes, as the program's App gives them.
            EditorWindow.AddEditorResources();
            EditorWindow.AddElementTemplates();
            // A fresh folder for each run keeps its file and image apart from other runs. The
            // folder is deleted with its contents in finally.
            var dir = Path.Combine(Path.GetTempPath(), $"norlenex-{Guid.NewGuid():N}");
            Directory.CreateDirectory(dir);
            var image = Path.Combine(dir, "logo.png");
            File.WriteAllBytes(image, Convert.FromBase64String(Png));
            var path = Path.Combine(dir, "Shelf.pl");
            try
            {
                // IsChanged starts true, so the check after saving proves that the save clears it.
                var label = new LabelViewModel(Label(image)) { FilePath = path, IsChanged = true };
                // The elements as the editor holds them (a table's view model lays out its cells).
                var expected = label.Model.Elements.Select(e => (e.GetType(), JObject.FromObject(e))).ToList();
                var save = label.SaveAsync(LabelSaveType.Local);
                // The test runs synchronously, so it polls until the save task completes and does
                // not await it.
                WaitUntil(() => save.IsCompleted);
                Assert.True(save.Result);
                Assert.False(label.IsChanged);
                // A successful save puts the file first in the recent files list.
                Assert.Equal(path, FileManagerViewModel.Instance.LatestFiles.First().FilePath);
                // Its card in the Home page's recent files draws it: the barcode reads back from the card's preview.
                var card = FileManagerViewModel.Instance.LatestFileInfos.First(f => f.FullPath == path);
                // The card is initialized, and the test then waits until its preview image file
                // exists before reading it.
                card.EnsureInitialized();
                WaitUntil(() => File.Exists(card.PreviewImagePath));
                using (var preview = SixLabors.ImageSharp.Image.Load<SixLabors.ImageSharp.PixelFormats.Rgba32>(card.PreviewImagePath))
                {
                    // A grid of dots indexed [y, x] (ImageSharp's indexer takes x first). A pixel
                    // is 1 when it is more than half opaque and dark in red: opaque black (A 255,
                    // R 0) gives 1, and a transparent pixel gives 0.
                    var dots = new int[preview.Height, preview.Width];
                    for (int y = 0; y < preview.Height; y++)
                        for (int x = 0; x < preview.Width; x++)
                            dots[y, x] = preview[x, y].A > 128 && preview[x, y].R < 128 ? 1 : 0;
                    // Decoding the EAN-13 number from the grid shows the preview really drew the
                    // barcode element.
                    Assert.Equal("6901234567892", PrintSession.Read(dots, ZXing.BarcodeFormat.EAN_13));
                }
                var settings = JObject.FromObject(label.Model);
                // Elements is removed because the elements are checked one by one, together with
                // their types, below.
                settings.Remove("Elements");

                // The tabs present before opening, so Except yields only the opened tab.
                // Assert.Single fails if opening added no tab or more than one.
                var before = app.TabItems.OfType<LabelViewModel>().ToList();
                var open = app.OpenLabelAsync(path);
                WaitUntil(() => open.IsCompleted);
                var opened = Assert.Single(app.TabItems.OfType<LabelViewModel>().Except(before));
                Assert.Equal(("Shelf", path, false), (opened.Title?.ToString(), opened.FilePath, opened.IsChanged));
                opened.Scale *= 2; // zooming, as the editor fits the label to its view, is no change
                opened.Elements.First().IsSelected = true; // nor is selecting an element (a click, Tab)
                opened.DrawRectangle(); // or choosing a tool
                Assert.False(opened.IsChanged);
                AssertSame(settings, opened.Model);
                // Types must match in order before each element is compared with the snapshot at
                // the same index.
                Assert.Equal(expected.Select(e => e.Item1), opened.Model.Elements.Select(e => e.GetType()));
                for (int i = 0; i < expected.Count; i++)
                {
                    AssertSame(expected[i].Item2, opened.Model.Elements[i]);
                }
            }
            finally
            {
                // Runs even when an assert fails, so no leftover tab or temp folder reaches later
                // tests.
                NewLabelTests.RemoveLabelTabs(app);
                Directory.Delete(dir, true);
            }
        }

        [AvaloniaFact]
        public void FileThatIsNoLabel_OpensNoTab()
        {
            var app = App;
            // The file has the .pl extension, but its content is plain text, not a label.
            var path = Path.Combine(Path.GetTempPath(), $"norlenex-{Guid.NewGuid():N}.pl");
            File.WriteAllText(path, "Shelf label, 60 x 40");
            try
            {
                var before = app.TabItems.Count;
                var open = app.OpenLabelAsync(path);
                WaitUntil(() => open.IsCompleted);
                // No tab is added, and the opening flag is false again after the failed open.
                Assert.Equal(before, app.TabItems.Count);
                Assert.False(app.IsOpeningLabel);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// The close button of a changed label's tab in the main window's tab strip (LabelsTab)
        /// asks to save (CustomMessageBox, owned by the main window); No closes the tab.
        /// </summary>
        [AvaloniaFact]
        public void ChangedLabel_CloseButtonOfItsTab_AsksToSave()
        {
            // The editor resources last only for this test and are disposed when it ends.
            using var resources = new EditorResources();
            var app = App;
            // Main window taken from the app's service provider, which finally sets back to null.
            var window = norlenex.Editor.App.ServiceProvider.GetRequiredService<MainWindow>();
            try
            {
                window.DataContext = app;
                var label = new LabelViewModel(new LabelInfo { Name = "Shelf", Width = 60, Height = 40 }) { IsChanged = true };
                app.TabItems.Add(label);
                window.Show();
                Dispatcher.UIThread.RunJobs();
                var header = window.GetVisualDescendants().OfType<SimTabItemHeader>().Single(h => h.DataContext == label);
                // A changed label shows a visible "*" in its tab header.
                Assert.Contains(header.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "*" && t.IsEffectivelyVisible);
                Click(window, header.GetVisualDescendants().OfType<Button>().Single(b => b.Name == "PART_CloseButton"));
                // The save prompt must be the only CustomMessageBox owned by the main window.
                var box = Assert.Single(window.OwnedWindows.OfType<CustomMessageBox>());
                Assert.Contains(box.GetVisualDescendants().OfType<TextBlock>(), t => t.Text?.StartsWith("Shelf") == true);
                Click(box, box.GetVisualDescendants().OfType<Button>().Single(b => b.Name == "NoButton" && b.IsEffectivelyVisible));
                // Closing happens after the click handlers run, so the test polls for it. FilePath
                // stays null, which shows that No did not save.
                WaitUntil(() => !app.TabItems.Contains(label));
                Assert.Null(label.FilePath);
            }
            finally
            {
                // As the start-up test leaves the main window (StartUpTests): hidden, without its
                // views and actions, and the container let go.
                foreach (var owned in window.OwnedWindows.ToList())
                    owned.Close();
                window.Hide();
                window.Content = null;
                NewLabelTests.RemoveLabelTabs(app);
                // Uses reflection to clear the private DoActionRequest field of the ActionManager
                // instance.
                typeof(ActionManager).GetField(nameof(ActionManager.DoActionRequest), BindingFlags.Instance | BindingFlags.NonPublic)!
                    .SetValue(ActionManager.Instance, null);
                // Sets the static ServiceProvider back to null, so a later test gets a new
                // container.
                typeof(norlenex.Editor.App).GetProperty(nameof(norlenex.Editor.App.ServiceProvider))!.SetValue(null, null);
            }
        }

        /// <summary>
        /// A tab's header (LabelsTab binds its Text to the label's title) takes the title as its
        /// content too.
        /// </summary>
        [AvaloniaFact]
        public void TabHeader_TakesTheBoundTitleAsItsContent()
        {
            _ = App; // a label reads the editor's series list
            var header = new SimTabItemHeader { DataContext = new LabelViewModel(new LabelInfo { Name = "Shelf", Width = 60, Height = 40 }) };
            // The binding reads Title from the header's DataContext, the label view model.
            header.Bind(SimTabItemHeader.TextProperty, new Avalonia.Data.Binding(nameof(LabelViewModel.Title)));
            Assert.StartsWith("Shelf", header.Text);
            // Setting Text also sets Content to the same title.
            Assert.Equal(header.Text, header.Content);
            // One stroke thickness value becomes a uniform BorderThickness: 2.0 gives Thickness(2)
            // on all four sides.
            header[SimTabItemHeader.BorderStrokeThicknessProperty] = 2.0;
            Assert.Equal(new Thickness(2), header.BorderThickness);
        }

        private static void Click(Window window, Control control)
        {
            // The control's centre in window coordinates. TranslatePoint gives null when the
            // control is not in the window's visual tree, and .Value then throws.
            var point = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;
            // A press and a release at the same point make a click for the window's input
            // handling.
            window.MouseDown(point, MouseButton.Left);
            window.MouseUp(point, MouseButton.Left);
            // Runs queued UI work, so whatever the click set off has happened before the caller
            // checks.
            Dispatcher.UIThread.RunJobs();
        }
    }
}
