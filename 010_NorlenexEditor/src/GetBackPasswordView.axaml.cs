/*
 * Runs the password-recovery screen. The constructor creates the view model, sets it as
 * DataContext and subscribes to its success and error events and to the login button. Both event
 * handlers post their work to the UI thread before showing a message box. On success, once the box
 * is closed, a new login view opens with the recovered account filled in.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using MsBox.Avalonia.Enums;
using Norlenex.Document.Views.Controls;
using norlenex.Editor.ViewModels.Users;
using norlenex.Util;
using System;
using System.Text;


namespace norlenex.Editor;
public partial class GetBackPasswordView : UserControl {
    private readonly GetBackPasswordViewModel _getBackPasswordViewModel;

    public GetBackPasswordView() {
        InitializeComponent();
        _getBackPasswordViewModel = new();
        DataContext = _getBackPasswordViewModel;
        LoginButton.Click += LoginButton_Click;
        _getBackPasswordViewModel.GetBackPasswordSuccess += _getBackPasswordViewModel_GetBackPasswordSuccess; ;
        _getBackPasswordViewModel.Error += _getBackPasswordViewModel_Error;
    }

    private void _getBackPasswordViewModel_Error(object sender, Norlenex.WebApi.Model.ErrorCode errorCode) {
        Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () => {
            // The localized text is found under a key built from the enum member's name, and the
            // same text is used as both the title and the body.
            var error = ResourceUtil.GetString($"ErrorCode.{errorCode}");
            await MsBox.Avalonia.MessageBoxManager.GetMessageBoxStandard(error, error, ButtonEnum.Ok).ShowAsync();
        });
    }

    private void _getBackPasswordViewModel_GetBackPasswordSuccess(object sender, EventArgs e) {
        Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () => {
            var msg = ResourceUtil.GetString("LoginView.ResetPasswordSuccess");

            await MsBox.Avalonia.MessageBoxManager
            .GetMessageBoxStandard(ResourceUtil.GetString("ErrorCode.Success"),
                                   msg, ButtonEnum.Ok)
            .ShowAsync();

            // Runs only after the message box is dismissed, because ShowAsync is awaited.
            var loginView = new LoginView();
            // Stored login info is cleared first, so the only value left in the form is the
            // account used for recovery.
            loginView.LoginViewModel.ClearLoginInfo();
            loginView.LoginViewModel.Account = _getBackPasswordViewModel.Account;
            LoginWindow.Show(loginView);
        });
    }

    /// <summary>
    /// Opens a login view without filling in any account.
    /// </summary>
    private void LoginButton_Click(object sender, RoutedEventArgs e) => LoginWindow.Show(new LoginView());

    public string GetTitle() => ResourceUtil.GetString("GetBackPasswordView.Title");
}
