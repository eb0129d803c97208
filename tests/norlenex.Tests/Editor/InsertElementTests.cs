using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Codes.TwoDimensionalCodes;
using Norlenex.BarCodes;
using Norlenex.Document.Views.Controls;
using Norlenex.Document.Views.ViewModels;
using Norlenex.Document.Views.ViewModels.Codes;
using Norlenex.Documents.Elements.Paths;
using Xunit;
using ZXing;
using ZXing.Common;

namespace norlenex.Tests.Editor
{
    /// <summary>
    /// Elements inserted with the label's draw commands and a click on the canvas, shown by the
    /// editor's element views.
    /// </summary>
    public class InsertElementTests
    {
        /// <summary>
        /// Reads the code drawn in an area of the rendered window.
        /// </summary>
        private static string Read((byte[] Gray, int Width, int Height) frame, Avalonia.PixelRect area, BarcodeFormat format)
        {
            var pixels = new byte[area.Width * area.Height];
            for (int y = 0; y < area.Height; y++)
                for (int x = 0; x < area.Width; x++)
                    pixels[y * area.Width + x] = frame.Gray[(area.Y + y) * frame.Width + area.X + x];
            var source = new RGBLuminanceSource(pixels, area.Width, area.Height, RGBLuminanceSource.BitmapFormat.Gray8);
            var hints = new Dictionary<DecodeHintType, object>
            {
                [DecodeHintType.POSSIBLE_FORMATS] = new[] { format },
                [DecodeHintType.TRY_HARDER] = true,
            };
            return new MultiFormatReader().decode(new BinaryBitmap(new HybridBinarizer(source)), hints)?.Text;
        }

        [AvaloniaFact]
        public void TextEan13AndQrCode_AreInsertedAndDrawnWithTheirModules()
        {
            var label = new EditorWindow();
            var document = label.Document;

            var text = Assert.IsType<TextElementViewModel>(label.Insert(document.DrawText, 2, 2));
            var barcode = Assert.IsType<BarCodeViewModel>(label.Insert(document.DrawBarCode, 2, 20));
            var qr = Assert.IsType<TwoDimensionalCodeViewModel>(label.Insert(document.DrawTwoDimensionalCode, 60, 2));
            Assert.Equal(new DocumentElementViewModel[] { text, barcode, qr }, document.Elements);
            Assert.Equal((2.0, 20.0), (System.Math.Round(barcode.Left, 6), System.Math.Round(barcode.Top, 6)));

            // The properties panel's edits: the text, the barcode's system and its digits.
            text.Text = "Price 4.99";
            barcode.CodeSystem = BarCodeSystem.EAN_13;
            barcode.Text = "590123412345";
            qr.Text = "https://example.org/item/42";
            Assert.True(barcode.IsValid);

            var frame = label.Capture();
            Assert.Equal("Price 4.99", label.ViewOf(text).GetVisualDescendants().OfType<CustomTextBlock>().Single().Text);
            // EAN-13 adds the check digit (7) to the twelve digits given.
            Assert.Equal("5901234123457", Read(frame, label.Area(barcode, 20), BarcodeFormat.EAN_13));
            Assert.Equal("https://example.org/item/42", Read(frame, label.Area(qr, 20), BarcodeFormat.QR_CODE));
        }

        [AvaloniaFact]
        public void DoubleClickedText_IsEditedInPlace()
        {
            var label = new EditorWindow();
            var text = Assert.IsType<TextElementViewModel>(label.Insert(label.Document.DrawText, 2, 2));
            label.Click(20, 30);
            label.Click(4, 4);
            label.Click(4, 4);
            Assert.True(text.IsEditing);
            var box = label.ViewOf(text).GetVisualDescendants().OfType<EditTextBox>().Single();
            Assert.True(box.IsEffectivelyVisible);

            box.Text = "Net 250 g";
            Assert.Equal("Net 250 g", text.Text);
            text.IsEditing = false;
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            Assert.Equal("Net 250 g", label.ViewOf(text).GetVisualDescendants().OfType<CustomTextBlock>().Single().Text);
        }

