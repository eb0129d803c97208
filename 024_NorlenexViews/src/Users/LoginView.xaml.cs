/*
 * Builds the login page shown inside LoginWindow. It creates a LoginViewModel, listens for its
 * success and failure events, and wires buttons that swap the window's content to registration or
 * password recovery. A successful login closes the window. A failure shows a localized message
 * whose resource key is "ErrorCode." followed by the enum member's name.
 */
using Norlenex.ViewModels.Users;
using Norlenex.WebApi.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using Utils;
using WPF.Controls;
using WPF.Windows;

namespace Norlenex.Views.Users
{
    public partial class LoginView : UserControl, IPageView
    {
        private LoginViewModel _loginViewModel;
        public LoginView()
        {
            InitializeComponent();

            _loginViewModel = new LoginViewModel(false);
            // Removing before adding keeps each handler attached exactly once.
            _loginViewModel.LoginFailed -= _loginViewModel_LoginFailed;
            _loginViewModel.LoginFailed += _loginViewModel_LoginFailed;
            _loginViewModel.LoginSuccess -= _loginViewModel_LoginSuccess;
            _loginViewModel.LoginSuccess += _loginViewModel_LoginSuccess;
            DataContext = _loginViewModel;

            this.RegistButton.Click += new RoutedEventHandler(RegistButton_Click);
            this.GetBackPasswordButton.Click += GetBackPasswordButton_Click;
            this.WeChatLoginButton.Click += WeChatLoginButton_Click;
        }

        private void WeChatLoginButton_Click(object sender, RoutedEventArgs e)
        {
            // The login window is closed first, and WeChat login then opens as its own dialog.
            LoginWindow.Current.Close();
            WeChatLoginView weChatLoginView = new WeChatLoginView(LoginThirdActionType.Login);
            weChatLoginView.ShowDialog(ResourceUtil.GetString("WeChatLoginView.Title"));
        }

        private void GetBackPasswordButton_Click(object sender, RoutedEventArgs e)
        {
            // LoginWindow.Show reuses the open window and only replaces its content.
            LoginWindow.Show(new GetBackPasswordView());
        }

        public LoginViewModel LoginViewModel
        {
            get { return _loginViewModel; }
        }


        private void RegistButton_Click(object sender, RoutedEventArgs e)
        {
            LoginWindow.Show(new RegistView());
        }
        private void _loginViewModel_LoginSuccess(object sender, EventArgs e)
        {
            UIAction.Run(() =>
            {
                LoginWindow.Current.Close();
            });
        }
        private void _loginViewModel_LoginFailed(object sender, ErrorCode errorCode)
        {
            // BeginInvoke queues the message box onto this view's dispatcher thread instead of
            // showing it from the event's own thread.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                CustomMessageBox.Show(ResourceUtil.GetString("ErrorCode." + errorCode.ToString()), LoginWindow.Current, MessageBoxButton.OK);
            }));
        }

        public string GetTitle()
        {
            return ResourceUtil.GetString("LoginView.Title");
        }
    }
}
