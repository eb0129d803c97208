using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using norlenex.Editor;
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels;
using norlenex.Tests.Users;
using Xunit;

namespace norlenex.Tests.Labels
{
    [Collection("Editor app")]
    public class NewLabelTests
    {
        private static void Ok(Window window)
        {
            window.FindControl<Button>("OKButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Dispatcher.UIThread.RunJobs();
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
                var window = new NewLabelWindow();
                window.Show();
                Dispatcher.UIThread.RunJobs();
                var label = Assert.IsType<CreateLabelViewModel>(window.DataContext);
                Assert.NotNull(label.PrinterSeries);
                label.CreateWidth = 50;
                label.CreateHeight = 30;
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
                // The tabs go again, so other tests find the editor as it was.
                foreach (var tab in app.TabItems.OfType<LabelViewModel>().ToList())
                    AppViewModel.Remove(tab);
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
                var window = new NewLabelWindow();
                window.Show();
                Dispatcher.UIThread.RunJobs();
                var label = Assert.IsType<CreateLabelViewModel>(window.DataContext);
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
                foreach (var tab in app.TabItems.OfType<LabelViewModel>().ToList())
                    AppViewModel.Remove(tab);
            }
        }
    }
}
