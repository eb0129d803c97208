using System;
using System.Collections.Generic;
using System.Linq;
using norlenex.Editor.cls;
using norlenex.Editor.ViewModels;
using norlenex.Editor.Views;
using norlenex.Model;
using norlenex.Service;
using norlenex.util;
using AppX = norlenex.util.AppX;
using norlenex.util.Model;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data.Core.Plugins;
using Avalonia.Markup.Xaml;
using Microsoft.Extensions.DependencyInjection;
using norlenex.Languages;
using System.IO.Pipes;

namespace norlenex.Editor
{
    public partial class App : Avalonia.Application
    {
        #region [. method .]
        private void SyncBootstrapProgress(IClassicDesktopStyleApplicationLifetime desktop)
        {
            var existingProgress = desktop.MainWindow as ProgressView;

            if (AppState.Current.IsInitialized)
            {
                if (existingProgress == null)
                {
                    return;
                }

                desktop.MainWindow = new MainWindow();
                ConfigureMainWindow(desktop);

                if (desktop.MainWindow is not null)
                {
                    desktop.MainWindow.Show();
                }

                existingProgress.Close();
                return;
            }

            if (existingProgress == null)
            {
                desktop.MainWindow = new ProgressView();
                existingProgress = desktop.MainWindow as ProgressView;
            }
        }

        private void ConfigureMainWindow(IClassicDesktopStyleApplicationLifetime desktop)
        {
            if (desktop.MainWindow is null || (_vm != null && ReferenceEquals(desktop.MainWindow.DataContext, _vm)))
            {
                return;
            }

            desktop.MainWindow.DataContext = _vm = new MainWindowViewModel(desktop.MainWindow);
            desktop.MainWindow.Closing += _vm.OnMainWindow_Closing;

            RuntimeContext.Current.MainWindow = desktop.MainWindow is MainWindow mainWindow ? mainWindow : null;
        }
        #endregion

