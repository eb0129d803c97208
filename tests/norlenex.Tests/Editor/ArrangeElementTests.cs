/*
 * Drives the document editor through a headless window and its view models to check how elements
 * are arranged: selecting and moving by click and drag, rubber-band selection, alignment,
 * distribution, nudges, grouping, handle resizes and rotation, each as one undo step. Most tests
 * build an EditorWindow, add models to its Document, then act either through Click and Drag in
 * label units or through EditCommand strings, and compare positions rounded by At. The last test
 * instead uses a label view model with paragraphs, switching between them through commands and the
 * tube preview window.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.VisualTree;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.ViewModels;
using Norlenex.Documents.Elements.Paths;
using Xunit;

namespace norlenex.Tests.Editor
{
    /// <summary>
    /// Selecting, moving, aligning and grouping elements on the canvas, and undoing each step.
    /// </summary>
    public class ArrangeElementTests
    {
        /// <summary>
        /// Rounds to three decimals so that positions which went through the window's pixel
        /// conversions still compare equal to whole label units.
        /// </summary>
        private static (double, double) At(DocumentElementViewModel element) => (Math.Round(element.Left, 3), Math.Round(element.Top, 3));

        [AvaloniaFact]
        public void RubberBandMoveAlignAndGroup_AreEachUndoneAndRedone()
        {
            var label = new EditorWindow();
            var document = label.Document;
            document.Add(new TextElement { Text = "Price", Left = 10, Top = 5, Width = 20, Height = 6, FontSize = 12 });
            document.Add(new RectangleElement { Left = 40, Top = 20, Width = 10, Height = 8, StrokeThickness = 0.5 });
            document.Add(new EllipseElement { Left = 25, Top = 35, Width = 12, Height = 12, StrokeThickness = 0.5 });
            var rectangle = document.Elements[1];
            // The models are kept so the check after undoing the group can confirm that the same
            // model objects come back, not copies.
            var models = document.Elements.Select(e => e.Model).ToList();

            // A click on the rectangle selects it alone; dragging it then moves it.
            label.Click(42, 22);
            Assert.Equal(new[] { rectangle }, document.SelectedElements);
            // The press at (47,26) lies inside the rectangle (40..50, 20..28), so the drag moves
            // it by (10,6), from (40,20) to (50,26).
            label.Drag(47, 26, 57, 32);
            Assert.Equal((50.0, 26.0), At(rectangle));

            // A rubber band over empty canvas selects the elements inside it.
            label.Drag(5, 2, 70, 50);
            // The band from (5,2) to (70,50) encloses the text (10..30, 5..11), the moved
            // rectangle (50..60, 26..34) and the ellipse (25..37, 35..47).
            Assert.Equal(3, document.SelectedElements.Count);

            // Each selected element takes the smallest Left among them, which is the text's 10.
            document.EditCommand.Execute("Alignment.Left");
            Assert.Equal(new[] { 10.0, 10.0, 10.0 }, document.Elements.Select(e => Math.Round(e.Left, 3)));

            document.EditCommand.Execute("Combine");
            // The group replaces all three elements and sits at the top left of their joint
            // bounds, which is the text's (10,5).
            var group = Assert.IsType<CombinationViewModel>(Assert.Single(document.Elements));
            Assert.Equal((10.0, 5.0), At(group));

            // Undo takes back the group, the alignment and the move in turn; redo does them again.
            document.Undo();
            Assert.Equal(models, document.Elements.Select(e => e.Model));
            Assert.Equal(new[] { (10.0, 5.0), (10.0, 26.0), (10.0, 35.0) }, document.Elements.Select(At));
            document.Undo();
            // The second undo takes back the alignment, so the moved rectangle's 50 and the
            // ellipse's 25 return.
            Assert.Equal(new[] { (10.0, 5.0), (50.0, 26.0), (25.0, 35.0) }, document.Elements.Select(At));
            document.Undo();
            // The third undo takes back the drag, returning the rectangle to where it was added.
            Assert.Equal((40.0, 20.0), At(document.Elements[1]));
            document.Redo();
            document.Redo();
            document.Redo();
            Assert.IsType<CombinationViewModel>(Assert.Single(document.Elements));
        }

        [AvaloniaFact]
        public void ElementsAtFractionalMillimetres_AreDrawnWhereThePanelPutsThem_AloneAndGrouped()
        {
            // Adds the theme and the editor resources before the window is built, so the element
            // views draw their shapes as they do in the program.
            EditorWindow.AddEditorResources();
            var label = new EditorWindow(50, 30);
            var document = label.Document;
            // Fractional millimetres check that the drawn box, converted back into label units,
            // matches the model to three decimals.
            document.Add(new RectangleElement { Left = 17.7, Top = 3.54, Width = 15, Height = 10, StrokeThickness = 0.3 });
            document.Add(new RectangleElement { Left = 30.3, Top = 13.6, Width = 5.6, Height = 4.4, StrokeThickness = 0.3 });
            var (first, second) = (document.Elements[0], document.Elements[1]);
            Assert.Equal((17.7, 3.54, 15.0, 10.0), Drawn(first, first));

            // Grouped, the second keeps its place inside the group.
            first.IsSelected = second.IsSelected = true;
            document.EditCommand.Execute("Combine");
            // Once grouped, the group is the only placed element, and the second rectangle's path
            // is looked up inside the group's view.
            Assert.Equal((30.3, 13.6, 5.6, 4.4), Drawn(Assert.Single(document.Elements), second));

            // The drawn shape's box on the canvas, in label units.
            (double, double, double, double) Drawn(DocumentElementViewModel placed, DocumentElementViewModel element)
            {
                // A group holds views of its own for its elements' models.
                Avalonia.Threading.Dispatcher.UIThread.RunJobs();
                // Matches on the model rather than on the view model instance, because the group's
                // inner views have view models of their own for the same models.
                var shape = label.ViewOf(placed).GetVisualDescendants().OfType<Control>().First(c => c.Name == "Path" && (c.DataContext as DocumentElementViewModel)?.Model == element.Model);
                // The items panel's coordinates are label units, as ToWindow also relies on, so
                // these corners come out directly in millimetres.
                var from = shape.TranslatePoint(new Point(0, 0), label.Editor.ItemsPanel)!.Value;
                var to = shape.TranslatePoint(new Point(shape.Bounds.Width, shape.Bounds.Height), label.Editor.ItemsPanel)!.Value;
                return (Math.Round(from.X, 3), Math.Round(from.Y, 3), Math.Round(to.X - from.X, 3), Math.Round(to.Y - from.Y, 3));
            }
        }

        [AvaloniaFact]
        public void Nudges_SkipLockedElements_AndDistributionEvensTheGaps()
        {
            var document = new EditorWindow().Document;
            document.Add(new RectangleElement { Left = 0, Top = 10, Width = 4, Height = 4 });
            document.Add(new RectangleElement { Left = 7, Top = 10, Width = 6, Height = 4 });
            document.Add(new RectangleElement { Left = 40, Top = 10, Width = 4, Height = 4 });
            var (first, middle, last) = (document.Elements[0], document.Elements[1], document.Elements[2]);
            foreach (var element in document.Elements)
                element.IsSelected = true;

            // Between the first's right edge (4) and the last's left edge (40), the middle one
            // (6 wide) leaves 30, in two gaps of 15.
            document.EditCommand.Execute("Alignment.HorizontalSplit");
            // Worked: the first's right edge at 4 plus a gap of 15 puts the middle at 19, and its
            // right edge at 25 leaves 15 more before 40.
            Assert.Equal(19.0, Math.Round(middle.Left, 6));

            // Upper-case nudges move a quarter, lower-case ones a tenth; a locked element stays.
            last.IsLocked = true;
            // X++ moves right by 0.25 and y-- moves up by 0.1, so first goes to (0.25, 9.9) and
            // middle to (19.25, 9.9); the locked last stays at (40,10).
            document.EditCommand.Execute("X++");
            document.EditCommand.Execute("y--");
            Assert.Equal(new[] { (0.25, 9.9), (19.25, 9.9), (40.0, 10.0) }, document.Elements.Select(At));

            // A nudge that moves nothing (all locked) is no undo step: undo takes back the last move.
            first.IsLocked = middle.IsLocked = true;
            // With every element locked this moves nothing and records nothing, so the Undo that
            // follows takes back y-- and the tops return to 10.
            document.EditCommand.Execute("X++");
            document.Undo();
            Assert.Equal(new[] { (0.25, 10.0), (19.25, 10.0), (40.0, 10.0) }, document.Elements.Select(At));
        }

        [AvaloniaFact]
        public void HandleResizeAndThumbTurn_AreEachOneUndoStep()
        {
            var label = new EditorWindow();
            var document = label.Document;
            document.Add(new RectangleElement { Left = 10, Top = 10, Width = 20, Height = 10, StrokeThickness = 0.5 });
            var rectangle = document.Elements[0];
            label.Click(20, 15);
            var view = label.ViewOf(rectangle);
            // The resize handles and the rotate thumb are named parts in the element view's name
            // scope.
            var names = NameScope.GetNameScope(view)!;

            // The bottom right handle dragged 10 right and 5 down (label units), in two moves.
            DragCentre((Control)names.Find("ResizeHandleBottomRight")!, label.ToWindow(10, 5) - label.ToWindow(0, 0));
            // The window offset is the label offset (10,5) converted through ToWindow, so width 20
            // becomes 30 and height 10 becomes 15; rounding to one decimal absorbs pixel rounding.
            Assert.Equal((30.0, 15.0), (Math.Round(rectangle.Width, 1), Math.Round(rectangle.Height, 1)));
            document.Undo();
            Assert.Equal((20.0, 10.0), (rectangle.Width, rectangle.Height));
            document.Redo();
            Assert.Equal(30.0, Math.Round(rectangle.Width, 1));

            // The rotate thumb taken round the centre: the turn, whatever its steps, is undone at once.
            var thumb = (Control)names.Find("ThumbRotate")!;
            // A window-pixel offset that carries the thumb round the centre; only a change of
            // angle is asserted, not its value.
            DragCentre(thumb, new Point(-60, 60));
            Assert.NotEqual(0.0, rectangle.RotateAngle);
            document.Undo();
            Assert.Equal(0.0, rectangle.RotateAngle);
            // Undoing the turn leaves the earlier resize in place, so the two are separate steps.
            Assert.Equal(30.0, Math.Round(rectangle.Width, 1));

            void DragCentre(Control control, Point by)
            {
                // Pressing at the control's centre, in window coordinates, makes the press land on
                // the handle itself.
                var from = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), label.Window)!.Value;
                label.Window.MouseDown(from, MouseButton.Left);
                // Two moves, halfway and then full, give the gesture intermediate steps that must
                // still fold into a single undo step.
                label.Window.MouseMove(from + by / 2, RawInputModifiers.LeftMouseButton);
                label.Window.MouseMove(from + by, RawInputModifiers.LeftMouseButton);
                label.Window.MouseUp(from + by, MouseButton.Left);
                Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            }
        }

        [AvaloniaFact]
        public void Paragraphs_AreAddedCopiedSwitchedAndDeleted_ThroughTheStatusBarAndTubePreview()
        {
            var info = new Norlenex.Templates.LabelInfo { Width = 40, Height = 12 };
            info.Paragraphs = new System.Collections.Generic.List<Norlenex.Templates.LabelInfo> { new() { Width = 40, Height = 12 } };
            _ = norlenex.Tests.Users.UserAccountTests.App; // a label reads the editor's series list
            var label = new norlenex.Editor.ViewModels.LabelViewModel(info);
            label.EditingParagraph.Add(new TextElement { Text = "A1", Width = 10, Height = 5 });

            label.CreateNewParagraphCommand.Execute(null);
            // A new paragraph is added and becomes the edited one: index 1 of 2, with no elements.
            Assert.Equal((2, 1), (label.ParagraphsCount, label.SelectedParagraphIndex));
            Assert.Same(label.Paragraphs[1], label.EditingParagraph);
            Assert.Empty(label.EditingParagraph.Elements);

            // A copy of the first paragraph holds its own copy of the text.
            label.PreviousParagraphCommand.Execute(null);
            // After stepping back to index 0, the copy is placed at index 1 and edited there.
            label.CopyParagraphCommand.Execute(null);
            Assert.Equal((3, 1), (label.ParagraphsCount, label.SelectedParagraphIndex));
            var copied = Assert.IsType<TextElement>(Assert.Single(label.EditingParagraph.Model.Elements));
            Assert.Equal("A1", copied.Text);
            Assert.NotSame(label.Paragraphs[0].Model.Elements[0], copied);
            // The LabelInfo's own list grows with the view model's paragraphs.
            Assert.Equal(3, info.Paragraphs.Count);

            // A paragraph double-clicked in the tube preview is the one edited, and its number follows.
            using var resources = new norlenex.Tests.Users.EditorResources();
            foreach (var paragraph in label.Paragraphs.Prepend(label)) paragraph.IsChanged = false; // as saved
            var preview = new norlenex.Editor.ShowTubePreviewView(new norlenex.Editor.ViewModels.TubePreviewViewModel(label));
            preview.Show();
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            var first = preview.GetVisualDescendants().OfType<Grid>().First(grid => grid.Name == "itemGrid");
            var at = first.TranslatePoint(new Point(10, 10), preview)!.Value;
            // A press, a release and a second press form the double click that picks paragraph 0
            // and closes the preview.
            preview.MouseDown(at, MouseButton.Left);
            preview.MouseUp(at, MouseButton.Left);
            preview.MouseDown(at, MouseButton.Left);
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            Assert.False(preview.IsVisible);
            // ParagraphNumber is one-based: index 0 shows as 1.
            Assert.Equal((0, 1), (label.SelectedParagraphIndex, label.ParagraphNumber));
            Assert.False(label.IsChanged); // switching is no change of the label
            label.NextParagraphCommand.Execute(null);
            Assert.Same(label.Paragraphs[1], label.EditingParagraph);

            label.DeleteParagraphCommand.Execute(label.SelectedParagraph);
            // Deleting index 1 leaves two paragraphs; the selection stays at index 1, now the
            // empty paragraph made first, numbered 2.
            Assert.Equal((2, 1, 2), (label.ParagraphsCount, label.SelectedParagraphIndex, label.ParagraphNumber));
            Assert.Empty(label.EditingParagraph.Elements);
            label.DeleteParagraphCommand.Execute(label.SelectedParagraph);
            // This second delete meets a single paragraph, and that paragraph stays.
            label.DeleteParagraphCommand.Execute(label.SelectedParagraph);
            Assert.Single(label.Paragraphs);
        }
    }
}
