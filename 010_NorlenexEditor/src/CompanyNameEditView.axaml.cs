/*
 * Provides the company name editing form, shown in a custom OK/Cancel message box, in the same
 * shape as the address editor. A freshly created view model serves as the data context. Its
 * CanBeModified event toggles the box's button panel, and confirming OK calls
 * StartCompanyNameEdit.
 */
using norlenex.Editor.Controls;
using MsBox.Avalonia.Enums;
using norlenex.Editor.Views;
using norlenex.Util;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using ReactiveUI;
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;

namespace norlenex.Editor;

public partial class CompanyNameEditView : CustomUserControl
{
    public ViewModels.Users.CompanyNameEditViewModel ViewModel
    {
        get;
        private set;
    }

    public CompanyNameEditView()
    {
        InitializeComponent();

        ViewModel = new ViewModels.Users.CompanyNameEditViewModel();
        DataContext = ViewModel;
    }

    public override string GetTitle()
    {
        return ResourceUtil.GetString("AccountModifyView.Title.CompanyName");
    }

    /// <summary>
    /// Returns true only when StartCompanyNameEdit finishes without throwing. On an exception, the
    /// full exception is logged and only its message is shown in a standard Ok box. ShowAsync is
    /// not awaited, so false is returned immediately.
    /// </summary>
    public override bool PreviewOKButtonClick(object sender, RoutedEventArgs e)
    {
        try
        {
            ViewModel.StartCompanyNameEdit();
            return true;
        }
        catch (Exception ex)
        {
            Log.Error($"Error:{ex}");
            MsBox.Avalonia.MessageBoxManager.GetMessageBoxStandard("错误信息", ex.Message, ButtonEnum.Ok).ShowAsync();
            return false;
        }
    }

    public async Task<ButtonResult> ShowDialog(Window owner)
    {
        var msgBox = CustomMessageBox.GetNewInstance(null, null, ButtonEnum.OkCancel, true, this, owner);
        // Detaching first means the same handler is never registered twice. The explicit call then
        // matches the buttons to CanModify before the event ever fires.
        ViewModel.CanBeModified -= msgBox.EnableMessageBoxButtonPanel;
        ViewModel.CanBeModified += msgBox.EnableMessageBoxButtonPanel;
        msgBox.EnableMessageBoxButtonPanel(this, ViewModel.CanModify);
        // The dialog is shown over the MainWindow resolved from the application's service
        // provider, not over the owner argument. GetRequiredService throws if no MainWindow is
        // registered.
        return await msgBox.ShowDialog<ButtonResult>(App.ServiceProvider.GetRequiredService<MainWindow>());
    }
}
