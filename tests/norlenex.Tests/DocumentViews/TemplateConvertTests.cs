/*
 * Checks that a label turned into a template by TemplateConvert.ToTemplate and read back by
 * ToLabelInfo keeps its size, its elements in order with their types and main properties, and its
 * paragraphs. The second test gives the label a page margin of 5 and the paragraph none, and
 * requires the paragraph's element to keep its own position.
 */
using System.Linq;
using Avalonia.Headless.XUnit;
using Norlenex.BarCodes;
using Norlenex.Document.Views.Elements;
using Norlenex.Documents.Elements.Codes;
using Norlenex.Documents.Elements.Paths;
using Norlenex.Templates;
using Xunit;

namespace norlenex.Tests.DocumentViews
{
    public class TemplateConvertTests
    {
        [AvaloniaFact]
        public void Label_SavedAsTemplate_OpensWithTheSameElements()
        {
            var label = new LabelInfo { Width = 50, Height = 30 };
            label.Elements.Add(new TextElement { Text = "Price", Left = 2, Top = 3, Width = 20, Height = 5, FontSize = 12, FontFamily = "Arial" });
            label.Elements.Add(new BarCodeElement { Text = "123456789012", System = BarCodeSystem.EAN_13, Left = 2, Top = 10, Width = 30, Height = 10 });
            label.Elements.Add(new RectangleElement { Left = 35, Top = 15, Width = 10, Height = 8, CornerRadius = 1 });

            // Elements are read back by index below, so the round trip must keep their order as
            // well as their types.
            var opened = TemplateConvert.ToLabelInfo(TemplateConvert.ToTemplate(label));

            // The tuples compare doubles exactly, so the round trip may not scale or round the
            // label's size: 50 must come back as 50.0.
            Assert.Equal((50.0, 30.0), (opened.Width, opened.Height));
            var text = Assert.IsType<TextElement>(opened.Elements[0]);
            Assert.Equal(("Price", 20.0), (text.Text, text.Width));
            var code = Assert.IsType<BarCodeElement>(opened.Elements[1]);
            Assert.Equal(("123456789012", BarCodeSystem.EAN_13), (code.Text, code.System));
            var shape = Assert.IsType<RectangleElement>(opened.Elements[2]);
            Assert.Equal((35.0, 15.0, 10.0, 8.0), (shape.Left, shape.Top, shape.Width, shape.Height));
        }

        [AvaloniaFact]
        public void TubeParagraph_AddedAfterTheLabelsMargin_OpensWithItsElementsInPlace()
        {
            // A paragraph added in the editor keeps margin 0 while the label has 5 (LabelViewModel's CreateNewParagraphCommand).
            var label = new LabelInfo { Width = 40, Height = 9, PageMargin = 5 };
            var paragraph = new LabelInfo { Width = 40, Height = 9 };
            paragraph.Elements.Add(new TextElement { Text = "L1", Left = 2, Top = 1, Width = 10, Height = 5, FontSize = 12, FontFamily = "Arial" });
            // The label's margin of 5 and the paragraph's margin of 0 now differ, which is the
            // case this test covers.
            label.Paragraphs.Add(paragraph);

            var opened = TemplateConvert.ToLabelInfo(TemplateConvert.ToTemplate(label));

            // Exactly one paragraph holding exactly one element must come back; a missing or
            // duplicated one fails here.
            var text = Assert.IsType<TextElement>(Assert.Single(opened.Paragraphs).Elements.Single());
            // Any shift by the label's margin of 5 would move the text off (2, 1).
            Assert.Equal((2.0, 1.0), (text.Left, text.Top));
        }
    }
}
