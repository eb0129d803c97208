/*
 * Content for an OK/Cancel dialog that edits the company address through a
 * CompanyAddressEditViewModel, which the control creates and sets as its own DataContext.
 * ShowDialog wraps the control in a new CustomMessageBox and ties the box's button panel to the
 * view model's CanBeModified event. It then returns the box's result once ShowDialog returns.
 * PreviewOKButtonClick asks the view model to start the edit. If that throws, it logs the
 * exception, shows its message and returns false.
 */
using System;
using System.Text;
using WPF.Controls;
using Norlenex.ViewModels.Users;
using System.Windows;
using Utils;
using WPF.Windows;

namespace Norlenex.Views.Users
{
    /// <summary>
    /// CompanyAddressEditView.xaml 的交互逻辑
    /// </summary>
    public partial class CompanyAddressEditView : CustomUserControl
    {
        /// <summary>
        /// CompanyAddressEditView
        /// </summary>
        public CompanyAddressEditView()
        {
            InitializeComponent();

            ViewModel = new CompanyAddressEditViewModel();
            DataContext = ViewModel;
        }

        /// <summary>
        /// ViewModel
        /// </summary>
        public CompanyAddressEditViewModel ViewModel
        {
            get;
            private set;
        }

        /// <summary>
        /// Get customized title of dlg.
        /// </summary>
        /// <returns>ResourceKey</returns>
        public override string GetTitle()
        {
            return ResourceUtil.GetString("AccountModifyView.Title.CompanyAddress");
        }

        /// <summary>
        /// Process PreviewOKButtonClick
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        /// <returns></returns>
        public override bool PreviewOKButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // start company address modify
                ViewModel.StartCompanyAddressEdit();

                // True is returned only when StartCompanyAddressEdit completes without throwing.
                return true;
            }
            catch (Exception ex)
            {
                // The error is logged before the message box is shown.
                LogUtil.Log(ex, "");

                CustomMessageBox.Show(ex.Message, OwnerWindow, MessageBoxButton.OK);
                // False reports to the caller that the edit failed.
                return false;
            }
        }

        /// <summary>
        /// Show dialog
        /// </summary>
        /// <param name="owner">owner window</param>
        /// <returns>MessageBoxResult</returns>
        public MessageBoxResult ShowDialog(Window owner)
        {
            var messageBox = CustomMessageBox.GetNewInstance(
                null, null,
                MessageBoxButton.OKCancel,
                Visibility.Visible,
                this, owner
            );
            // Removing the handler before adding it means this box's handler is attached at most
            // once.
            ViewModel.CanBeModified -= messageBox.EnableMessageBoxButtonPanel;
            ViewModel.CanBeModified += messageBox.EnableMessageBoxButtonPanel;

            // Applying CanModify now starts the panel in the view model's current state rather
            // than waiting for the next CanBeModified event.
            messageBox.EnableMessageBoxButtonPanel(this, ViewModel.CanModify);

            messageBox.ShowDialog();

            // The result is read only after ShowDialog has returned.
            return messageBox.MessageBoxResult;
        }
    }
}
