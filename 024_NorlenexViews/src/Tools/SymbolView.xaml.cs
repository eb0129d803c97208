/*
 * Symbol picker panel that binds to AppViewModel's symbols view model each time it opens, forwards
 * wheel input to its ScrollViewer, and closes when an image button is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Utils;
using WPF.Windows;
using Norlenex.ViewModels;
using Norlenex.Documents.ViewModels;
using Norlenex.ViewModels.Symbol;
using Norlenex.Documents;

namespace Norlenex.Views.Tools
{
    /// <summary>
    /// SymbolView.xaml 的交互逻辑
    /// </summary>
    public partial class SymbolView
    {
        SymbolsViewModel _logosViewModel;
        public SymbolView()
        {
            InitializeComponent();
            this.Opened += SymbolsView_Opened;
            this.ScrollViewer.PreviewMouseWheel += ScrollViewer_PreviewMouseWheel;

        }
        /// <summary>
        /// Raises a copy of the wheel input as a MouseWheel event on the ScrollViewer itself, so it
        /// gets the wheel whichever child the pointer is over.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            var eventArg = new System.Windows.Input.MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = MouseWheelEvent;
            eventArg.Source = sender;
            this.ScrollViewer.RaiseEvent(eventArg);

        }
        void SymbolsView_Opened(object sender, EventArgs e)
        {
            // The view model is requested on every open and is not cached across opens.
            _logosViewModel = AppViewModel.Instance.GetSymbolsViewModel();
            this.DataContext = _logosViewModel;
        }
        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            base.IsOpen = false;
        }
    }
}