        #region [. event handler .]
        async void OnApplicationStartup(object? sender, ControllerArgs e)
        {
            if (ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            {
                return;
            }

            AppX.Data.CommandLines commandlines = (AppX.Data.CommandLines)e.Value;
            if (commandlines != null || _IsCallWithTerminal)
            {
                if (AppX.Setting.Program.IsTrialUse)
                {
                    if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
                    {
                        if (commandlines != null)
                        {
                            if (commandlines.IsViewMode)
                            {
                                if (commandlines.Source.EndsWith(".upzx"))
                                {
                                    await MsBox.Avalonia.MessageBoxManager
                                        .GetMessageBoxStandard
                                           (
                                            Msg.MessageConvert("Restriction"),
                                            LangResources<Norlenex>.Login_TrialExpiredpMessage,
                                            MsBox.Avalonia.Enums.ButtonEnum.OkAbort,
                                            MsBox.Avalonia.Enums.Icon.Info)//Icon[Stop, Info, Question, Warning, Success]
                                        .ShowAsync();
                                    System.Environment.Exit(1);
                                }
                            }
                            else
                            {
                                await MsBox.Avalonia.MessageBoxManager
                                    .GetMessageBoxStandard
                                       (
                                        Msg.MessageConvert("Restriction"),
                                        LangResources<Norlenex>.Login_TrialExpiredpMessage,
                                        MsBox.Avalonia.Enums.ButtonEnum.OkAbort,
                                        MsBox.Avalonia.Enums.Icon.Info)//Icon[Stop, Info, Question, Warning, Success]
                                    .ShowAsync();
                                System.Environment.Exit(1);
                            }
                        }
                        else
                        {
                            await MsBox.Avalonia.MessageBoxManager
                                .GetMessageBoxStandard
                                   (
                                    Msg.MessageConvert("Restriction"),
                                    LangResources<Norlenex>.Login_TrialExpiredpMessage,
                                    MsBox.Avalonia.Enums.ButtonEnum.OkAbort,
                                    MsBox.Avalonia.Enums.Icon.Info)//Icon[Stop, Info, Question, Warning, Success]
                                .ShowAsync();
                            System.Environment.Exit(1);
                        }
                    }
                    else
                    {
                        if (commandlines != null)
                        {
                            if (commandlines.Mode.Contains("View"))
                            {
                                if (!commandlines.Source.EndsWith(".upzx"))
                                {
                                    await MsBox.Avalonia.MessageBoxManager
                                        .GetMessageBoxStandard
                                           (
                                            Msg.MessageConvert("Restriction"),
                                            LangResources<Norlenex>.Login_TrialExpiredpMessage,
                                            MsBox.Avalonia.Enums.ButtonEnum.OkAbort,
                                            MsBox.Avalonia.Enums.Icon.Info)//Icon[Stop, Info, Question, Warning, Success]
                                        .ShowAsync();
                                    System.Environment.Exit(1);
                                }
                            }
                            else
                            {
                                await MsBox.Avalonia.MessageBoxManager
                                    .GetMessageBoxStandard
                                       (
                                         Msg.MessageConvert("Restriction"),
                                         LangResources<Norlenex>.Login_TrialExpiredpMessage,
                                         MsBox.Avalonia.Enums.ButtonEnum.OkAbort,
                                         MsBox.Avalonia.Enums.Icon.Info)//Icon[Stop, Info, Question, Warning, Success]
                                    .ShowAsync();
                                System.Environment.Exit(1);
                            }
                        }
                        else
                        {
                            await MsBox.Avalonia.MessageBoxManager
                                .GetMessageBoxStandard
                                    (
                                        Msg.MessageConvert("Restriction"),
                                        LangResources<Norlenex>.Login_TrialExpiredpMessage,
                                        MsBox.Avalonia.Enums.ButtonEnum.OkAbort,
                                        MsBox.Avalonia.Enums.Icon.Info)//Icon[Stop, Info, Question, Warning, Success]
                                .ShowAsync();
                            System.Environment.Exit(1);
                        }
                    }
                }
            }
            Authentication myAuthentication = new Authentication(desktop.MainWindow);
            myAuthentication.AuthenticationEventNotify += async (o, k) =>
            {
                KeyValuePair<string, norlenex.WebApi.Service.Authentication> _account = (KeyValuePair<string, norlenex.WebApi.Service.Authentication>)k.Value;
                norlenex.WebApi.Service.Authentication _authentication = _account.Value;
                string _status = _authentication.GetStatus;

                if (AppX.Setting.Program.IsTrialUse && _account.Key == "Nein")
                {
                    await MsBox.Avalonia.MessageBoxManager
                        .GetMessageBoxStandard
                            (
                                Msg.MessageConvert("Restriction"),
                                LangResources<Norlenex>.Login_TrialExpiredpMessage,
                                MsBox.Avalonia.Enums.ButtonEnum.OkAbort,
                                MsBox.Avalonia.Enums.Icon.Info)//Icon[Stop, Info, Question, Warning, Success]
                        .ShowAsync();
                    System.Environment.Exit(1);
                }
                switch (_status)
                {
                    case "Related":
                        KeyValuePair<string, norlenex.WebApi.Entity.CustomerInformation> authored = (KeyValuePair<string, norlenex.WebApi.Entity.CustomerInformation>)_account.Value.GetAuthored;
                        if (authored.Key == "Success")
                        {
                            AppX.Setting.Program.SetEditCustomer = authored.Value._customer;
                            AppX.Setting.Program.SetSelectIndex = authored.Value._empindex;
                            AppX.Setting.Program.SetPriority = authored.Value._groupno;

                            {
                                KeyValuePair<string, string[]> clippedorigin = (KeyValuePair<string, string[]>)_account.Value.GetCustomerClippedOrigin;

                                if (clippedorigin.Key == "Success")
                                {
                                    AppX.Setting.Program.SetClientname = clippedorigin.Value[0];
                                    AppX.Setting.Program.SetSlogan = clippedorigin.Value[1];
                                    AppX.Setting.Program.SetAddress1 = clippedorigin.Value[2];
                                    AppX.Setting.Program.SetAddress2 = clippedorigin.Value[3];
                                    AppX.Setting.Program.SetTEL = clippedorigin.Value[4];
                                    AppX.Setting.Program.SetFAX = clippedorigin.Value[5];
                                }
                                else
                                {
                                    AppX.Setting.Program.SetClientname = AppX.Setting.Program.GetEntity.Custom.个人.姓名;
                                    AppX.Setting.Program.SetSlogan = AppX.Setting.Program.GetEntity.Custom.个人.标语;
                                    AppX.Setting.Program.SetAddress1 = AppX.Setting.Program.GetEntity.Custom.地址.台北;
                                    AppX.Setting.Program.SetAddress2 = AppX.Setting.Program.GetEntity.Custom.地址.苗栗;
                                    AppX.Setting.Program.SetTEL = AppX.Setting.Program.GetEntity.Custom.TEL;
                                    AppX.Setting.Program.SetFAX = AppX.Setting.Program.GetEntity.Custom.FAX;

                                    _authentication.SetCustomerClippedOrigin = new string[] { AppX.Setting.Program.SetClientname, AppX.Setting.Program.SetSlogan, AppX.Setting.Program.SetAddress1, AppX.Setting.Program.SetAddress2, AppX.Setting.Program.SetTEL, AppX.Setting.Program.SetFAX };
                                    KeyValuePair<string, bool> modified = (KeyValuePair<string, bool>)_authentication.UpdateCustomerClippedOrigin;
                                }
                            }
                        }

                        break;
                    case "Log in":
                        break;
                    case "Manager":
                        break;
                }
            };
            myAuthentication.Login();
            if (myAuthentication.ShowDialog(desktop.MainWindow))
            {
                AppState.Current.BeginBootstrap();

                SyncBootstrapProgress(desktop);

                ApplicationController applicationController = new(desktop.MainWindow);

                EventHandler<ControllerArgs> applicationHandler = null;
                applicationHandler = async (o, k) =>
                {
                    applicationController.ApplicationEventNotify -= applicationHandler;
                    AppX.Data.CommandLines commandlines = (AppX.Data.CommandLines)k.Value;
                    await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        SyncBootstrapProgress(desktop);

                        if (desktop.MainWindow is not null && desktop.MainWindow is not ProgressView)
                        {
                            desktop.MainWindow.PunchThroughRenderTransform();
                            ConfigureMainWindow(desktop);

                            System.EventHandler namedEventHandler = null;
                            namedEventHandler = (o, k) =>
                            {
                                _namedeventhandler -= namedEventHandler;
                                _namedeventhandler = null;

                                desktop.MainWindow.Show();
                            };
                            _namedeventhandler += namedEventHandler;

                            PiPeServers pipeservers = new PiPeServers(((cls.EventNotifyBase)((object[])RuntimeContext.Current.NamedEventHandler)[0]).Token);
                            System.Threading.Tasks.Task.Run
                            (
                                () =>
                                {
                                    System.Text.StringBuilder callparameter = new System.Text.StringBuilder();
                                    pipeservers.OpenNamedPipeServer
                                    (
                                        ((cls.EventNotifyBase)((object[])RuntimeContext.Current.NamedEventHandler)[0]).ReadLock,
                                        callparameter,
                                        () =>
                                        {
                                            self.ExecuteNamedPipeServer(namedEventHandler);
                                            return false;
                                        }
                                    );
                                    pipeservers.ClosePipeServer(((EventNotifyBase)((object[])RuntimeContext.Current.NamedEventHandler)[0]).CorrectObject, ((EventNotifyBase)((object[])RuntimeContext.Current.NamedEventHandler)[0]).ReadLock);
#if DEBUG
                                ((NamedPipeClientStream)((cls.EventNotifyBase)((object[])RuntimeContext.Current.NamedEventHandler)[0]).CorrectObject).Flush();
                                ((NamedPipeClientStream)((cls.EventNotifyBase)((object[])RuntimeContext.Current.NamedEventHandler)[0]).CorrectObject).Close();
                                ((NamedPipeClientStream)((cls.EventNotifyBase)((object[])RuntimeContext.Current.NamedEventHandler)[0]).CorrectObject).Dispose();
#endif
                                }
                            );

                            if (commandlines != null)
                            {
                                AppX.Setting.Program.IsPrintMode = commandlines.IsPrintMode;
                                if (AppX.Setting.Program.IsPrintMode)
                                {
                                    RuntimeContext.Current.MainWindow?.HideForBound(false);
                                    AppX.Setting.Program.OpenTaskFilePath = commandlines.Source;
                                    AppX.Setting.Program.OpenTaskFilePrint = commandlines.Value;
                                    AppX.Setting.Program.OpenTaskIsViewMode = commandlines.IsViewMode;
                                    AppX.Setting.Program.OpenTaskIsPrintMode = commandlines.IsPrintMode;
                                }
                                else if (!string.IsNullOrWhiteSpace(commandlines.Value) && !string.IsNullOrWhiteSpace(commandlines.Target))
                                {
                                    RuntimeContext.Current.MainWindow?.HideForBound(false);
                                    AppX.Setting.Program.OpenTaskFilePath = commandlines.Source;
                                    AppX.Setting.Program.OpenTaskCustomName = commandlines.Value;
                                    AppX.Setting.Program.OpenTaskDocumentName = commandlines.Target;
                                    AppX.Setting.Program.OpenTaskIsViewMode = commandlines.IsViewMode;
                                    AppX.Setting.Program.OpenTaskIsPrintMode = commandlines.IsPrintMode;
                                }
                                else if (!string.IsNullOrWhiteSpace(commandlines.Source))
                                {
                                    RuntimeContext.Current.MainWindow?.HideForBound(false);
                                    AppX.Setting.Program.OpenTaskFilePath = commandlines.Source;
                                    AppX.Setting.Program.OpenTaskIsViewMode = commandlines.IsViewMode;
                                    AppX.Setting.Program.OpenTaskIsPrintMode = commandlines.IsPrintMode;
                                }
                            }
                            else
                            {
                                RuntimeContext.Current.MainWindow?.ShowForBound(true);
                            }

                            norlenex.Editor.cls.EventHandler cdd = new norlenex.Editor.cls.EventHandler(desktop.MainWindow);
                            System.EventHandler executeHandler = null;
                            executeHandler = (o, k) =>
                            {
                                cdd.ExecuteEventNotify -= executeHandler;
                                desktop.MainWindow.OpenAllDocuments();

                                if (
                                    RuntimeContext.Current.MainWindow is { } mainWindow &&
                                    mainWindow.DataContext is MainWindowViewModel mainWindowViewModel)
                                {
                                    if (AppX.Setting.Program.IsPrintMode)
                                    {
                                        mainWindowViewModel.AttachCommandHandler = new norlenex.Editor.cls.CommandHandler(o => ((MainWindow)desktop.MainWindow).onAttachInvoke(true));
                                        AppX.Setting.Program.IsPrintMode = false;
                                        ((MainWindow)desktop.MainWindow).onAttachInvoke(true);
                                        _pipewaiteventHandler.Tick += PipeWaitTick;
                                        _pipewaiteventHandler.Start();
                                    }
                                    else if (!string.IsNullOrWhiteSpace(AppX.Setting.Program.OpenTaskCustomName) && !string.IsNullOrWhiteSpace(AppX.Setting.Program.OpenTaskDocumentName))
                                    {
                                        mainWindowViewModel.AttachCommandHandler = new norlenex.Editor.cls.CommandHandler(o => ((MainWindow)desktop.MainWindow).onAttachInvoke(false));
                                        AppX.Setting.Program.IsPrintMode = false;
                                        ((MainWindow)desktop.MainWindow).onAttachInvoke(false);

                                        var openedDocuments = desktop.MainWindow is not null ? ((MainWindow)desktop.MainWindow).DataGridAssemblyAllDocuments.ItemsSource as norlenex.Editor.cls.ObservableSynchronizedCollection<norlenex.Document.Views.AssemblyDocumentView> : null;
                                        bool isTargetDocumentOpenViewMode = openedDocuments?.Any(v => AppX.Setting.Program.GetTemplatesMode == "View" && v.GetSource == AppX.Setting.Program.OpenTaskDocumentName) == true;
                                        bool isTargetDocumentOpenPrintMode = openedDocuments?.Any(v => AppX.Setting.Program.GetTemplatesMode == "Print" && v.GetSource == AppX.Setting.Program.OpenTaskDocumentName) == true;
                                        if ((AppX.Setting.Program.GetTemplatesMode == "View" && isTargetDocumentOpenViewMode) || (AppX.Setting.Program.GetTemplatesMode == "Print" && isTargetDocumentOpenPrintMode) || (AppX.Setting.Program.GetTemplatesMode == null))
                                        {
                                            _pipewaiteventHandler.Tick += PipeWaitTick;
                                            _pipewaiteventHandler.Start();
                                        }
                                    }
                                }
                            };
                            cdd.ExecuteEventNotify += executeHandler;
                            cdd.Invoke();

                            desktop.ShutdownMode = ShutdownMode.OnMainWindowClose;
                        }

                        var states = ((AppState)k.Sender);
                        states?.EndBootstrap();
                    });
                };
                applicationController.ApplicationEventNotify += applicationHandler;
                applicationController.Invoke(commandlines);
            }
            else
            {
                var states = ((AppState)e.Sender);
                states?.EndBootstrap();
                
                desktop.Shutdown();
            }
        }
        #endregion
    }
}
