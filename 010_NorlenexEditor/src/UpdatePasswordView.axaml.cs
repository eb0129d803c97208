/*
 * Lets the user change a password inside a custom OK/Cancel message box, with its own view model
 * bound as data context. The view model's CanBeModified event turns the dialog's buttons on and
 * off, and OK runs StartUpdatePassword.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using norlenex.Editor.ViewModels.Users;
using norlenex.Util;
using System;
using System.Text;
using System.Threading.Tasks;

namespace norlenex.Editor;

public partial class UpdatePasswordView : Controls.CustomUserControl
{
    public UpdatePasswordView()
    {
        InitializeComponent();
        ViewModel = new UpdatePasswordViewModel();
        this.DataContext = ViewModel;
    }
    public UpdatePasswordViewModel ViewModel
    {
        get;
        private set;
    }
    public override string GetTitle()
    {
        return ResourceUtil.GetString("AccountModifyView.Title.Password");
    }
    /// <summary>
    /// Returning false keeps the dialog open after a failed update; the error box is started
    /// without being awaited.
    /// </summary>
    public override bool PreviewOKButtonClick(object sender, RoutedEventArgs e)
    {
        try
        {
            ViewModel.StartUpdatePassword();
            return true;
        }catch(Exception ex)
        {
            Log.Error($"Error:{ex}");
            MessageBoxManager.GetMessageBoxStandard(string.Empty, ex.Message).ShowAsync();
            return false;
        }
    }
    public async Task<ButtonResult> ShowDialog(Window owner)
    {
        var msgbox = Controls.CustomMessageBox.GetNewInstance(null, null, ButtonEnum.OkCancel, true, this, owner);
        // Removing before adding keeps the handler from being attached twice to this view model.
        ViewModel.CanBeModified -= msgbox.EnableMessageBoxButtonPanel;
        ViewModel.CanBeModified += msgbox.EnableMessageBoxButtonPanel;
        msgbox.Height = 400;
        msgbox.Width = 530;
        // Sets the starting button state from CanModify, since the event reports only later
        // changes.
        msgbox.EnableMessageBoxButtonPanel(this, ViewModel.CanModify);
        return await msgbox.ShowDialog<ButtonResult>(owner);
    }
}
