/*
 * Lets the user change a mobile phone number inside a custom OK/Cancel message box. The
 * constructor creates the view model and binds it, and the OK handler starts the change. The
 * dialog's buttons are enabled or disabled through the view model's CanBeModified event.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using MsBox.Avalonia.Enums;
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels.Users;
using norlenex.Util;
using System;
using System.Threading.Tasks;

namespace norlenex.Editor;

public partial class MobilePhoneChangeView : CustomUserControl
{
    public MobilePhoneChangeView()
    {
        InitializeComponent();

        ViewModel = new MobilePhoneChangeViewModel();
        DataContext = ViewModel;
    }
    public MobilePhoneChangeViewModel ViewModel { get; private set; }

    public override string GetTitle()
    {
        return ResourceUtil.GetString("AccountModifyView.Title.MobilePhone");
    }

    public override bool PreviewOKButtonClick(object sender, RoutedEventArgs e)
    {
        try
        {
            ViewModel.StartMobilePhoneChange();

            return true;
        }
        catch (Exception exc)
        {
            Log.Error($"Error:{exc}");

            // The box is not awaited, so false is returned at once while the error is still
            // showing.
            MsBox.Avalonia.MessageBoxManager.GetMessageBoxStandard("", exc.Message).ShowAsync();

            return false;
        }
    }

    public async Task<ButtonResult> ShowDialog(Window owner)
    {
        var msgBox = CustomMessageBox.GetNewInstance(null, null, ButtonEnum.OkCancel, true, this, owner);

        // Unsubscribing first keeps the handler from being attached twice if ShowDialog runs again
        // on this view.
        ViewModel.CanBeModified -= msgBox.EnableMessageBoxButtonPanel;
        ViewModel.CanBeModified += msgBox.EnableMessageBoxButtonPanel;
        // Applies the current CanModify state right away, so the buttons start correct before any
        // event fires.
        msgBox.EnableMessageBoxButtonPanel(this, ViewModel.CanModify);
        msgBox.Height = 320;
        return await msgBox.ShowDialog<ButtonResult>(owner);
    }
}
