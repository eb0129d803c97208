/*
 * Logo picker panel that binds to AppViewModel's logos view model each time it opens. It lets the
 * user add an image file, which is also drawn into the paragraph being edited if there is one, and
 * delete a logo after confirmation. It closes when an image button is clicked. _logosViewModel is
 * set only in the Opened handler, so the add and delete handlers depend on the panel having been
 * opened.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Utils;
using WPF.Windows;
using Norlenex.ViewModels;
using Norlenex.Documents.ViewModels;

namespace Norlenex.Views.Tools
{
    /// <summary>
    /// LogosView.xaml 的交互逻辑
    /// </summary>
    public partial class LogosView
    {
        LogosViewModel _logosViewModel;
        public LogosView()
        {
            InitializeComponent();
            this.Opened += LogosView_Opened;
            this.ScrollViewer.PreviewMouseWheel += ScrollViewer_PreviewMouseWheel;

        }
        /// <summary>
        /// Re-raises the wheel input as a MouseWheel event on the ScrollViewer itself, with the
        /// same device, timestamp and delta, so the ScrollViewer receives it whichever child is
        /// under the pointer.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            var eventArg = new System.Windows.Input.MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = MouseWheelEvent;
            eventArg.Source = sender;
            this.ScrollViewer.RaiseEvent(eventArg);

        }
        void LogosView_Opened(object sender, EventArgs e)
        {
            // Fetched again on every open, so the panel shows whatever view model AppViewModel
            // returns at that moment.
            _logosViewModel = AppViewModel.Instance.GetLogosViewModel();
            this.DataContext = _logosViewModel;
        }
        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            base.IsOpen = false;
        }

        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openDialog = new Microsoft.Win32.OpenFileDialog();
            openDialog.Filter = "File|*.png;*.bmp;*.jpeg;*.tiff;*.tif;*.jpg;*.pcx;*.tga;*.wmf;*.svg";
            openDialog.Multiselect = false;
            // ShowDialog returns a nullable bool, and cancelling gives false, so nothing is drawn
            // or added.
            if ((bool)openDialog.ShowDialog())
            {
                if (AppViewModel.Instance.EditingParagraph != null)
                {
                    AppViewModel.Instance.EditingParagraph.DrawImage(openDialog.FileName);
                }
                // The file joins the logo list even when there is no paragraph to draw it into.
                _logosViewModel.Add(openDialog.FileName);
            }
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext is the logo item it belongs to.
            var imageVM = (sender as FrameworkElement).DataContext as LogoViewModel;
            Window ownWindow = Window.GetWindow(this);
            if (WPF.Windows.CustomMessageBox.Show(ResourceUtil.GetString("Logo.Delete"), ownWindow, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                _logosViewModel.Delete(imageVM);
            }
        }

    }
}
