/*
 * Runs the document view model's commands on a label holding a text and a rectangle: cut and paste
 * with their undo and redo, an undo history capped at MaxOperationRecordCount, and combining,
 * turning and separating a group. NewLabel returns the document with both element view models so
 * each test can select them and compare their positions.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Headless.XUnit;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.ViewModels;
using Norlenex.Documents.Elements.Paths;
using Xunit;

namespace norlenex.Tests.DocumentViews
{
    /// <summary>
    /// Undo and redo, the clipboard, and grouping, as the editor's commands run them.
    /// </summary>
    public class EditingTests
    {
        private static (DocumentViewModel Document, DocumentElementViewModel Text, DocumentElementViewModel Shape) NewLabel()
        {
            var document = DocumentViewModelTests.NewLabel();
            // The positions are chosen so that the group's bounds and its turned layout below work
            // out to round numbers.
            document.Add(new TextElement { Text = "Price", Left = 2, Top = 3, Width = 20, Height = 5, FontSize = 12 });
            document.Add(new RectangleElement { Left = 30, Top = 12, Width = 10, Height = 8 });
            return (document, document.Elements[0], document.Elements[1]);
        }

        [AvaloniaFact]
        public void CutAndPaste_AtAPoint_AreUndoneInTurn()
        {
            var (document, text, shape) = NewLabel();
            shape.IsSelected = true;

            // Cut takes only the selected rectangle out of the document and leaves something to
            // paste.
            document.Cut();
            Assert.Equal(new[] { text }, document.Elements);
            Assert.True(document.CanPaste);

            // The pasted element's top-left goes to the given point and it keeps its 10 × 8 size.
            document.Paste(new Point(5, 15));
            var pasted = Assert.Single(document.Elements.Except(new[] { text }));
            // The paste inserts a copy of the cut model, selected, rather than the cut model
            // itself.
            Assert.NotSame(shape.Model, pasted.Model);
            Assert.IsType<RectangleElement>(pasted.Model);
            Assert.Equal((5.0, 15.0, 10.0, 8.0), (pasted.Left, pasted.Top, pasted.Width, pasted.Height));
            Assert.True(pasted.IsSelected);

            // The first undo removes the paste, and the second restores the cut rectangle and its
            // model.
            document.Undo();
            Assert.Equal(new[] { text }, document.Elements);
            document.Undo();
            Assert.Contains(shape, document.Elements);
            Assert.Equal(2, document.Model.Elements.Count);

            // Redo applies the cut again.
            document.Redo();
            Assert.DoesNotContain(shape, document.Elements);
        }

        [AvaloniaFact]
        public void UndoHistory_KeepsTheLastTwentySteps()
        {
            var (document, _, shape) = NewLabel();
            for (int step = 1; step <= 25; step++)
            {
                // Each start and complete pair records one move, so the loop makes 25 operations
                // on top of the two insertions.
                shape.OnResizeStart();
                shape.Left = 30 + step;
                shape.OnResizeCompleted();
            }

            // The history holds no more operations than the cap, however many were made.
            Assert.Equal(DocumentViewModel.MaxOperationRecordCount, document.Operations.Count);
            // Undoing more often than the history holds leaves the document where the oldest kept
            // operation found it.
            for (int step = 0; step < 30; step++)
                document.Undo();
            // The five oldest moves (and the two insertions) fell out of the history.
            Assert.Equal(35.0, shape.Left);
            // The insertions fell out of the history, so both elements stay.
            Assert.Equal(2, document.Elements.Count);
        }

        [AvaloniaFact]
        public void Combine_GroupsTheSelection_AndSeparatingPutsItBack()
        {
            var (document, text, shape) = NewLabel();
            text.IsSelected = true;
            shape.IsSelected = true;

            document.Combine();
            var group = Assert.IsType<CombinationViewModel>(Assert.Single(document.Elements));
            // The text spans 2 to 22 across and 3 to 8 down, and the rectangle 30 to 40 and 12 to
            // 20. The group is therefore at 2, 3 and 38 × 17.
            Assert.Equal((2.0, 3.0, 38.0, 17.0), (group.Left, group.Top, group.Width, group.Height));
            // Inside the group the rectangle's model is placed relative to the group's corner: 30
            // − 2 and 12 − 3.
            Assert.Equal((28.0, 9.0), (shape.Model.Left, shape.Model.Top));

            // A group turned half a circle separates with its children turned about its centre.
            group.RotateAngle = 180;
            group.IsSelected = true;
            document.Separate();
            Assert.Equal(2, document.Elements.Count);
            // About the group's centre 21, 11.5, the rectangle's centre 35, 16 moves to 7, 7, so
            // its 10 × 8 frame starts at 2, 3.
            Assert.Equal((2.0, 3.0, 180.0), (Math.Round(shape.Left, 6), Math.Round(shape.Top, 6), shape.RotateAngle));
            // The text's centre 12, 5.5 moves to 30, 17.5, so its 20-wide frame starts at 20
            // across, and it takes the group's 180°.
            Assert.Equal((20.0, 180.0), (Math.Round(text.Left, 6), text.RotateAngle));

            // Undoing the separation groups the children again.
            document.Undo();
            // Undoing the separation leaves a single CombinationViewModel in the document.
            Assert.IsType<CombinationViewModel>(Assert.Single(document.Elements));
        }
    }
}