        [AvaloniaFact]
        public void DoubleClickedText_ShowsItsTextInTheEditBox_AndKeepsWhatIsTyped()
        {
            // The edit box's theme (CustemEditBoxStyle) is one of the editor's control themes.
            EditorWindow.AddEditorResources();
            var label = new EditorWindow(50, 30);
            var text = Assert.IsType<TextElementViewModel>(label.Insert(label.Document.DrawText, 2, 2));
            text.Text = "Hello";
            label.Click(20, 25);
            label.Click(4, 4);
            label.Click(4, 4);

            // The box shows the element's text where the element is (the TextBox theme's
            // padding and minimum size, in millimetres there, put it outside).
            var view = label.ViewOf(text);
            var box = view.GetVisualDescendants().OfType<EditTextBox>().Single();
            var presenter = box.GetVisualDescendants().OfType<TextPresenter>().Single();
            var shown = new Rect(presenter.TranslatePoint(default, view)!.Value, presenter.Bounds.Size);
            Assert.Equal("Hello", presenter.Text);
            Assert.True(new Rect(view.Bounds.Size).Inflate(0.01).Contains(shown), $"the edit box's text at {shown}");

            PrintViews.PrintSession.Until(() => box.IsFocused, "the edit box took no focus", 5);
            // CustomTextBox hides the presenter's caret and blinks its own (PART_CustomCaret).
            var caret = box.GetVisualDescendants().OfType<Border>().Single(b => b.Name == "PART_CustomCaret");
            PrintViews.PrintSession.Until(() => caret.IsVisible && caret.Background != null, "the edit box shows no caret", 5);
            label.Window.KeyTextInput("AB");
            label.Click(40, 25);
            Assert.False(text.IsEditing);
            Assert.Equal("HelloAB", text.Text);
            Assert.Equal("HelloAB", label.ViewOf(text).GetVisualDescendants().OfType<CustomTextBlock>().Single().Text);
        }

        [AvaloniaFact]
        public void Ean13WithLetters_DrawsNoBars_AndShowsTheInvalidValueTip()
        {
            var label = new EditorWindow();
            var barcode = Assert.IsType<BarCodeViewModel>(label.Insert(label.Document.DrawBarCode, 2, 2));
            barcode.CodeSystem = BarCodeSystem.EAN_13;
            // The red tip over the bars (its text is the language resource BarCode.InvalidValueTip).
            TextBlock Tip() => label.ViewOf(barcode).GetVisualDescendants().OfType<TextBlock>().Single(t => t.Foreground == Avalonia.Media.Brushes.Red);

            barcode.Text = "59012341234A";
            var frame = label.Capture();
            Assert.False(barcode.IsValid);
            Assert.Null(((DefaultBarCodeDetailViewModel)barcode.Detail).Geometry);
            Assert.True(Tip().IsVisible);
            Assert.Null(Read(frame, label.Area(barcode, 20), BarcodeFormat.EAN_13));

            barcode.Text = "590123412345";
            label.Capture();
            Assert.True(barcode.IsValid);
            Assert.False(Tip().IsVisible);

            // Typed into the properties panel (InputText), letters are refused; digits are taken.
            barcode.InputText = "59012341234A";
            Assert.Equal("590123412345", barcode.Text);
            barcode.InputText = "4006381333931";
            Assert.Equal("4006381333931", barcode.Text);
        }

        [AvaloniaFact]
        public void DraggedRectangle_TakesTheDraggedSize()
        {
            var label = new EditorWindow();
            label.Document.DrawRectangle();
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            label.Drag(10, 10, 47, 33);
            var rectangle = label.Document.Elements.Last();
            Assert.Equal((10.0, 10.0, 37.0, 23.0), (System.Math.Round(rectangle.Left, 1), System.Math.Round(rectangle.Top, 1),
                System.Math.Round(rectangle.Width, 1), System.Math.Round(rectangle.Height, 1)));
        }

        [AvaloniaFact]
        public void ClickedCircleAndEllipse_InATubeParagraph_TakeEqualAndWiderSides()
        {
            var info = new Norlenex.Templates.LabelInfo { Width = 40, Height = 12 };
            info.Paragraphs = new List<Norlenex.Templates.LabelInfo> { new() { Width = 40, Height = 12 } };
            _ = norlenex.Tests.Users.UserAccountTests.App; // a label reads the editor's series list
            var paragraph = new norlenex.Editor.ViewModels.LabelViewModel(info).EditingParagraph;
            // As the insert action hands the element to the paragraph, then a click without a drag.
            DocumentElementViewModel Placed(EllipseType type)
            {
                paragraph.DrawingElement = paragraph.GetViewModel(new EllipseElement { EllipseType = type }, null, true);
                var element = paragraph.DrawingElement;
                paragraph.DrawCompleted(new Rect(2, 2, 0, 0));
                return element;
            }
            var circle = Placed(EllipseType.Circle);
            var ellipse = Placed(EllipseType.Ellipse);
            Assert.Equal(circle.Height, circle.Width, 6);
            Assert.Equal(ellipse.Height * 1.2, ellipse.Width, 6);
        }

