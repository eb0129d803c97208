/*
 * Builds a password-change form that is shown inside a CustomMessageBox with OK and Cancel
 * buttons. The box's button panel follows the view model's CanBeModified event.
 * PreviewOKButtonClick starts the update and returns true. If the update throws, it logs the
 * error, shows the exception's message and returns false.
 */
using Norlenex.ViewModels.Users;
using System;
using System.Windows;
using System.Windows.Controls;
using Utils;
using WPF.Controls;
using WPF.Windows;

namespace Norlenex.Views.Users
{
    public partial class UpdatePasswordView : CustomUserControl
    {
        public UpdatePasswordView()
        {
            InitializeComponent();
            ViewModel = new UpdatePasswordViewModel();
            this.DataContext = ViewModel;
        }

        public UpdatePasswordViewModel ViewModel { get; private set; }

        public override string GetTitle()
        {
            return ResourceUtil.GetString("AccountModifyView.Title.Password");
        }

        public override bool PreviewOKButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ViewModel.StartUpdatePassword();
                return true;
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
                CustomMessageBox.Show(ex.Message, this.OwnerWindow, MessageBoxButton.OK);
                return false;
            }
        }

        public MessageBoxResult ShowDialog(Window owner)
        {
            var messageBox = CustomMessageBox.GetNewInstance(null, null, MessageBoxButton.OKCancel, Visibility.Visible, this, owner);
            ViewModel.CanBeModified -= messageBox.EnableMessageBoxButtonPanel;
            ViewModel.CanBeModified += messageBox.EnableMessageBoxButtonPanel;
            // Seeds the button panel with the current CanModify before any CanBeModified event
            // fires.
            messageBox.EnableMessageBoxButtonPanel(this, ViewModel.CanModify);
            // ShowDialog blocks until the box closes, and only then is its result read.
            messageBox.ShowDialog();
            return messageBox.MessageBoxResult;
        }
    }
}
