using System.Linq;
using Avalonia.Controls;
using Avalonia.VisualTree;
using Avalonia.Input;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using norlenex.Editor;
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels;
using norlenex.Editor.Views.PropertyViews;
using norlenex.Print.Series;
using norlenex.Tests.PrintViews;
using norlenex.Tests.Users;
using Norlenex.Document.Views.Controls;
using Xunit;

namespace norlenex.Tests.Labels
{
    [Collection("Editor app")]
    public class NewLabelTests
    {
        internal static void Ok(Window window)
        {
            window.FindControl<Button>("OKButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Dispatcher.UIThread.RunJobs();
        }

        internal static (NewLabelWindow window, CreateLabelViewModel label) ShowNewLabelWindow()
        {
            var window = new NewLabelWindow();
            window.Show();
            Dispatcher.UIThread.RunJobs();
            return (window, Assert.IsType<CreateLabelViewModel>(window.DataContext));
        }

        /// <summary>The tabs a test opened go again, so other tests find the editor as it was.</summary>
        internal static void RemoveLabelTabs(AppViewModel app)
        {
            foreach (var tab in app.TabItems.OfType<LabelViewModel>().ToList())
                AppViewModel.Remove(tab);
        }

        /// <summary>
        /// The new-label window (CreateLabelViewModel) opens its label as a tab through
        /// AppViewModel.AddLabel, at the size typed; modifying it in the same window changes only it.
        /// </summary>
        [AvaloniaFact]
        public void NewLabelWindow_OpensTheLabelAsATab_AndModifyChangesOnlyIt()
        {
            using var resources = new EditorResources();
            var app = UserAccountTests.App;
            var other = new LabelViewModel(new Norlenex.Templates.LabelInfo { Name = "Other", Width = 40, Height = 20 });
            app.AddLabel(other, false);

            try
            {
                var (window, label) = ShowNewLabelWindow();
                Assert.NotNull(label.PrinterSeries);
                label.CreateWidth = 50;
                label.CreateHeight = 30;
                Dispatcher.UIThread.RunJobs();
                // The preview shows the whole label (its clip was the canvas's turned size, 30 x 50).
                var cell = window.GetVisualDescendants().OfType<LabelPreviewGrid>().Single().Children.Single();
                Assert.Equal(new Avalonia.Rect(0, 0, 50, 30), cell.Clip!.Bounds);
                Ok(window);

                Assert.False(window.IsVisible);
                Assert.Same(label, app.SelectedItem);
                Assert.Contains(label, app.TabItems);
                Assert.Equal((50d, 30d), (label.Model.Width, label.Model.Height));
                Assert.Empty(label.Model.Elements);
                // The series' ID, "-1" (printers of the system) taken as "1" as the window does.
                Assert.Equal(label.SeriesID, label.Model.SeriesID);

                var modify = new NewLabelWindow(false, label);
                modify.Show();
                Dispatcher.UIThread.RunJobs();
                label.CreateWidth = 60;
                Ok(modify);
                Assert.Equal((60d, 30d), (label.Model.Width, label.Model.Height));
                Assert.Equal((40d, 20d), (other.Model.Width, other.Model.Height));
            }
            finally
            {
                RemoveLabelTabs(app);
            }
        }

        /// <summary>
        /// A width the series refuses (0, under its minimum) or an empty width is not taken: on
        /// leaving the box it shows the series' default again, and the label is made at that width.
        /// </summary>
        [AvaloniaFact]
        public void NewLabelWindow_RefusesAZeroOrEmptyWidth()
        {
            using var resources = new EditorResources();
            var app = UserAccountTests.App;
            try
            {
                var (window, label) = ShowNewLabelWindow();
                var width = ((Control)label.CurrentView).FindControl<NullableDecimalBox>("WidthTextBox")!;
                var defaultWidth = label.PrinterSeries.DefaultWidth;
                Assert.True(label.PrinterSeries.MinLabelWidth > 0);

                foreach (var typed in new[] { "0", "" })
                {
                    width.Text = typed;
                    width.RaiseEvent(new RoutedEventArgs(InputElement.LostFocusEvent));
                    Assert.Equal(defaultWidth.ToString(), width.Text);
                    Assert.Equal(defaultWidth, label.CreateWidth);
                }
                label.CreateHeight = 30;
                Ok(window);
                Assert.Equal((defaultWidth, 30d), (label.Model.Width, label.Model.Height));
            }
            finally
            {
                RemoveLabelTabs(app);
            }
        }

        /// <summary>
        /// Before anything is typed, the new-label window's width and height boxes show the size the
        /// label is made at (its series' default, which the preview shows).
        /// </summary>
        [AvaloniaFact]
        public void NewLabelWindow_SizeBoxesShowTheSizeTheLabelIsMadeAt()
        {
            using var resources = new EditorResources();
            var app = UserAccountTests.App;
            try
            {
                var (window, label) = ShowNewLabelWindow();
                var view = (Control)label.CurrentView;
                var shown = (view.FindControl<NullableDecimalBox>("WidthTextBox")!.Text, view.FindControl<NullableDecimalBox>("HeightTextBox")!.Text);
                Ok(window);
                Assert.Equal(($"{label.Model.Width}", $"{label.Model.Height}"), shown);
            }
            finally
            {
                RemoveLabelTabs(app);
            }
        }

        /// <summary>
        /// The new-label window's label height is typed in its box for the series it starts with
        /// (the list beside it hidden); for a PT-210 series label (offered as a plugged printer's
        /// series is) it is picked from the series' heights (the box hidden), and the label is made
        /// at the height picked.
        /// </summary>
        [AvaloniaFact]
        public void NewLabelWindow_HeightIsTyped_OrPickedFromThePT210SeriesHeights()
        {
            using var resources = new EditorResources();
            var app = UserAccountTests.App;
            var pt210 = new PrinterSeriesViewModel(app.PrinterManger.GetPrinterSeries(PrinterSeriesType.PT210Series, string.Empty));
            AppViewModel.PrinterSeriesVMList.Add(pt210);
            var (series, current) = (app.Settings.PrinterSeries, app.CurrentPrinterSeries);
            try
            {
                var (window, label) = ShowNewLabelWindow();
                (NullableDecimalBox box, EasyColorComboBox list) HeightControls()
                {
                    var box = ((Control)label.CurrentView).FindControl<NullableDecimalBox>("HeightTextBox")!;
                    return (box, ((Panel)box.Parent!).Children.OfType<EasyColorComboBox>().Single());
                }
                var (box, list) = HeightControls();
                Assert.True(box.IsVisible);
                Assert.False(list.IsVisible);

                label.PrinterSeriesVM = pt210;
                Dispatcher.UIThread.RunJobs();
                (box, list) = HeightControls();
                Assert.False(box.IsVisible);
                Assert.True(list.IsVisible);
                Assert.Equal(new[] { 9d, 12d }, list.Items.Cast<double>());
                list.SelectedItem = 12d;
                Ok(window);
                Assert.Same(label, app.SelectedItem);
                Assert.Equal(12d, label.Model.Height);
            }
            finally
            {
                RemoveLabelTabs(app);
                AppViewModel.PrinterSeriesVMList.Remove(pt210);
                (app.Settings.PrinterSeries, app.CurrentPrinterSeries) = (series, current);
            }
        }
    }