        [AvaloniaFact]
        public void CircleDraggedUpAndLeft_KeepsTheCornerWhereTheDragBegan()
        {
            var label = new EditorWindow();
            label.Document.DrawCircle();
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            // The drag spans 30 by 10: the circle is 10 across, its lower right corner at the start.
            label.Drag(40, 30, 10, 20);
            var circle = label.Document.Elements.Last();
            Assert.Equal((30.0, 20.0, 10.0, 10.0), (System.Math.Round(circle.Left, 1), System.Math.Round(circle.Top, 1),
                System.Math.Round(circle.Width, 1), System.Math.Round(circle.Height, 1)));
        }

        [AvaloniaFact]
        public void SerialNumber_TakesTheWidthOfItsTextOnOneLine()
        {
            var label = new EditorWindow(50, 30);
            var serial = Assert.IsType<SerialNumberViewModel>(label.Insert(() => label.Document.DrawElement("SerialNumber"), 5, 5));
            (double width, double height) placed = (serial.Width, serial.Height);

            // The properties panel's prefix: "SN-1" stays on one line, as wide as its four characters.
            serial.Prefix = "SN-";
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            Assert.Equal("SN-1", serial.Text);
            Assert.Equal(placed.height, serial.Height);
            Assert.True(serial.Width > 3 * placed.width, $"{serial.Width} mm wide");
            Assert.True(label.ViewOf(serial).Bounds.Height < 2 * placed.height);
        }

        [AvaloniaFact]
        public void ToolBarTextStyles_AreDrawnInTheElement()
        {
            var label = new EditorWindow();
            var text = Assert.IsType<TextElementViewModel>(label.Insert(label.Document.DrawText, 2, 2));
            // The dark pixels in the text's area, and the longest dark run of a pixel row there (a
            // line spans the text).
            (int Dark, int Run) Measure()
            {
                var frame = label.Capture();
                var area = label.Area(text, 0);
                int dark = 0, longest = 0;
                for (int y = area.Y; y < area.Bottom; y++)
                {
                    int run = 0;
                    for (int x = area.X; x < area.Right; x++)
                    {
                        bool isDark = frame.Gray[y * frame.Width + x] < 128;
                        dark += isDark ? 1 : 0;
                        run = isDark ? run + 1 : 0;
                        longest = System.Math.Max(longest, run);
                    }
                }
                return (dark, longest);
            }

            text.Text = "||||";
            var plain = Measure();
            // The properties panel's middle text direction turns each glyph a quarter turn: the
            // upright strokes lie down.
            text.TextDirection = text.TextDirections[1];
            Assert.True(Measure().Run > 3 * plain.Run, $"{plain.Run} pixels upright");
            text.TextDirection = norlenex.Util.TextDirection.Horizontal;
            // The horizontal tool bar's buttons (AppViewModel.EditCommand) on the selected text.
            text.IsSelected = true;
            label.Document.Edit("IsUnderLine");
            var underlined = Measure();
            Assert.True(underlined.Run > 3 * plain.Run, $"{plain.Run} pixels without the line");
            // Mirrored about its centre, the text stays in its box.
            text.IsSelected = true;
            label.Document.Edit("IsHorizontalMirror");
            Assert.True(text.IsHorizontalMirror);
            Assert.InRange(Measure().Dark, underlined.Dark * 9 / 10, underlined.Dark * 11 / 10);
            // Inverse: light text on a dark box.
            text.IsSelected = true;
            label.Document.Edit("IsAntiWhite");
            var area = label.Area(text, 0);
            Assert.True(Measure().Dark > area.Width * area.Height / 2);
        }
    
        [AvaloniaFact]
        public void CodeSystemChange_IsUndoneInOneStep_ThenTheInsert()
        {
            var label = new EditorWindow();
            var document = label.Document;
            var code = Assert.IsType<TwoDimensionalCodeViewModel>(label.Insert(document.DrawTwoDimensionalCode, 2, 2));
            code.CodeSystem = TwoDimensionalCodeSystem.DATA_MATRIX;

            // Undoing the change sets the code system back without recording that as a change.
            document.Undo();
            Assert.Equal(TwoDimensionalCodeSystem.QR_CODE, code.CodeSystem);
            document.Undo();
            Assert.Empty(document.Elements);
            document.Redo();
            document.Redo();
            Assert.Equal(TwoDimensionalCodeSystem.DATA_MATRIX, Assert.IsType<TwoDimensionalCodeViewModel>(Assert.Single(document.Elements)).CodeSystem);
        }
    }
}
