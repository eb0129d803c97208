/*
 * Shows the signed-in user's account data through a PersonalAccountViewModel and opens an editing
 * dialog whenever that view model raises CommandRequest. The constructor builds the view model,
 * starts refreshing the user's additional info and cloud storage, subscribes to CommandRequest and
 * sets the DataContext. Each PersonalActions value is routed to a Show method that creates a
 * dialog and forwards its ModifyStart, ModifyEnd, ModifyError and ModifySuccess events to the view
 * model's handlers. The password and mobile-phone dialogs also send ModifySuccess to this window's
 * OnModifySuccess, which closes the window and returns the user to the login window. The profile
 * picture action picks a file first and then hands it to a background task.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using norlenex.Editor.Controls;
using norlenex.Editor.Services;
using norlenex.Editor.ViewModels.Navigates;
using norlenex.Editor.ViewModels.Users;
using norlenex.Util;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace norlenex.Editor;

public partial class PersonalAccountView : SimpleWindow
{
	public PersonalAccountView()
	{
		// Layout resources are added before InitializeComponent so that the markup loaded there
		// can resolve them.
		AddLayoutResources();
		InitializeComponent();
		ViewModel = new PersonalAccountViewModel();
		ViewModel.User.RefreshUserAdditionInfoAsync();
		ViewModel.User.RefreshUserCloudStorageAsync();
		// Removing the handler before adding it keeps it attached only once, so each request opens
		// only one dialog.
		ViewModel.CommandRequest -= PersonalAccountViewModel_CommandRequest;
		ViewModel.CommandRequest += PersonalAccountViewModel_CommandRequest;
		// DataContext is assigned after the view model is fully set up, so bindings see a view
		// model whose handler is already wired.
		DataContext = ViewModel;
	}

	/// <summary>
	/// Resolved from App.ServiceProvider on first use in ShowProfilePictureUploadView and reused
	/// for later uploads.
	/// </summary>
	private IFileDialogService _dialogService;
	public PersonalAccountViewModel ViewModel
	{
		get;
		private set;
	}
	/// <summary>
	/// Any PersonalActions value without a case is ignored. An exception thrown while building or
	/// showing a dialog is logged here and is not rethrown.
	/// </summary>
	private void PersonalAccountViewModel_CommandRequest(object sender, PersonalActions action, object agrs)
	{
		try
		{
			switch (action)
			{
				case PersonalActions.ProfilePictureUpload:
					ShowProfilePictureUploadView(sender, agrs);
					break;
				case PersonalActions.NicknameEdit:
					ShowNicknameEditView(sender, agrs);
					break;
				case PersonalActions.PasswordUpdate:
					ShowPasswordUpdateView(sender, agrs);//密码修改
					break;
				case PersonalActions.MobilePhoneChange:
					ShowMobilePhoneChangeView(sender, agrs);
					break;
				case PersonalActions.WeChatBind:
					ShowWeChatBindView(sender, agrs);//绑定微信
					break;
				case PersonalActions.CompanyNameEdit:
					ShowCompanyNameEditView(sender, agrs);
					break;
				case PersonalActions.IndustryChange:
					ShowIndustryChangeView(sender, agrs);
					break;
				case PersonalActions.CompanyAddressEdit:
					ShowCompanyAddressEditView(sender, agrs);
					break;
			}
		}
		catch (Exception ex)
		{
			Log.Error($"Error:{ex.ToString()}");
		}
	}
	/// <summary>
	/// Reacts only to success raised by UpdatePasswordViewModel or MobilePhoneChangeViewModel. Both
	/// branches close this window, show a message, then open a fresh LoginView whose login info is
	/// cleared and whose Account is prefilled. For example, DataEventArgs&lt;string&gt; carrying
	/// "alice" prefills "alice", while any other argument leaves the account empty.
	/// </summary>
	public void OnModifySuccess(object sender, object agrs)
	{
		try
		{
			if (sender is UpdatePasswordViewModel)
			{
				// The work is posted to the UI thread because the success event may be raised off
				// it, and closing windows or showing message boxes must happen on the UI thread.
				Dispatcher.UIThread.InvokeAsync(async () =>
				{
					try
					{
						// This window closes before the message box appears, so the message box
						// has no account window behind it.
						this.Close();
						string msg = ResourceUtil.GetString("LoginView.ResetPasswordSuccess");
						await MessageBoxManager.GetMessageBoxStandard(string.Empty, msg, ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.None).ShowAsync();
						string account = string.Empty;
						if (agrs is DataEventArgs<string> args)
						{
							if (args != null)
							{
								account = args.Data;
							}
						}
						LoginView loginWindow = new LoginView();
						loginWindow.LoginViewModel.ClearLoginInfo();
						loginWindow.LoginViewModel.Account = account;
						LoginWindow.Show(loginWindow);
					}
					catch (Exception exc)
					{
						Log.Error($"Error:{exc.ToString()}");
					}
				});
			}
			else if (sender is MobilePhoneChangeViewModel)
			{
				// Same sequence as the password branch but with its own message text.
				Dispatcher.UIThread.InvokeAsync(async () =>
				{
					try
					{
						this.Close();
						string msg = ResourceUtil.GetString("AccountModifyView.BindSuccess.WeChat");
						await MessageBoxManager.GetMessageBoxStandard(string.Empty, msg, ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.None).ShowAsync();
						string account = string.Empty;
						if (agrs is DataEventArgs<string> args)
						{
							if (args != null)
							{
								account = args.Data;
							}
						}
						LoginView loginWindow = new LoginView();
						loginWindow.LoginViewModel.ClearLoginInfo();
						loginWindow.LoginViewModel.Account = account;
						LoginWindow.Show(loginWindow);
					}
					catch (Exception exc)
					{
						Log.Error($"Error:{exc.ToString()}");
					}
				});
			}
		}
		catch (Exception ex)
		{
			Log.Error($"Error:{ex.ToString()}");
		}
	}

	/// <summary>
	/// 显示头像上传页面
	/// </summary>
	private async void ShowProfilePictureUploadView(object sender, object agrs)
	{
		FileInfo imgFile = null;
		try
		{
			// The ??= operator resolves the dialog service only when the field is still null.
			_dialogService ??= App.ServiceProvider.GetRequiredService<IFileDialogService>();
			// Multi-select is turned off and the picker is limited to PNG, BMP, JPEG and TIFF
			// patterns and MIME types. Only the first returned file is used.
			var files = await _dialogService.OpenFilesAsync(ResourceUtil.GetString("AccountModifyView.OpenFile.ProfilePicture"),
				false, new Avalonia.Platform.Storage.FilePickerFileType("图片文件")
				{
					Patterns = ["*.png", "*.bmp", "*.jpeg", "*.jpg", "*.tiff", "*.tif"],
					MimeTypes = ["image/png", "image/bmp", "image/jpeg", "image/tiff"]
				});
			var file = files.FirstOrDefault();
			// A cancelled picker yields no file, and the method returns without a message.
			if (file == null)
			{
				return;
			}
			//打开选择的文件
			imgFile = new FileInfo(file.Path.LocalPath);
			// A file that has disappeared or is empty is skipped without a message.
			if (!imgFile.Exists || imgFile.Length == 0)
			{
				return;
			}
		}
		catch (Exception exc)
		{
			Log.Error($"Error:{exc.ToString()}");
			// Failures while picking or inspecting the file are logged and their message is shown
			// to the user. The method then returns, so no upload starts.
			UIAction.Run(async () => await MessageBoxManager.GetMessageBoxStandard(string.Empty, exc.Message,
									ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.None).ShowAsync());
			return;
		}
		// The upload runs on a worker thread and is not awaited, so this method returns while the
		// upload runs.
		Task.Run(() => ShowProfilePictureUploadView(imgFile, null, null));
	}

	/// <summary>
	/// 显示姓名编辑页面
	/// </summary>
	private void ShowNicknameEditView(object sender, object agrs)
	{
		// The nickname dialog's events go only to the view model. It is opened modally but not
		// awaited, so this method returns at once.
		NicknameEditView edit = new NicknameEditView();
		edit.ViewModel.ModifyStart -= ViewModel.OnModifyStart;
		edit.ViewModel.ModifyStart += ViewModel.OnModifyStart;
		edit.ViewModel.ModifyEnd -= ViewModel.OnModifyEnd;
		edit.ViewModel.ModifyEnd += ViewModel.OnModifyEnd;
		edit.ViewModel.ModifyError -= ViewModel.OnModifyError;
		edit.ViewModel.ModifyError += ViewModel.OnModifyError;
		edit.ViewModel.ModifySuccess -= ViewModel.OnModifySuccess;
		edit.ViewModel.ModifySuccess += ViewModel.OnModifySuccess;
		edit.ShowDialog(this);
	}

	/// <summary>
	/// 显示修改密码窗体
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="agrs"></param>
	private async void ShowPasswordUpdateView(object sender, object agrs)
	{
		// Success here is subscribed twice, to the view model and then to this window's
		// OnModifySuccess. Both handlers run, and the second one closes this window.
		UpdatePasswordView update = new UpdatePasswordView();
		update.ViewModel.ModifyStart -= ViewModel.OnModifyStart;
		update.ViewModel.ModifyStart += ViewModel.OnModifyStart;
		update.ViewModel.ModifyEnd -= ViewModel.OnModifyEnd;
		update.ViewModel.ModifyEnd += ViewModel.OnModifyEnd;
		update.ViewModel.ModifyError -= ViewModel.OnModifyError;
		update.ViewModel.ModifyError += ViewModel.OnModifyError;
		update.ViewModel.ModifySuccess -= ViewModel.OnModifySuccess;
		update.ViewModel.ModifySuccess += ViewModel.OnModifySuccess;
		update.ViewModel.ModifySuccess -= OnModifySuccess;
		update.ViewModel.ModifySuccess += OnModifySuccess;
		// Awaiting the modal dialog keeps this method suspended until the dialog closes.
		await update.ShowDialog(this);
	}

	/// <summary>
	/// 显示更换绑定手机窗体
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="agrs"></param>
	private async void ShowMobilePhoneChangeView(object sender, object agrs)
	{
		// Wired like the password dialog, so a successful phone change also closes this window and
		// reopens the login window.
		MobilePhoneChangeView view = new MobilePhoneChangeView();
		view.ViewModel.ModifyStart -= ViewModel.OnModifyStart;
		view.ViewModel.ModifyStart += ViewModel.OnModifyStart;
		view.ViewModel.ModifyEnd -= ViewModel.OnModifyEnd;
		view.ViewModel.ModifyEnd += ViewModel.OnModifyEnd;
		view.ViewModel.ModifyError -= ViewModel.OnModifyError;
		view.ViewModel.ModifyError += ViewModel.OnModifyError;
		view.ViewModel.ModifySuccess -= ViewModel.OnModifySuccess;
		view.ViewModel.ModifySuccess += ViewModel.OnModifySuccess;
		view.ViewModel.ModifySuccess -= OnModifySuccess;
		view.ViewModel.ModifySuccess += OnModifySuccess;
		await view.ShowDialog(this);
	}

	/// <summary>
	/// 显示绑定微信
	/// </summary>
	private void ShowWeChatBindView(object sender, object agrs)
	{
		// Opens the WeChat login view in bind mode. Its ShowDialog takes a localized title instead
		// of an owner window, and its success goes only to the view model.
		WeChatLoginView view = new WeChatLoginView(LoginThirdActionType.Bind);
		view.ViewModel.ModifyStart -= ViewModel.OnModifyStart;
		view.ViewModel.ModifyStart += ViewModel.OnModifyStart;
		view.ViewModel.ModifyEnd -= ViewModel.OnModifyEnd;
		view.ViewModel.ModifyEnd += ViewModel.OnModifyEnd;
		view.ViewModel.ModifyError -= ViewModel.OnModifyError;
		view.ViewModel.ModifyError += ViewModel.OnModifyError;
		view.ViewModel.ModifySuccess -= ViewModel.OnModifySuccess;
		view.ViewModel.ModifySuccess += ViewModel.OnModifySuccess;
		view.ShowDialog(ResourceUtil.GetString("AccountModifyView.Title.WeChat"));
	}

	/// <summary>
	/// 显示单位编辑页面
	/// </summary>
	private void ShowCompanyNameEditView(object sender, object agrs)
	{
		// Company-name changes are reported only to the view model, and this window stays open.
		CompanyNameEditView edit = new CompanyNameEditView();
		edit.ViewModel.ModifyStart -= ViewModel.OnModifyStart;
		edit.ViewModel.ModifyStart += ViewModel.OnModifyStart;
		edit.ViewModel.ModifyEnd -= ViewModel.OnModifyEnd;
		edit.ViewModel.ModifyEnd += ViewModel.OnModifyEnd;
		edit.ViewModel.ModifyError -= ViewModel.OnModifyError;
		edit.ViewModel.ModifyError += ViewModel.OnModifyError;
		edit.ViewModel.ModifySuccess -= ViewModel.OnModifySuccess;
		edit.ViewModel.ModifySuccess += ViewModel.OnModifySuccess;
		edit.ShowDialog(this);
	}

	/// <summary>
	/// 显示行业更换页面
	/// </summary>
	private void ShowIndustryChangeView(object sender, object agrs)
	{
		// Industry changes follow the same pattern. The dialog is shown modally but not awaited.
		IndustryChangeView view = new IndustryChangeView();
		view.ViewModel.ModifyStart -= ViewModel.OnModifyStart;
		view.ViewModel.ModifyStart += ViewModel.OnModifyStart;
		view.ViewModel.ModifyEnd -= ViewModel.OnModifyEnd;
		view.ViewModel.ModifyEnd += ViewModel.OnModifyEnd;
		view.ViewModel.ModifyError -= ViewModel.OnModifyError;
		view.ViewModel.ModifyError += ViewModel.OnModifyError;
		view.ViewModel.ModifySuccess -= ViewModel.OnModifySuccess;
		view.ViewModel.ModifySuccess += ViewModel.OnModifySuccess;
		view.ShowDialog(this);
	}

	/// <summary>
	/// 显示单位地址编辑窗口
	/// </summary>
	private async void ShowCompanyAddressEditView(object sender, object agrs)
	{
		// Unlike the name and industry dialogs, the address dialog is awaited, so this method
		// finishes only after the dialog closes.
		CompanyAddressEditView cae = new CompanyAddressEditView();
		cae.ViewModel.ModifyStart -= ViewModel.OnModifyStart;
		cae.ViewModel.ModifyStart += ViewModel.OnModifyStart;
		cae.ViewModel.ModifyEnd -= ViewModel.OnModifyEnd;
		cae.ViewModel.ModifyEnd += ViewModel.OnModifyEnd;
		cae.ViewModel.ModifyError -= ViewModel.OnModifyError;
		cae.ViewModel.ModifyError += ViewModel.OnModifyError;
		cae.ViewModel.ModifySuccess -= ViewModel.OnModifySuccess;
		cae.ViewModel.ModifySuccess += ViewModel.OnModifySuccess;
		await cae.ShowDialog(this);
	}
}