    [Collection("USB stand-in")]
    public class NewTubeLabelTests
    {
        /// <summary>
        /// A plugged tube-marking printer (the stand-in P900) puts its series in the new-label
        /// window's list; a label made with it is a tube-marking label of one paragraph, whose
        /// properties panel shows "Modify label"
        /// and whose status bar shows the paragraph buttons.
        /// </summary>
        [AvaloniaFact]
        public void TubePrintersSeries_IsOffered_AndItsLabelShowsModifyLabel()
        {
            _ = UserAccountTests.App;
            using var session = new PrintSession("0483", "5720", "P900");
            using var resources = new EditorResources();
            var app = AppViewModel.Instance;
            string series = app.Settings.PrinterSeries;
            try
            {
                var (window, label) = NewLabelTests.ShowNewLabelWindow();
                label.PrinterSeriesVM = Assert.Single(AppViewModel.PrinterSeriesVMList, vm => vm.Model.PrinterSeriesType == PrinterSeriesType.TubeMarkingSeries);
                NewLabelTests.Ok(window);

                Assert.Same(label, app.EditingLabel);
                Assert.True(label.IsTubeMarkingSeries);
                Assert.Single(label.Paragraphs);
                var panel = new Window { Content = new PropertysEditor() };
                panel.Show();
                Dispatcher.UIThread.RunJobs();
                Assert.True(panel.GetVisualDescendants().OfType<EasyColorButton>().First().IsVisible);
                panel.Close();
                // The status bar offers its paragraph (page) buttons for it.
                var bar = new Window { Content = new StatusBarPanel() };
                bar.Show();
                Dispatcher.UIThread.RunJobs();
                Assert.True(bar.GetVisualDescendants().OfType<StackPanel>().Single(p => p.Name == "LeftPanel").IsVisible);
                bar.Close();
            }
            finally
            {
                NewLabelTests.RemoveLabelTabs(app);
                // The series chosen is saved for the next new label: the one saved before comes back.
                app.Settings.PrinterSeries = series;
            }
        }
    }
}
