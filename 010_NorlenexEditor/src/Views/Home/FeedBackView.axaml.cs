/*
 * Feedback window that creates its own view model with the file dialog service, closes itself when
 * a submit succeeds, and shows a wait cursor while an image upload or a submit runs; both
 * reactions go through UIAction.Run.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Microsoft.Extensions.DependencyInjection;
using norlenex.Editor.Controls;
using norlenex.Editor.Services;
using norlenex.Editor.ViewModels.Home;
using norlenex.Util;
using System.ComponentModel;

namespace norlenex.Editor.Views.Home;

public partial class FeedBackView : SimpleWindow
{
    public FeedBackView()
    {
        InitializeComponent();

        var viewModel = new FeedBackViewModel(App.ServiceProvider.GetRequiredService<IFileDialogService>());
        viewModel.SubmitSuccess -= ViewModel_SubmitSuccess;
        viewModel.SubmitSuccess += ViewModel_SubmitSuccess;
        viewModel.PropertyChanged -= ViewModel_PropertyChanged;
        viewModel.PropertyChanged += ViewModel_PropertyChanged;
        DataContext = viewModel;
    }

    /// <summary>
    /// Hides the base ViewModel with a typed view of DataContext, and is null if DataContext holds
    /// anything else.
    /// </summary>
    public new FeedBackViewModel? ViewModel => DataContext as FeedBackViewModel;

    private void ViewModel_SubmitSuccess(object? sender, EventArgs e)
    {
        UIAction.Run(() => { Close(); });
    }

    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        UIAction.Run(() =>
        {
            if (e.PropertyName == nameof(FeedBackViewModel.IsImageUploading) ||
                e.PropertyName == nameof(FeedBackViewModel.IsSubmitting))
            {
                // Busy while either flag is set, so the cursor goes back to Arrow only after both
                // upload and submit have finished.
                bool isBusy = ViewModel != null && (ViewModel.IsImageUploading || ViewModel.IsSubmitting);
                Cursor = isBusy ? new Cursor(StandardCursorType.Wait) : new Cursor(StandardCursorType.Arrow);
            }
        });
    }
}
