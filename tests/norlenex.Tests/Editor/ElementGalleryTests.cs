/*
 * Runs every insert tool in one editor window. Each tool inserts one element with a click at (10,
 * 10), and the rendered frame must show more than 20 dark pixels around that element. The tool's
 * steps are then undone until the label is empty, so the next tool starts with no elements. A
 * picture file is written to the temporary folder for the Image tool and deleted at the end. A
 * second test checks that a click on an element that is already selected adds the new element and
 * does not pick the old one.
 */
using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Codes.TwoDimensionalCodes;
using Norlenex.Document.Views.ViewModels;
using Norlenex.Document.Views.ViewModels.Codes;
using Xunit;

namespace norlenex.Tests.Editor
{
    /// <summary>
    /// Every insert tool of the vertical tool bar and its shapes menu gives an element that the
    /// canvas draws with the editor's element views.
    /// </summary>
    public class ElementGalleryTests
    {
        // The tool bar's draw commands, then DrawElementCommand's parameters in VerticalToolBarView
        // and ShapesMenu.
        private static readonly string[] Tools =
        {
            "Text", "BarCode", "QR", "DataMatrix", "PDF417", "DateTime", "Line", "Table", "Image",
            "SerialNumber", "LineWithCaps.None_Arrow", "LineWithCaps.SolidArrow_SolidArrow",
            "LineWithCaps.Arrow_Arrow", "LineWithCaps.None_SolidArrow", "Rectangle.Normal",
            "Rectangle.Round", "Rectangle.Sunken", "Rectangle.Bevel", "Rectangle.ContraAngle",
            "Square", "Triangle", "Triangle.LeftTop", "Triangle.RightBottom", "Ellipse", "Circle",
            "Ring", "Frame", "Parallelogram", "Arc.Quarter", "Arc.Half", "Sector.Quarter",
            "Sector.Half", "Arch.Quarter", "Arch.Half", "Trapezoid", "Cross", "Chord", "Crescent",
            "NoSymbol", "Heart", "LShape", "TShape", "UShape", "Brackets", "CornerMask",
            "RegularPolygon.3", "RegularPolygon.6", "RegularPolygon.8", "Star.4", "Star.5",
            "Star.24", "Carving.Triangle", "Carving.Rectangle", "Carving.RoundRectangle",
            "Carving.Ellipse", "Carving.LeftArrow", "Carving.RightArrow",
        };

        [AvaloniaFact]
        public void EachInsertTool_GivesAnElementTheCanvasDraws()
        {
            // The Guid gives each run its own file name.
            var image = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"norlenex-{System.Guid.NewGuid():N}.png");
            // A 2×2 black and white picture.
            System.IO.File.WriteAllBytes(image, System.Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAAAAABX3VL4AAAADElEQVR4nGNg+A+EAAYAAf+T0eSJAAAAAElFTkSuQmCC"));
            try
            {
                // A single window serves every tool, so each loop must end with no elements
                // (checked at the end of the loop).
                var label = new EditorWindow(100, 60);
                var document = label.Document;
                foreach (var tool in Tools)
                {
                    // The three two-dimensional codes share one draw command and get their code
                    // system after the insert. Any name not listed is passed to DrawElement, for
                    // example "Star.5" or "Rectangle.Round".
                    System.Action draw = tool switch
                    {
                        "Text" => document.DrawText,
                        "BarCode" => document.DrawBarCode,
                        "QR" or "DataMatrix" or "PDF417" => document.DrawTwoDimensionalCode,
                        "DateTime" => document.DrawDateTime,
                        "Line" => document.DrawLine,
                        "Table" => () => document.DrawTable(3, 3),
                        "Image" => () => document.DrawImage(image),
                        _ => () => document.DrawElement(tool),
                    };
                    var element = label.Insert(draw, 10, 10);
                    // The tool name is the assertion's message, so a failure names the tool.
                    Assert.True(document.Elements.Count == 1, tool);
                    // QR keeps the code system the draw command gives it.
                    if (element is TwoDimensionalCodeViewModel code && tool != "QR")
                        code.CodeSystem = tool == "PDF417" ? TwoDimensionalCodeSystem.PDF_417 : TwoDimensionalCodeSystem.DATA_MATRIX;
                    if (element is ImageViewModel)
                        element.Width = element.Height = 20;

                    // Capture clears every selection first, so the element's selection marks are
                    // not counted as dark pixels.
                    var frame = label.Capture();
                    // No view would show the view model's type name (Avalonia's fallback).
                    Assert.DoesNotContain(label.ViewOf(element).GetVisualDescendants().OfType<TextBlock>(), t => t.Text == element.ToString());
                    // The element's rectangle in the window, widened by 2 pixels on each side.
                    var area = label.Area(element, 2);
                    int dark = 0;
                    // A gray level below 128 counts as dark.
                    for (int y = area.Y; y < area.Bottom; y++)
                        for (int x = area.X; x < area.Right; x++)
                            if (frame.Gray[y * frame.Width + x] < 128)
                                dark++;
                    // More than 20 dark pixels means the element's view drew something.
                    Assert.True(dark > 20, $"{tool}: {dark} dark pixels");

                    // The insert (and the code system's changes) is undone, so each element is drawn
                    // alone.
                    for (int i = 0; i < 6 && document.Elements.Count > 0; i++)
                        document.Undo();
                    Assert.True(document.Elements.Count == 0, tool);
                }
            }
            finally
            {
                // The file is removed even when an assertion above fails.
                System.IO.File.Delete(image);
            }
        }

        [AvaloniaFact]
        public void ClickOnASelectedElement_InsertsTheNewOne()
        {
            var label = new EditorWindow();
            // The new text is selected, and the next click falls on it.
            var text = label.Insert(label.Document.DrawText, 2, 2);
            Assert.True(text.IsSelected);
            // The click at (4, 4) is on the selected text, yet it places the code there.
            var qr = label.Insert(label.Document.DrawTwoDimensionalCode, 4, 4);
            var line = label.Insert(() => label.Document.DrawElement("LineWithCaps.None_Arrow"), 6, 6);

            // Three inserts give three elements in the order they were inserted, with none
            // replaced.
            Assert.Equal(new[] { text, qr, line }, label.Document.Elements);
            // Rounding to 6 places removes the error left by turning window pixels back into label
            // units.
            Assert.Equal((2.0, 2.0), (System.Math.Round(text.Left, 6), System.Math.Round(text.Top, 6)));
            Assert.Equal((4.0, 4.0), (System.Math.Round(qr.Left, 6), System.Math.Round(qr.Top, 6)));
            // Only the last element inserted stays selected.
            Assert.True(line.IsSelected && !qr.IsSelected);
        }
    }
}
