/*
 * Builds the registration page hosted in LoginWindow. It creates a RegistViewModel and closes the
 * window when registration succeeds. Errors show a localized message keyed "ErrorCode." plus the
 * enum name. LoginButton swaps the window back to a new LoginView, and two mouse handlers open the
 * license and privacy agreement links in the default browser.
 */
using Norlenex.ViewModels.Helper;
using Norlenex.ViewModels.Users;
using Norlenex.WebApi.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Utils;
using WPF.Windows;

namespace Norlenex.Views.Users
{
    public partial class RegistView : UserControl, IPageView
    {
        private RegistViewModel _registViewModel;
        public RegistView()
        {
            InitializeComponent();
            this.LoginButton.Click += LoginButton_Click;

            _registViewModel = new RegistViewModel();
            this.DataContext = _registViewModel;
            // Each RegistView creates its own view model, so these handlers are attached once per
            // instance.
            _registViewModel.RegistSuccess += _registViewModel_RegistSuccess;
            _registViewModel.Error += _registViewModel_Error;
        }
        private void _registViewModel_Error(object sender, ErrorCode errorCode)
        {
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                CustomMessageBox.Show(ResourceUtil.GetString("ErrorCode." + errorCode.ToString()), LoginWindow.Current, MessageBoxButton.OK);
            }));
        }

        private void _registViewModel_RegistSuccess(object sender, EventArgs e)
        {
            // Queued on the view's dispatcher so the window is closed from its own thread.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                LoginWindow.Current.Close();
            }));
        }
        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            // Replaces the content of the same open window rather than opening another.
            LoginWindow.Show(new LoginView());
        }
        public string GetTitle()
        {
            return ResourceUtil.GetString("RegistView.Title");
        }

        private void UserLicenseAgreementButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WebUtil.OpenUrlInDefaultBrowser(LinkHelper.GetLinkOfLicenseAgreement());
        }

        private void PrivacyAgreementButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WebUtil.OpenUrlInDefaultBrowser(LinkHelper.GetLinkOfPrivacyAgreement());
        }
    }
}
