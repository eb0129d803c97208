/*
 * Registration page that builds its own view model as the data context and listens to its success
 * and error events, moving both onto the UI thread to either close the login window or show a
 * localized error box. Other handlers switch to the login page or open the license and privacy
 * pages in the default browser.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using norlenex.Editor.ViewModels.Users;
using norlenex.Util;
using Norlenex.Document.Views.Controls;
using Norlenex.WebApi;
using Norlenex.WebApi.Model;
using System;

namespace norlenex.Editor;

/// <summary>
/// 用户注册页面
/// </summary>
public partial class RegistView : UserControl, norlenex.Editor.Controls.IPageView
{
    private RegistViewModel _registViewModel;
    public RegistView()
    {
        InitializeComponent();
        LoginButton.Click += LoginButton_Click;

        _registViewModel = new RegistViewModel();
        DataContext = _registViewModel;
        _registViewModel.RegistSuccess += _registViewModel_RegistSuccess;
        _registViewModel.Error += _registViewModel_Error;
    }


    private void _registViewModel_Error(object sender, ErrorCode errorCode)
    {
        // Dispatching lets the view model raise Error from any thread, and this handler returns
        // before the box appears.
        Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
        {
            // The resource key is the enum member name after "ErrorCode.", so each error code
            // needs a matching entry.
            string message = ResourceUtil.GetString("ErrorCode." + errorCode.ToString());
            MessageBoxManager.GetMessageBoxStandard(string.Empty, message, ButtonEnum.Ok).ShowAsync();
        });
    }

    private void _registViewModel_RegistSuccess(object sender, EventArgs e)
    {
        // Closing the hosting window ends the registration flow.
        Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
        {
            LoginWindow.Current.Close();
        });
    }

    private void LoginButton_Click(object? sender, RoutedEventArgs e)
    {
        LoginWindow.Show(new LoginView());
    }

    public string GetTitle()
    {
        return ResourceUtil.GetString("RegistView.Title");
    }

    private void UserLicenseAgreementButton_MouseLeftButtonDown(object sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        string link = LinkHelper.GetLinkOfLicenseAgreement("cn");
        WebUtil.OpenUrlInDefaultBrowser(link);
    }

    private void PrivacyAgreementButton_MouseLeftButtonDown(object sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        string link = LinkHelper.GetLinkOfPrivacyAgreement("cn");
        WebUtil.OpenUrlInDefaultBrowser(link);
    }
}
