/*
 * Runs the login page inside the login window. A LoginViewModel is created here and used as the
 * DataContext, and the page listens to its success and failure events. On success the login window
 * closes. On failure a message box shows localized text chosen by the error code. The other
 * buttons either swap the page in the login window or close it and open the WeChat login dialog.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using MsBox.Avalonia;
using Norlenex.Document.Views.Controls;
using norlenex.Editor.ViewModels.Users;
using norlenex.Util;
using Norlenex.WebApi.Model;

namespace norlenex.Editor;

public partial class LoginView :UserControl,Controls.IPageView
{
    private LoginViewModel _loginViewModel;
    
    public LoginView()
    {
        InitializeComponent();
        
        _loginViewModel = new LoginViewModel(false);

        // Removing the handler before adding it means the handler can never end up attached twice.
        _loginViewModel.LoginFailed -= _loginViewModel_LoginFailed;
	    _loginViewModel.LoginFailed += _loginViewModel_LoginFailed; 
	    
	    _loginViewModel.LoginSuccess -= _loginViewModel_LoginSuccess;
	    _loginViewModel.LoginSuccess += _loginViewModel_LoginSuccess;
	    
        DataContext = _loginViewModel;
        
	    RegistButton.Click += RegistButton_Click;
	    GetBackPasswordButton.Click += GetBackPasswordButton_Click;
	    WeChatLoginButton.Click += WeChatLoginButton_Click;
    }
    
    private void WeChatLoginButton_Click(object? sender, RoutedEventArgs e)
    {
	    // The login window is closed first, so the WeChat dialog opens on its own.
	    LoginWindow.Current.Close();

	    WeChatLoginView loginView = new WeChatLoginView(LoginThirdActionType.Login);
	    loginView.ShowDialog(ResourceUtil.GetString("WeChatLoginView.Title"));

    }
    
    private void GetBackPasswordButton_Click(object? sender, RoutedEventArgs e)
    {
	    LoginWindow.Show(new GetBackPasswordView());  
    }
    
    public LoginViewModel  LoginViewModel 
    {
	    get => _loginViewModel;
    }
    
    private void RegistButton_Click(object? sender, RoutedEventArgs e)
    {
	    LoginWindow.Show(new RegistView()); 
    }

    private void _loginViewModel_LoginSuccess(object? sender, EventArgs e)
    {
	    // The close is routed through UIAction.Run, not called directly from the event.
	    UIAction.Run(() =>
	    {
		    LoginWindow.Current.Close();
	    });
    }
    
    private void _loginViewModel_LoginFailed(object sender, ErrorCode errorCode)
    {
	    // The async lambda is wrapped as an Action, so the dispatcher does not wait for the
	    // message box to close.
	    Dispatcher.UIThread.InvokeAsync(new Action(async () =>
	    {
		    // The resource key comes from the enum name, so each ErrorCode member needs a matching
		    // "ErrorCode.<name>" string.
		    string errorMessage = ResourceUtil.GetString($"ErrorCode.{errorCode.ToString()}");
		    await MessageBoxManager
			    .GetMessageBoxStandard(string.Empty, errorMessage)
			    .ShowAsync();
	    }));
    }

    public string GetTitle()
    {
	    return ResourceUtil.GetString("LoginView.Title");
    }
}
