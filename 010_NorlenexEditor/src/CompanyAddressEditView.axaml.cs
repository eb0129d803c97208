/*
 * Hosts the company address editing form inside a custom OK/Cancel message box. The constructor
 * creates the view model and binds it as the data context. ShowDialog ties the view model's
 * CanBeModified event to the box's button panel, and PreviewOKButtonClick starts the edit when OK
 * is pressed.
 */
using norlenex.Editor.Controls;
using MsBox.Avalonia.Enums;
using norlenex.Editor.Views;
using norlenex.Util;
using Avalonia.Controls;
using Avalonia.Interactivity;
using ReactiveUI;
using System;
using System.Threading.Tasks;

namespace norlenex.Editor;

public partial class CompanyAddressEditView : CustomUserControl
{
    public ViewModels.Users.CompanyAddressEditViewModel ViewModel
    {
        get;
        private set;
    }

    public CompanyAddressEditView()
    {
        InitializeComponent();

        ViewModel = new ViewModels.Users.CompanyAddressEditViewModel();
        DataContext = ViewModel;
    }

    public override string GetTitle()
    {
        return ResourceUtil.GetString("AccountModifyView.Title.CompanyAddress");
    }

    /// <summary>
    /// Returns true only when StartCompanyAddressEdit completes without throwing. Otherwise the
    /// exception is logged and its message is shown in an Ok box that is not awaited, so false
    /// comes back at once.
    /// </summary>
    public override bool PreviewOKButtonClick(object sender, RoutedEventArgs e)
    {
        try
        {
            ViewModel.StartCompanyAddressEdit();
            return true;
        }
        catch (Exception ex)
        {
            Log.Error($"Error:{ex}");
            _ = MsBox.Avalonia.MessageBoxManager.GetMessageBoxStandard("错误信息", ex.Message, ButtonEnum.Ok).ShowAsync();
            return false;
        }
    }

    public async Task<ButtonResult> ShowDialog(Window owner)
    {
        var msgBox = CustomMessageBox.GetNewInstance(null, null, ButtonEnum.OkCancel, true, this, owner);
        // Removing before adding keeps this handler from being attached twice. The direct call
        // then sets the buttons from the current CanModify value before any event is raised.
        ViewModel.CanBeModified -= msgBox.EnableMessageBoxButtonPanel;
        ViewModel.CanBeModified += msgBox.EnableMessageBoxButtonPanel;
        msgBox.EnableMessageBoxButtonPanel(this, ViewModel.CanModify);
        return await msgBox.ShowDialog<ButtonResult>(owner);
    }
}
