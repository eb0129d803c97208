using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Norlenex.Document.Views.Edit;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.ViewModels.Commands;
using Norlenex.Document.Views.ViewModels.Paths;
using Norlenex.Documents.Elements.Paths;
using norlenex.Tests.Editor;
using Xunit;

namespace norlenex.Tests.DocumentViews
{
    public class DocumentEditorTests
    {
        [AvaloniaFact]
        public void Editor_ShowsAnEditContainerPerElement_AndFramesTheSelectedOne()
        {
            var document = DocumentViewModelTests.NewLabel();
            document.Add(new TextElement { Text = "Price", Width = 20, Height = 5, FontSize = 12 });
            document.Add(new RectangleElement { Width = 10, Height = 10, Left = 30, Top = 15 });
            var editor = new DocumentEditor { DataContext = document };
            var window = new Window { Content = editor, Width = 800, Height = 600 };
            window.Show();
            Dispatcher.UIThread.RunJobs();

            var containers = editor.ItemsPanel.Children.OfType<DocumentElementEditContainer>().ToList();
            Assert.Equal(document.Elements, containers.Select(c => c.DataContext));

            document.Elements[1].IsSelected = true;
            Dispatcher.UIThread.RunJobs();
            Grid Frame(DocumentElementEditContainer c) => c.GetVisualDescendants().OfType<Grid>().Single(g => g.Name == "SelectionFrame");
            Assert.True(containers[1].IsSelected);
            Assert.True(Frame(containers[1]).IsVisible);
            Assert.False(Frame(containers[0]).IsVisible);

            // A new element gets its container; an undone one loses it.
            document.Add(new EllipseElement { Width = 5, Height = 5 });
            Assert.Equal(3, editor.ItemsPanel.Children.OfType<DocumentElementEditContainer>().Count());
            document.Undo();
            Assert.Equal(2, editor.ItemsPanel.Children.OfType<DocumentElementEditContainer>().Count());
        }

        [AvaloniaFact]
        public void Label_IsDrawnAtItsSize_OnTheCanvasAroundIt()
        {
            EditorWindow.AddEditorResources();
            var label = new EditorWindow(50, 30);
            // The window's first rendered frame can still lack the label (headless rendering).
            label.Capture();
            var (gray, width, _) = label.Capture();

            // The label's white, measured through its middle across and down, in label units.
            var perUnit = label.ToWindow(1, 1) - label.ToWindow(0, 0);
            var middle = label.ToWindow(25, 15);
            int x = (int)middle.X, y = (int)middle.Y;
            int Run(int dx, int dy)
            {
                int n = 0;
                while (gray[(y + dy * n) * width + x + dx * n] == 255)
                    n++;
                return n;
            }
            var drawn = ((Run(1, 0) + Run(-1, 0) - 1) / perUnit.X, (Run(0, 1) + Run(0, -1) - 1) / perUnit.Y);
            Assert.Equal((50.0, 30.0), (Math.Round(drawn.Item1), Math.Round(drawn.Item2)));
        }

        /// <summary>
        /// An arc's two edit points built again for a new rule set: the guide-line canvases the old
        /// points put beside the panel go with them.
        /// </summary>
        [AvaloniaFact]
        public void EditPoints_BuiltAgain_LeaveOneGuideLineCanvasPerPoint()
        {
            var document = DocumentViewModelTests.NewLabel();
            document.Add(new Norlenex.Document.Views.Elements.Paths.ArcElement { Width = 10, Height = 10 });
            var arc = (Norlenex.Document.Views.ViewModels.Paths.PathViewModel)document.Elements[0];
            var panel = new EditPointsPanel { DataContext = arc };
            var grid = new Grid { Children = { panel } };
            new Window { Content = grid }.Show();
            panel.EditPointRules = arc.EditPointRules;
            Dispatcher.UIThread.RunJobs();
            panel.EditPointRules = arc.EditPointRules.ToList();
            Dispatcher.UIThread.RunJobs();

            Assert.Equal(1 + 2, grid.Children.Count);
        }

