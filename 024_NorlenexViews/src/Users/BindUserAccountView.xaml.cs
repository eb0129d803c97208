/*
 * A window that builds a BindWeChatViewModel from the given state and login type and uses it as
 * its DataContext. When the view model raises LoginSuccess, the window closes, and when it raises
 * Error, a localized message box appears. Both handlers do their UI work inside UIAction.Run.
 */
using System;
using System.Text;
using System.Windows;

using Norlenex.ViewModels.Users;
using WPF.Windows;
using Norlenex.WebApi.Model;
using Utils;

namespace Norlenex.Views.Users
{
    /// <summary>
    /// BindUserAccountView.xaml 的交互逻辑
    /// </summary>
    public partial class BindUserAccountView : SimpleWindow
    {
        public BindUserAccountView(string state, LoginThirdActionType loginType = LoginThirdActionType.Login)
        {
            InitializeComponent();

            // The window's owner is the application's main window.
            Owner = Application.Current.MainWindow;
            ViewModel = new BindWeChatViewModel(state, loginType);
            ViewModel.Error += _bindWeChatViewModel_Error;
            // The view model is subscribed before it becomes the DataContext.
            ViewModel.LoginSuccess += _bindWeChatViewModel_LoginSuccess;
            DataContext = ViewModel;
        }

        private void _bindWeChatViewModel_LoginSuccess(object sender, EventArgs e)
        {
            UIAction.Run(() =>
            {
                Close();
            });
        }

        private void _bindWeChatViewModel_Error(object sender, ErrorCode errorCode)
        {
            UIAction.Run(() =>
            {
                // The resource key is "ErrorCode." plus the enum name, so a member named X looks
                // up "ErrorCode.X". The box is owned by LoginWindow.Current, not by this window.
                CustomMessageBox.Show(
                    ResourceUtil.GetString("ErrorCode." + errorCode.ToString()),
                    LoginWindow.Current,
                    MessageBoxButton.OK
                );
            });
        }

        /// <summary>
        /// ViewModel
        /// </summary>
        public BindWeChatViewModel ViewModel
        {
            get;
            private set;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
