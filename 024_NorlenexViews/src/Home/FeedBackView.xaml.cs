/*
 * Feedback window bound to a FeedBackViewModel. It closes itself when the view model reports a
 * successful submit. It shows a wait cursor while an image upload or a submit is running. Both
 * handlers do their work through UIAction.Run.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Norlenex.ViewModels.Home;
using Utils;
using WPF.Windows;

namespace Norlenex.Views.Home
{
    /// <summary>
    /// FeedBackView.xaml 的交互逻辑
    /// </summary>
    public partial class FeedBackView : SimpleWindow
    {
        public FeedBackView()
        {
            InitializeComponent();

            FeedBackViewModel viewModel = new FeedBackViewModel();
            // Removing before adding does nothing on this fresh view model, but it keeps each
            // handler attached only once.
            viewModel.SubmitSuccess -= ViewModel_SubmitSuccess;
            viewModel.SubmitSuccess += ViewModel_SubmitSuccess;
            viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            viewModel.PropertyChanged += ViewModel_PropertyChanged;

            this.DataContext = viewModel;
        }

        public FeedBackViewModel ViewModel
        {
            get
            {
                return this.DataContext as FeedBackViewModel;
            }
        }

        private void ViewModel_SubmitSuccess(object sender, EventArgs e)
        {
            // Closing goes through UIAction.Run, the helper these views use to reach the UI
            // thread, so the thread that raises SubmitSuccess does not matter.
            UIAction.Run(() =>
            {
                this.Close();
            });
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UIAction.Run(() =>
            {
                // The names come from GetMemberName on lambdas, so the comparisons follow renames
                // of IsImageUploading and IsSubmitting.
                if (e.PropertyName == Utils.MVVM.ObservableObject.GetMemberName(() => ViewModel.IsImageUploading))
                {
                    // Each flag sets the cursor only on its own change, so the last change wins;
                    // e.g. if both flags are true and submitting ends, the cursor returns to Arrow
                    // while the upload is still running.
                    if (ViewModel.IsImageUploading)
                    {
                        this.Cursor = Cursors.Wait;
                    }
                    else
                    {
                        this.Cursor = Cursors.Arrow;
                    }
                }

                if (e.PropertyName == Utils.MVVM.ObservableObject.GetMemberName(() => ViewModel.IsSubmitting))
                {
                    if (ViewModel.IsSubmitting)
                    {
                        this.Cursor = Cursors.Wait;
                    }
                    else
                    {
                        this.Cursor = Cursors.Arrow;
                    }
                }
            });
        }
    }
}