        /// <summary>
        /// The edit-points tool pressed on the middle of a triangle's edge, away from its anchors:
        /// a new point goes on that edge, a straight segment or the closing edge alike.
        /// </summary>
        [AvaloniaFact]
        public void MoveAnchors_OnAStraightEdge_InsertsAPointThere()
        {
            var label = new EditorWindow(50, 30);
            label.Document.Add(new SVGElement { Data = "M0,0 L20,0 L20,20 Z", Left = 5, Top = 5, Width = 20, Height = 20 });
            var triangle = (SVGViewModel)label.Document.Elements[0];
            label.Editor.CurrentAction = new MoveAnchorsAction(label.Editor);
            void Drag(double x, double y)
            {
                label.Window.MouseDown(label.ToWindow(x, y), MouseButton.Left);
                label.Window.MouseMove(label.ToWindow(x, y + 0.1), RawInputModifiers.LeftMouseButton);
                label.Window.MouseUp(label.ToWindow(x, y + 0.1), MouseButton.Left);
            }

            Drag(15, 5.2);
            Drag(15.2, 14.8);

            Assert.Equal(4, triangle.PathGeometry!.Figures![0].Segments!.Count);
        }

        /// <summary>
        /// The edit-points tool on a horizontal line in a frame 2 high: its end point is found and
        /// dragged down.
        /// </summary>
        [AvaloniaFact]
        public void MoveAnchors_OnAHorizontalLine_MovesItsEndPoint()
        {
            var label = new EditorWindow(50, 30);
            label.Document.Add(new SVGElement { Data = "M0,0 L40,0", Left = 5, Top = 10, Width = 40, Height = 2 });
            var line = (SVGViewModel)label.Document.Elements[0];
            label.Editor.CurrentAction = new MoveAnchorsAction(label.Editor);

            label.Window.MouseDown(label.ToWindow(44.8, 10.1), MouseButton.Left);
            label.Window.MouseMove(label.ToWindow(44.8, 10.3), RawInputModifiers.LeftMouseButton);
            label.Window.MouseUp(label.ToWindow(44.8, 10.3), MouseButton.Left);

            Assert.True(line.PathGeometry!.Bounds.Height > 0);
        }

        /// <summary>
        /// The edit-points tool dragged from a triangle's edge and back onto the pressed point:
        /// the points stay numbers, and the frame its size.
        /// </summary>
        [AvaloniaFact]
        public void MoveAnchors_DraggedBackToThePressedPoint_KeepsThePath()
        {
            var label = new EditorWindow(50, 30);
            label.Document.Add(new SVGElement { Data = "M0,0 L20,0 L20,20 Z", Left = 5, Top = 5, Width = 20, Height = 20 });
            var triangle = (SVGViewModel)label.Document.Elements[0];
            label.Editor.CurrentAction = new MoveAnchorsAction(label.Editor);

            label.Window.MouseDown(label.ToWindow(24.8, 15), MouseButton.Left);
            label.Window.MouseMove(label.ToWindow(24.8, 15.1), RawInputModifiers.LeftMouseButton);
            label.Window.MouseMove(label.ToWindow(24.8, 15), RawInputModifiers.LeftMouseButton);
            label.Window.MouseUp(label.ToWindow(24.8, 15), MouseButton.Left);

            Assert.DoesNotContain("NaN", triangle.PathGeometry!.ToString());
            Assert.Equal((20.0, 20.0), (triangle.Width, triangle.Height));
        }

        /// <summary>
        /// The eraser over the middle point of a horizontal line drawn with the pen (a frame of
        /// height 0): that point goes.
        /// </summary>
        [AvaloniaFact]
        public void Eraser_OnAHorizontalLine_RemovesThePointUnderIt()
        {
            var label = new EditorWindow(50, 30);
            label.Document.Add(new SVGElement { Data = "M0,0 L10,0 L20,0 L30,0 L40,0", Left = 5, Top = 10, Width = 40, Height = 0 });
            var line = (SVGViewModel)label.Document.Elements[0];
            label.Editor.CurrentAction = new EraserAction(label.Editor, 20);

            label.Window.MouseDown(label.ToWindow(25, 10.2), MouseButton.Left);
            label.Window.MouseMove(label.ToWindow(25, 10.1), RawInputModifiers.LeftMouseButton);
            label.Window.MouseUp(label.ToWindow(25, 10.1), MouseButton.Left);

            Assert.Equal(3, line.PathGeometry!.Figures![0].Segments!.Count);
        }
    }
}
