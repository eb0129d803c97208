/*
 * Shows the logo list of a shared view model in a popup. The user can pick an image file to add as
 * a logo, and the image is also drawn into the paragraph being edited, if there is one. Deleting a
 * logo asks for confirmation first. The view model is fetched each time the popup opens and
 * becomes its DataContext, so the button handlers rely on Opened having run.
 */
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using norlenex.Editor.Services;
using norlenex.Editor.ViewModels;
using norlenex.Util;

namespace norlenex.Editor.Tools;

public partial class LogosView : Popup
{
    private IFileDialogService _dialogService;
    public LogosView()
    {
        InitializeComponent();
        Opened += LogosView_Opened;
    }

    private void ScrollViewer_PreviewMouseWheel(object sender, PointerWheelEventArgs e)
    {
        // Raises the wheel input again on the ScrollViewer itself, with its position taken
        // relative to the visual root.
        var eventArg = new PointerWheelEventArgs(ScrollViewer, e.Pointer, (Visual)ScrollViewer.GetVisualRoot(), e.GetPosition((Visual)ScrollViewer.GetVisualRoot()), e.Timestamp, e.Properties, e.KeyModifiers, e.Delta);

        ScrollViewer.RaiseEvent(eventArg);
    }

    private LogosViewModel _logosViewModel;

    private void LogosView_Opened(object? sender, System.EventArgs e)
    {
        // Until the first open this field stays null, which the remove handler checks before use.
        _logosViewModel = AppViewModel.Instance.GetLogosViewModel();
        DataContext = _logosViewModel;
    }

    private void ImageButton_Click(object sender, RoutedEventArgs e)
    {
        IsOpen = false;
    }

    private async void OpenButton_Click(object sender, RoutedEventArgs e)
    {
        IsOpen = false;

        // Awaiting an empty Render-priority dispatch lets the popup's closing render before the
        // file dialog appears.
        await Dispatcher.UIThread.InvokeAsync(() =>
        {

        }, DispatcherPriority.Render);

        // Resolved from the service provider on first use only, then reused.
        _dialogService ??= App.ServiceProvider.GetRequiredService<IFileDialogService>();

        // Single selection is requested, and FirstOrDefault yields null when the dialog returns no
        // file.
        IStorageFile file = (await _dialogService.OpenFilesAsync("选择图片", false, [new FilePickerFileType("图像文件") { Patterns = ["*.png", "*.bmp", "*.jpeg", "*.jpg", "*.tiff", "*.tif", "*.pcx", "*.tga", "*.wmf", "*.svg"], MimeTypes = ["image/png", "image/bmp", "image/jpeg", "image/tiff", "image/svg+xml"] },])).FirstOrDefault();

        if (file != null)
        {
            // The image is drawn only when a paragraph is being edited, but it is added to the
            // logo list either way.
            if (AppViewModel.Instance.EditingParagraph != null)
                AppViewModel.Instance.EditingParagraph.DrawImage(file.Path.LocalPath);
            _logosViewModel.Add(file.Path.LocalPath);
        }

    }


    private async void RemoveButton_Click(object? sender, RoutedEventArgs e)
    {
        // Marks the click as handled so it is not routed further up.
        e.Handled = true;

        // Each remove button inherits the logo of its own row as its DataContext.
        if (((Control)sender).DataContext is not LogoViewModel logo)
            return;

        if (_logosViewModel == null)
            return;

        TopLevel.GetTopLevel(this);

        var result = await MessageBoxManager.GetMessageBoxStandard(
            string.Empty,
            ResourceUtil.GetString("Logo.Delete"),
            ButtonEnum.YesNo).ShowAsync();

        // Any answer other than Yes leaves the list unchanged.
        if (result == ButtonResult.Yes)
        {
            _logosViewModel.Delete(logo);
        }
    }
}
