/*
 * Wraps a nickname-edit view model in a user control shown as an OK/Cancel dialog. ShowDialog
 * builds a CustomMessageBox around this control and links its button panel to the view model's
 * CanBeModified event. When OK is pressed, PreviewOKButtonClick runs StartNicknameEdit, and any
 * exception is logged and shown.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels.Users;
using norlenex.Util;
using System;
using System.Threading.Tasks;

namespace norlenex.Editor;

public partial class NicknameEditView : CustomUserControl
{
	public NicknameEditView()
	{
		InitializeComponent();
		ViewModel = new NicknameEditViewModel ();
		DataContext = ViewModel;
	}

	public NicknameEditViewModel ViewModel{get;private set;}
	public override string GetTitle()
	{
		return ResourceUtil.GetString("AccountModifyView.Title.Nickname");
	}
	public override bool PreviewOKButtonClick(object sender, RoutedEventArgs e)
	{
		try 
		{
			ViewModel.StartNicknameEdit();
			return true;
		}
		catch (Exception exc)
		{
			Log.Error($"Error:{exc}");
			// Not awaited, because this method is synchronous.
			MessageBoxManager.GetMessageBoxStandard(string.Empty, exc.Message).ShowAsync();
			return false;
		}
		
	}
	public async Task<ButtonResult> ShowDialog(Window owner)
	{
		CustomMessageBox box = CustomMessageBox.GetNewInstance(null, null, ButtonEnum.OkCancel, true, this, owner);
		ViewModel.CanBeModified -= box.EnableMessageBoxButtonPanel;
		ViewModel.CanBeModified += box.EnableMessageBoxButtonPanel;
		// Applies the current CanModify value, since the handler only sees later changes.
		box.EnableMessageBoxButtonPanel(this, ViewModel.CanModify);

		return await box.ShowDialog<ButtonResult>(owner);
	}
}
