using System.Linq;
using Avalonia.Headless.XUnit;
using Norlenex.Document.Views.Documents;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.ViewModels;
using Norlenex.Document.Views.ViewModels.Codes;
using Norlenex.Document.Views.ViewModels.Paths;
using Norlenex.Documents;
using Norlenex.Documents.Elements.Codes;
using Norlenex.Documents.Elements.Paths;
using Xunit;

namespace norlenex.Tests.DocumentViews
{
    /// <summary>
    /// A label document as the editor's label view model (010 LabelViewModel, not in the build
    /// yet) gives it: DocumentViewModel reads the printer series' IsTubeMarkingSeries by name.
    /// </summary>
    public class TestLabel : DocumentViewModel
    {
        public TestLabel(Document document) : base(document) { }

        public bool IsTubeMarkingSeries => false;
    }

    public class DocumentViewModelTests
    {
        internal static DocumentViewModel NewLabel()
        {
            return new TestLabel(new Document { Width = 50, Height = 30 });
        }

        [AvaloniaFact]
        public void Label_TakesATextABarcodeAndAShape_AndUndoesAnEdit()
        {
            var document = NewLabel();
            document.Add(new TextElement { Text = "Price", Width = 20, Height = 5, FontSize = 12 });
            document.Add(new BarCodeElement { Text = "123456789012", Width = 30, Height = 10, Top = 8 });
            document.Add(new RectangleElement { Width = 10, Height = 10, Left = 30, Top = 15, StrokeThickness = 0.5 });

            Assert.Equal(3, document.Elements.Count);
            Assert.IsType<TextElementViewModel>(document.Elements[0]);
            Assert.IsType<BarCodeViewModel>(document.Elements[1]);
            var shape = Assert.IsType<RectangleViewModel>(document.Elements[2]);
            // The view models edit the document's own model.
            Assert.Equal(document.Elements.Select(e => e.Model), document.Model.Elements);

            shape.OnResizeStart();
            shape.Left = 5;
            shape.Width = 20;
            shape.OnResizeCompleted();
            Assert.Equal((5.0, 20.0), (shape.Model.Left, shape.Model.Width));

            document.Undo();
            Assert.Equal((30.0, 10.0), (shape.Model.Left, shape.Model.Width));
            document.Redo();
            Assert.Equal((5.0, 20.0), (shape.Model.Left, shape.Model.Width));

            // The redone move, then the shape's insertion, are undone in turn.
            document.Undo();
            document.Undo();
            Assert.Equal(2, document.Model.Elements.Count);
            Assert.DoesNotContain(shape, document.Elements);
        }

        [AvaloniaFact]
        public void NamedBackgroundColour_IsShown()
        {
            var document = NewLabel();
            document.Add(new RectangleElement { Width = 10, Height = 10, Background = null });
            var shape = document.Elements.Single();
            Assert.Null(shape.Background);

            // Red's string form is its name ("Red"), not hex.
            shape.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Colors.Red);
            Assert.Equal(Avalonia.Media.Colors.Red, shape.Background?.Color);
        }

        /// <summary>
        /// A vertical label (the carving series') lies turned on the canvas, its height across and
        /// its width down, so its auto height follows the elements' right edges (it followed their
        /// bottom edges: a text placed on the label narrowed it under the text).
        /// </summary>
        [AvaloniaFact]
        public void VerticalLabel_AutoHeight_FollowsTheElementsAcrossTheCanvas()
        {
            var document = new TestLabel(new Document { Width = 220, Height = 100, IsAutoHeight = true, DocumentDirection = DocumentDirection.Vertical });
            document.Add(new TextElement { Text = "CARVE-1", Left = 5, Top = 5, Width = 40, Height = 8, FontSize = 16 });
            document.Add(new BarCodeElement { Text = "123456789012", Left = 5, Top = 15, Width = 80, Height = 20 });

            Assert.Equal((220.0, 85.0), (document.Width, document.Height));
        }
    }
}
