/*
 * Hosts a third-party account binding or login flow in a window whose view model does the work.
 * The constructor subscribes to the view model's events before making it the DataContext, then
 * reacts to them: success closes the window, while an error shows a modal message on the UI
 * thread.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Threading;
using MsBox.Avalonia.Enums;
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels.Users;
using norlenex.Util;
using Norlenex.WebApi.Model;
using System;

namespace norlenex.Editor;

public partial class BindUserAccountView : SimpleWindow
{
  public BindUserAccountView(string state, LoginThirdActionType loginType = LoginThirdActionType.Login)
  {
    InitializeComponent();
    // Under a classic desktop lifetime the window is owned by the main window; otherwise Owner is
    // null.
    Owner = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
    ViewModel = new BindWeChatViewModel(state, loginType);
    ViewModel.Error += _bindWeChatViewModel_Error;
    ViewModel.LoginSuccess += _bindWeChatViewModel_LoginSuccess;
    DataContext = ViewModel;
  }

  private void _bindWeChatViewModel_LoginSuccess(object? sender, EventArgs e)
  {
    UIAction.Run(() =>
    {
      Close();
    });
  }

  private void _bindWeChatViewModel_Error(object? sender, ErrorCode errorCode)
  {
    // The dialog is posted to the UI thread, and its failures are caught and logged so they do not
    // escape the posted callback.
    Dispatcher.UIThread.Post(async () =>
    {
      try
      {
        // The error code is passed as an int for message lookup, and the dialog is owned by this
        // window.
        await CustomMessageBox.ShowAsync(
          WeChatLoginView.ResolveErrorMessage((int)errorCode),
          ResourceUtil.GetString("MessageBox.Caption"),
          ButtonEnum.Ok,
          true,
          owner: this);
      }
      catch (Exception ex)
      {
        Log.Error($"Bind WeChat error dialog:{ex}");
      }
    });
  }

  public BindWeChatViewModel ViewModel { get; private set; }


  private void CloseButton_Click(object? sender, RoutedEventArgs e)
  {
    Close();
  }
}
