using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using norlenex.Editor;
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels;
using norlenex.Editor.Views.PropertyViews;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.ViewModels.Terminals;
using Norlenex.Documents.DataBindings;
using Norlenex.Documents.Elements.Codes;
using Norlenex.Documents.Elements.Paths;
using Norlenex.Templates;
using Xunit;

namespace norlenex.Tests.Editor
{
    /// <summary>
    /// The properties panel beside the canvas: the selected element's view, and its edits.
    /// </summary>
    public class PropertyPanelTests
    {
        [AvaloniaFact]
        public void Panel_ShowsTheSelectedElementsOwnView_AndEditsIt()
        {
            EditorWindow.AddEditorResources();
            EditorWindow.AddElementTemplates();
            _ = norlenex.Tests.Users.UserAccountTests.App; // a label reads the editor's series list
            var label = new LabelViewModel(new LabelInfo { Width = 60, Height = 40 });
            label.Add(new TextElement { Text = "Price", Left = 2, Top = 2, Width = 30, Height = 6, FontSize = 14 });
            label.Add(new CornerMaskElement { Left = 40, Top = 4, Width = 10, Height = 10 });
            label.Add(new BarCodeElement { Text = "12345678", Left = 2, Top = 20, Width = 25, Height = 12 });
            var panel = new PropertysEditor { DataContext = label };
            var window = new Window { Content = panel, Width = 400, Height = 900 };
            window.Show();
            Control Shown()
            {
                Dispatcher.UIThread.RunJobs();
                window.CaptureRenderedFrame();
                return panel.GetVisualDescendants().OfType<CustomContentControl>().Single().Presenter!.Child!;
            }

            Assert.IsType<LabelPropertysViewSelector>(Shown());
            // A corner mask is a rectangle, and gets its own view, not the rectangle's.
            label.Elements[1].IsSelected = true;
            Assert.IsType<CornerMaskPropertysView>(Shown());

            label.Elements[1].IsSelected = false;
            label.Elements[0].IsSelected = true;
            var view = Assert.IsType<TextElementPropertysView>(Shown());
            var x = view.GetVisualDescendants().OfType<NullableDecimalBox>().First(b => b.Value == 2 && b.GetVisualDescendants().OfType<TextBox>().Single().Text == "2");
            x.Value = 12.5;
            Assert.Equal(12.5, label.Elements[0].Left);
            // Each text direction draws its icon (the middle one's template is keyed by the name
            // its stored value has), and the middle one is stored as the label files number it.
            var directions = view.GetVisualDescendants().OfType<ElementPropertyListBox>().Single(l => l.ItemsSource is System.Collections.Generic.List<norlenex.Util.TextDirection>);
            var directionIcons = directions.GetVisualDescendants().OfType<Avalonia.Controls.Shapes.Path>().ToList();
            Assert.Equal(directions.ItemCount, directionIcons.Count);
            directions.SelectedIndex = 1;
            Assert.Equal(norlenex.Util.TextDirection.HorizontalRotateNeg90, Assert.IsType<Norlenex.Document.Views.ViewModels.TextElementViewModel>(label.Elements[0]).TextDirection);

            // A barcode's view names its code system and draws the text position icons (each item
            // of its lists stands in an EasyColorRadioButton, whose colour the icons take).
            label.Elements[0].IsSelected = false;
            label.Elements[2].IsSelected = true;
            var barcode = Assert.IsType<BarCodeElementPropertysView>(Shown());
            var system = barcode.GetVisualDescendants().OfType<EasyColorComboBox>().First();
            Assert.Contains(system.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "Code 128");
            var icons = barcode.GetVisualDescendants().OfType<ElementPropertyListBox>().First()
                .GetVisualDescendants().OfType<Avalonia.Controls.Shapes.Path>().ToList();
            Assert.Equal(3, icons.Count);
            Assert.All(icons, icon => Assert.NotNull(icon.Fill));
        }

        [AvaloniaFact]
        public void TerminalBindingType_ChosenInOnePanel_LeavesTheOtherPanel()
        {
            var label = new EditorWindow();
            var first = Assert.IsType<TerminalPanelViewModel>(label.Insert(label.Document.DrawTerminalPannel, 2, 2));
            var second = Assert.IsType<TerminalPanelViewModel>(label.Insert(label.Document.DrawTerminalPannel, 2, 30));
            // The properties panel's binding type tabs of a terminal in the first panel.
            ((TerminalViewModel)first.Cells[0]).TerminalTextDataBindingType = DataBindingType.AutoIncrease;
            Assert.Equal(DataBindingType.AutoIncrease, ((TerminalViewModel)first.Cells[1]).TerminalTextDataBindingType);
            Assert.Equal(DataBindingType.Input, ((TerminalViewModel)second.Cells[0]).TerminalTextDataBindingType);
            Assert.Equal(DataBindingType.Input, second.TerminalTextData);
        }

        /// <summary>
        /// The custom date's picker takes a new Text, and a day past the end of the month it
        /// moves to resets the day instead of failing.
        /// </summary>
        [AvaloniaFact]
        public void DatePicker_TakesTheNewText_AndResetsADayTheMonthLacks()
        {
            EditorWindow.AddEditorResources();
            var picker = new Norlenex.Document.Views.DatePicker { Text = "2023-05-10" };
            Assert.Equal((2023, 5, 10), (picker.Year, picker.Month, picker.Day));

            picker.Text = "2024-03-31";
            picker.Month = 4;
            Assert.Equal("2024-04-01", picker.Text);
            picker.Text = "2024-02-29";
            picker.Year = 2023;
            Assert.Equal("2023-02-01", picker.Text);
        }

        /// <summary>
        /// New year bounds show in the year list, and a month or day the date can't hold in the Text
        /// is passed over like a field that is not a number.
        /// </summary>
        [AvaloniaFact]
        public void DatePicker_ListsTheNewYearBounds_AndPassesOverAMonthOrDayOutOfRange()
        {
            EditorWindow.AddEditorResources();
            var picker = new Norlenex.Document.Views.DatePicker { Text = "2023-05-10" };
            picker.MinYear = 2000;
            picker.MaxYear = 2050;
            Assert.Equal((2000, 2049), (picker.Years[0], picker.Years[^1]));

            picker.Text = "2024-13-12";
            picker.Day = 14;
            Assert.Equal("2024-05-14", picker.Text);
            picker.Text = "2023-02-30";
            picker.Year = 2023;
            Assert.Equal("2023-02-14", picker.Text);
        }
    }
}
