/*
 * Hosts an industry change form inside an OK/Cancel message box, with its own view model as data
 * context. The box's buttons are enabled or disabled to follow the view model's modify state, and
 * OK starts the change, logging any exception.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using MsBox.Avalonia.Enums;
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels.Users;
using norlenex.Util;
using System.Threading.Tasks;

namespace norlenex.Editor;

public partial class IndustryChangeView : CustomUserControl
{
    public IndustryChangeView()
    {
        InitializeComponent();
        ViewModel = new IndustryChangeViewModel();
        this.DataContext = ViewModel;
    }
    public IndustryChangeViewModel ViewModel { get; private set; }
    public override string GetTitle()
    {
        return ResourceUtil.GetString("AccountModifyView.Title.Industry");
    }
    public override bool PreviewOKButtonClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // An exception here is logged and turned into false, so OK never throws.
            this.ViewModel.StarIndustryChange();
            return true;
        }
        catch (System.Exception ex)
        {
            Log.Error($"Error:{ex}");
            return false;
        }
    }
    public async Task<ButtonResult> ShowDialog(Window owner)
    {
        var dlg = CustomMessageBox.GetNewInstance(null, null, ButtonEnum.OkCancel, true, this, owner);
        // Removing before adding keeps the same handler from being attached twice.
        this.ViewModel.CanBeModified -= dlg.EnableMessageBoxButtonPanel;
        this.ViewModel.CanBeModified += dlg.EnableMessageBoxButtonPanel;
        // Applies the current CanModify state now, because the subscription only covers changes
        // raised after it.
        dlg.EnableMessageBoxButtonPanel(this, this.ViewModel.CanModify);
        return await dlg.ShowDialog<ButtonResult>(owner);
    }
}
