/*
 * Runs the application's main window, which is bound to the shared AppViewModel and receives
 * action requests from ActionManager. Each action is routed to a method that opens a modal dialog,
 * a print view, a file dialog or a save flow. Closing is vetoed when the label tabs refuse to
 * close; otherwise the window's bounds are saved to settings and restored on the next load. A
 * Win32 class style adds a drop shadow, and a window-procedure hook works with the title-bar mouse
 * handlers so that dragging restores a maximized window and dragging to a screen's top edge
 * maximizes it again. Three bool fields carry that drag state between the mouse events and the
 * hook.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Forms = System.Windows.Forms;
using Interop = System.Windows.Interop;
using Drawing = System.Drawing;

using Norlenex.Resources;
using Norlenex.ViewModels;
using Norlenex.ViewModels.Navigates;
using Norlenex.Views.Users;

namespace Norlenex.Views
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : WPF.Windows.CustomWindow
    {
        #region 引入Win32接口
        /// <summary>
        /// Imported from user32 to read and change the window class style; both are used only in
        /// MainWindow_SourceInitialized.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SetClassLong(nint hwnd, int nIndex, int deNewLong);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetClassLong(nint hwnd, int nIndex);
        #endregion
        // 定义Windows窗口样式常量
        private const int GCL_STYLE = -26;
        private const int CS_DROPSHADOW = 0x00020000; //此类型的窗口具有投射在桌面上的阴影。桌面管理器系统仅将此样式用于菜单。

        /// <summary>
        /// Subscribes every handler before the window is shown, because SourceInitialized fires
        /// once, when the native handle is created, and is needed there for the shadow and the
        /// hook.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            SourceInitialized += MainWindow_SourceInitialized;

            DataContext = AppViewModel.Instance;

            ActionManager.Instance.DoActionRequest += Instance_DoActionRequest;

            Closing += MainWindow_Closing;
            Closed += MainWindow_Closed;

            // Keeps the designed height inside the work area; for example, with a 1040-pixel work
            // area and a designed height of 1080, the height becomes 1010.
            if (Height >= SystemParameters.WorkArea.Height)
            {
                Height = SystemParameters.WorkArea.Height - 30;
            }

            Loaded += MainWindow_Loaded;
            StateChanged += MainWindow_StateChanged;
        }

        /// <summary>
        /// Points at the print view that is currently open so that other code can reach it; it is
        /// set by ShowPrintView and ShowTubeLabelPrintView and cleared again when those views
        /// close.
        /// </summary>
        public static System.Windows.Window PrintWindow { get; set; }

        /// <summary>
        /// A non-null value means that view is open and acts as a guard, so repeated print requests
        /// are ignored; _printLabelView is shared by the normal and multicolor print flows.
        /// </summary>
        Print.PrintLabelView _printLabelView;
        Print.TubeLabelPrintView _tubeLabelPrintView;
        Print.PrintProgressView _printProgressView;


        #region MainWindow Event
        /// <summary>
        /// Restores the bounds that MainWindow_Closing saved; a null WindowRect means the window
        /// was maximized, so it opens maximized again.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Utils.LogUtil.Debug("MainWindow Loaded:" + DateTime.Now.ToString());
            if (AppViewModel.Instance.Settings.WindowRect != null)
            {
                var rec = AppViewModel.Instance.Settings.WindowRect.Value;

                // The state is set to Normal before the bounds are assigned, so the saved
                // rectangle applies to the restored window rather than being replaced by the
                // maximized size.
                this.WindowState = WindowState.Normal;

                this.Left = rec.Left;
                this.Top = rec.Top;
                this.Width = rec.Width;
                this.Height = rec.Height;
            }
            else
            {
                this.WindowState = WindowState.Maximized;
            }
        }

        /// <summary>
        /// Keeps the insert toolbar column in step with the panel: visible gives the column the
        /// panel's width, and hidden collapses it to zero.
        /// </summary>
        private void InsertPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.InsertPanel.IsVisible)
            {
                this.InsertToolBarColumnDefinition.Width = new GridLength(this.InsertPanel.Width);
            }
            else
            {
                this.InsertToolBarColumnDefinition.Width = new GridLength(0);
            }
        }

        /// <summary>
        /// Closing is cancelled when CloseAllLabelTabItem returns false, and nothing is saved in
        /// that case; otherwise the current bounds are stored for the next launch.
        /// </summary>
        private void MainWindow_Closing(object? sender, CancelEventArgs e)
        {
            if (!AppViewModel.Instance.CloseAllLabelTabItem())
            {
                e.Cancel = true;
                return;
            }

            // A maximized window is stored as null rather than as its bounds, which makes
            // MainWindow_Loaded maximize it instead of applying a screen-sized rectangle.
            if (this.WindowState == WindowState.Maximized)
            {
                AppViewModel.Instance.Settings.WindowRect = null;      
            }
            else
            {
                AppViewModel.Instance.Settings.WindowRect = new Rect(Left, Top, Width, Height);
            }
        }


        /// <summary>
        /// Clears the USB printer device cache and then kills the current process, so the
        /// application ends here even if other windows or threads are still running.
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            global::Print.Printers.Categorys.USBPrinter.RemoveAllDeviceCache();

            var process = Process.GetCurrentProcess();
            process?.Kill();
        }
        #endregion


        #region Actions
        /// <summary>
        /// Central dispatcher for ActionManager requests. Actions without a case are ignored, args
        /// is cast with "as" and becomes null when its type differs, and any exception from a view
        /// is logged rather than passed back to whoever raised the action.
        /// </summary>
        private void Instance_DoActionRequest(object? sender, Actions action, object? args)
        {
            try
            {
                switch (action)
                {
                    case Actions.SwitchHome:
                        this.SwitchHomePageView();
                        break;
                    case Actions.CreateNewLabel:
                        this.ShowCreateLabelView();
                        break;
                    case Actions.ModifyLabel:
                        this.ShowModifyLabelView();
                        break;
                    case Actions.ModifyOrCreateLabel:
                        this.ShowModifyOrCreateLabelView(args as LabelViewModel);
                        break;
                    case Actions.Print:
                        this.ShowPrintView(args);
                        break;
                    case Actions.MutilColorPrint:
                        this.ShowMutilColorPrintView();
                        break;
                    case Actions.Open:
                        this.ShowOpenFileView();
                        break;
                    case Actions.ShowPrintProgress:
                        this.ShowPrintProgressView(args);
                        break;
                    case Actions.AsSave:
                        this.AsSave(args as LabelViewModel);
                        break;
                    case Actions.AsSaveCloud:
                        this.AsSaveCloud(args as LabelViewModel);
                        break;
                    case Actions.Exit:
                        this.Close();
                        break;
                    case Actions.ImportData:
                        this.ShowImportDataView();
                        break;
                    case Actions.Login:
                        this.ShowLoginView();
                        break;
                    case Actions.UserInfo:
                        this.ShowUserInfoView();
                        break;
                    case Actions.Feedback:
                        this.ShowFeedBackView();
                        break;
                    case Actions.ShowTubePreview:
                        this.ShowTubePreview();
                        break;
                    case Actions.PublicTemplate:
                        this.ShowPublicTemplateView();
                        break;
                    case Actions.CloudTemplate:
                        this.ShowCloudTemplateView();
                        break;
                }
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
            }
        }

        /// <summary>
        /// Opens the cloud files dialog modally; owning it to this window keeps it above the main
        /// window and blocks input to the main window until it closes.
        /// </summary>
        private void ShowCloudTemplateView()
        {
            var view = new Dialog.CloudFilesDialog();
            view.Owner = this;
            view.ShowDialog();
        }
        private void ShowTemplateView()
        {
            var view = new Dialog.DialogTemplate();
            view.Owner = this;
            view.ShowDialog();
        }

        /// <summary>
        /// Opens the industry template dialog modally over the main window.
        /// </summary>
        private void ShowPublicTemplateView()
        {
            var view = new Dialog.IndustryTemplateDialog();
            view.Owner = this;
            view.ShowDialog();
        }

        private void SwitchHomePageView()
        {
            AppViewModel.Instance.SwitchHome();
        }

        /// <summary>
        /// The login view is shown only when the user model reports login as enabled; otherwise the
        /// request does nothing.
        /// </summary>
        private void ShowLoginView()
        {
            try
            {
                if (AppViewModel.Instance.User.IsLoginEnabled)
                {
                    LoginWindow.Show(new LoginView());
                }
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
            }
        }
        /// <summary>
        /// Does nothing unless a user is logged in; otherwise it opens the personal account view
        /// modally.
        /// </summary>
        private void ShowUserInfoView()
        {
            try
            {
                if (!AppViewModel.Instance.User.IsLogined)
                {
                    return;
                }

                var view = new Users.PersonalAccountView();
                view.Owner = this;
                view.ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
            }
        }
        private void ShowFeedBackView()
        {
            try
            {
                var view = new Home.FeedBackView();
                view.Owner = this;
                view.ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
            }
        }
        /// <summary>
        /// The external data dialog receives this window as its owner and the currently edited
        /// label.
        /// </summary>
        private void ShowImportDataView()
        {
            try
            {
                var dlg = new Dialog.ExternalDataDialog(this, AppViewModel.Instance.EditingLabel);

                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
            }
        }

        /// <summary>
        /// When the selected printer is a USB printer whose RFID number is non-blank and not
        /// sixteen zeros, the RFID template dialog is shown first, and the plain new-label window
        /// opens only if that dialog returns false and needCreatedNew is true. With any other
        /// printer the new-label window opens directly when needCreatedNew is true; with
        /// needCreatedNew false, nothing more happens.
        /// </summary>
        private void ShowCreateLabelView(bool needCreatedNew = true)
        {
            try
            {
                if (DataContext is AppViewModel app
                    && app.SelectedPrinter is global::Print.Printers.Categorys.USBPrinter usbPrinter
                    && !string.IsNullOrWhiteSpace(usbPrinter.RFIDNum)
                    && !usbPrinter.RFIDNum.Equals("0000000000000000"))
                {
                    var rfidDlg = new Dialog.RFIDTemplateDialog(usbPrinter.SeriesType, usbPrinter.Name, usbPrinter.RFIDNum, needCreatedNew);
                    rfidDlg.Owner = this;
                    var resultDlg = rfidDlg.ShowDialog();
                    if (resultDlg != null && !resultDlg.Value && needCreatedNew)
                    {
                        ShowNewLabelWindow();
                    }
                }
                else if (needCreatedNew)
                {
                    ShowNewLabelWindow();
                }
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
            }
        }

        /// <summary>
        /// Passing true and null opens the window for creating a label, whereas ShowModifyLabelView
        /// passes false and the edited label.
        /// </summary>
        private void ShowNewLabelWindow()
        {
            var window = new Norlenex.Views.NewLabels.NewLabelWindow(true, null);
            window.Owner = this;
            window.ShowDialog();
        }
        private void ShowModifyLabelView()
        {
            try
            {
                // Without a label being edited there is nothing to modify, so the request is
                // dropped.
                var label = AppViewModel.Instance.EditingLabel;
                if (label == null)
                {
                    return;
                }
                var window = new Norlenex.Views.NewLabels.NewLabelWindow(false, label);
                window.Owner = this;
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
            }
        }

        private void ShowModifyOrCreateLabelView(LabelViewModel? label)
        {
            try
            {
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
            }
        }

        /// <summary>
        /// Lets the user pick a single label file. The filter and default extension are built from
        /// LabelFileExtension; for example, the extension "abc" gives the filter "*.abc|*.abc" and
        /// the default ".abc".
        /// </summary>
        private void ShowOpenFileView()
        {
            try
            {
                var openFileDlg = new Microsoft.Win32.OpenFileDialog();
                openFileDlg.Multiselect = false;//不允许多选
                string ext = "." + AppViewModel.Instance.LabelFileExtension;

                openFileDlg.DefaultExt = ext;
                openFileDlg.Filter = $"*.{AppViewModel.Instance.LabelFileExtension}|*.{AppViewModel.Instance.LabelFileExtension}";
                openFileDlg.Title = Utils.ResourceUtil.GetString("FileMenu.Open");
                var result = openFileDlg.ShowDialog();
                // ShowDialog returns a nullable bool, so only an explicit true counts as a
                // confirmed choice.
                if (result.HasValue && result.Value == true)
                {
                    var file = openFileDlg.FileName;
                    if (System.IO.File.Exists(file))
                    {
                        AppViewModel.Instance.OpenLabel(file, false);
                    }
                    else
                    {
                        // A chosen path that no longer exists is removed from the recent-files
                        // list instead of being opened.
                        Norlenex.ViewModels.Files.FileManagerViewModel.Instance.RemoveLatestFile(file);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
            }
        }

        /// <summary>
        /// Prints the label passed in args, or else the label being edited, and returns when
        /// neither exists. Tube-marking and TF980-series labels go to the tube print view; all
        /// other labels get a PrintLabelView, unless one is already open.
        /// </summary>
        private void ShowPrintView(object? args = null)
        {
            var label = args as LabelViewModel;
            if (label == null)
            {
                label = AppViewModel.Instance.EditingLabel;
            }
            if (label == null)
            {
                return;
            }

            if (label.IsTubeMarkingSeries || label.IsUsbNetTF980Series)
            {
                ShowTubeLabelPrintView(args);
            }
            else
            {
                var viewModel = new ViewModels.PrintLabelViewModel(label);
                if (_printLabelView != null)
                {
                    return;
                }
                _printLabelView = new Norlenex.Views.Print.PrintLabelView(viewModel)
                {

                };
                PrintWindow = _printLabelView;
                // When the view closes, the handler resets the label to page 1, disposes the view,
                // and clears both _printLabelView and PrintWindow so the next request can open a
                // new view; it then runs a collection and brings the main window back to the
                // front.
                _printLabelView.Closed += (object? s, EventArgs e) =>
                {
                    try
                    {
                        label.PageNumber = 1;
                        _printLabelView.Dispose();
                        _printLabelView = null;
                        PrintWindow = null;
                        GC.Collect();
                        this.Activate();    //回到主窗口
                    }
                    catch (Exception ex)
                    {
                        Utils.LogUtil.Log(ex, "");
                    }
                };
                // The owner is set before ShowDialog so the print view stays modal over the main
                // window.
                _printLabelView.Owner = this;
                _printLabelView.ShowDialog();
            }
        }

        private void ShowTubeLabelPrintView(object? args = null)
        {
            var label = args as LabelViewModel;
            if (label == null)
            {
                label = AppViewModel.Instance.EditingLabel;
            }
            if (label == null)
            {
                return;
            }
            // The label is switched into preview mode before the tube print view model is built
            // from it.
            label.IsPreview = true;
            var viewModel = new ViewModels.TubeLabelPrintViewModel(label);
            if (_tubeLabelPrintView != null)
            {
                return;
            }
            _tubeLabelPrintView = new Norlenex.Views.Print.TubeLabelPrintView(viewModel)
            {
                
            };
            PrintWindow = _tubeLabelPrintView;
            // Mirrors the cleanup in ShowPrintView for the tube print field: it resets the page,
            // disposes the view, clears the references and reactivates the main window.
            _tubeLabelPrintView.Closed += (object? s, EventArgs e) =>
            {
                try
                {
                    label.PageNumber = 1;
                    _tubeLabelPrintView.Dispose();
                    _tubeLabelPrintView = null;
                    PrintWindow = null;
                    GC.Collect();
                    this.Activate();    //回到主窗口
                }
                catch (Exception ex)
                {
                    Utils.LogUtil.Log(ex, "");
                }
            };
            _tubeLabelPrintView.Owner = this;
            _tubeLabelPrintView.ShowDialog();
        }

        /// <summary>
        /// Uses the same _printLabelView field and guard as ShowPrintView, so only one normal or
        /// multicolor print view can be open at a time; the view is built with a
        /// MutilColorPrintViewModel instead.
        /// </summary>
        private void ShowMutilColorPrintView()
        {
            if (AppViewModel.Instance.EditingLabel == null)
            {
                return;
            }

            if (_printLabelView != null)
            {
                return;
            }

            var label = AppViewModel.Instance.EditingLabel;
            var viewModel = new ViewModels.MutilColorPrintViewModel(label);

            _printLabelView = new Norlenex.Views.Print.PrintLabelView(viewModel)
            {
                
            };
            
            // On close, this handler resets the label to page 1 and clears the field so the guard
            // lets a later print request through.
            _printLabelView.Closed += (object? s, EventArgs e) =>
            {
                try
                {
                    label.PageNumber = 1;
                    _printLabelView = null;
                    GC.Collect();
                    this.Activate();    //回到主窗口
                }
                catch (Exception ex)
                {
                    Utils.LogUtil.Log(ex, "");
                }
            };
            _printLabelView.Owner = this;
            _printLabelView.ShowDialog();
        }

        /// <summary>
        /// Saves a copy of the label to a user-chosen file and swaps the copy into the work bar in
        /// place of the original. The suggested name strips spaces, turns "*" into "x" and "/" into
        /// "--"; for example, "50*30 / A" becomes "50x30--A".
        /// </summary>
        private void AsSave(ViewModels.LabelViewModel? label)
        {
            try
            {
                if (label == null)
                {
                    return;
                }
                var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                string ext = "." + AppViewModel.Instance.LabelFileExtension;

                saveFileDialog.DefaultExt = ext;
                saveFileDialog.Filter = $"*.{AppViewModel.Instance.LabelFileExtension}|*.{AppViewModel.Instance.LabelFileExtension}";
                saveFileDialog.FileName = label.Model.Name.Replace(" ", "").Replace("*", "x").Replace("/", "--");
                saveFileDialog.Title = Utils.ResourceUtil.GetString("FileMenu.AsSave");

                var result = saveFileDialog.ShowDialog();
                if (result.HasValue && result.Value == true)
                {
                    var fileInfo = new System.IO.FileInfo(saveFileDialog.FileName);

                    // 另存为必须走一次模板，不然模板变更不一致，会造成丢失模板信息的问题，和ID和模型复用的问题
                    var template = Templates.TemplateConvert.ToTemplate(label.Model);
                    template.id = string.Empty; // 另存为清空模板ID
                    var info = Templates.TemplateConvert.ToLabelInfo(template, false);
                    // The label name is the file name without its extension; for example,
                    // "tag.abc" with the extension ".abc" keeps the first 7 − 4 = 3 characters,
                    // giving "tag".
                    info.Name = fileInfo.Name.Substring(0, fileInfo.Name.Length - fileInfo.Extension.Length);
                    var newLabel = new ViewModels.LabelViewModel(info, null, null)
                    {
                        FilePath = saveFileDialog.FileName
                    };

                    // The file is saved before the work bar is changed, so if saving throws, the
                    // exception is logged and the original label stays in place.
                    newLabel.Save(Documents.ViewModels.LabelSaveType.File);

                    //从工作栏移除
                    ViewModels.AppViewModel.Remove(label);
                    //显示在工作栏
                    ViewModels.AppViewModel.Instance.AddLabel(newLabel, false);

                }
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
            }
        }


        /// <summary>
        /// Saving to the cloud requires a logged-in user. If no one is logged in, the login view is
        /// offered when login is enabled, and the state is checked again afterwards; the method
        /// returns if the user is still not logged in.
        /// </summary>
        private void AsSaveCloud(ViewModels.LabelViewModel? label)
        {
            try
            {
                if (label == null)
                {
                    return;
                }
                if (!AppViewModel.Instance.User.IsLogined)
                {
                    if (AppViewModel.Instance.User.IsLoginEnabled)
                    {
                        ShowLoginView();
                    }
                    if (!AppViewModel.Instance.User.IsLogined)
                    {
                        return;
                    }
                }

                // The cloud storage refresh and the upload-permission check run inside the
                // delegate given to UIAction.STAAsync, while each dialog is opened through
                // UIAction.Run.
                Utils.UIAction.STAAsync(() =>
                {
                    try
                    {
                        AppViewModel.Instance.User.RefreshUserCloudStorage();

                        // 没有上传权限
                        if (!AppViewModel.Instance.User.CanUploadTemplate)
                        {
                            Utils.UIAction.Run(() =>
                            {
                                WPF.Windows.CustomMessageBox.Show(Utils.ResourceUtil.GetString(
                                    "Home.Option.CloudFiles.Limit.NoSpace"), null, MessageBoxButton.OK);
                            });

                            return;
                        }
                        else
                        {
                            Utils.UIAction.Run(() =>
                            {
                                // The dialog is prefilled with the current title. Cancelling,
                                // which gives a null or false result, leaves the label untouched;
                                // on OK, the title is replaced by the entered name before the
                                // cloud save, and save failures are only logged.
                                var dialog = new Dialog.CloudTemplateDialog(label.Title.ToString());
                                dialog.Owner = this;
                                var result = dialog.ShowDialog();
                                if (result == null || !result.Value)
                                {
                                    return;
                                }

                                label.Title = dialog.LabelName;
                                try
                                {
                                    label.Save(Documents.ViewModels.LabelSaveType.Cloud);
                                }
                                catch (Exception ex)
                                {
                                    Utils.LogUtil.Log(ex, "");
                                }
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.LogUtil.Log(ex, "");
                    }

                });
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
            }
        }

        /// <summary>
        /// The tube preview is offered only for labels being edited that belong to the tube-marking
        /// or TF980 series; for any other label the request does nothing.
        /// </summary>
        private void ShowTubePreview()
        {
            var label = AppViewModel.Instance.EditingLabel;
            if (label == null)
            {
                return;
            }

            if (!label.IsTubeMarkingSeries && !label.IsUsbNetTF980Series)
            {
                return;
            }
            var viewModel = new ViewModels.TubePreviewViewModel(label);

            var preview = new Norlenex.Views.PropertyViews.ShowTubePreviewView(viewModel);

            preview.Owner = this;

            preview.ShowDialog();
        }

        /// <summary>
        /// The same args object is passed as the view model, cast with "as" and so null when the
        /// type differs, and is also set as DataContext. No owner is set for this view.
        /// </summary>
        private void ShowPrintProgressView(object? args)
        {
            try
            {
                _printProgressView = new Norlenex.Views.Print.PrintProgressView(args as PrintProgressViewModel);
                _printProgressView.DataContext = args;
                _printProgressView.ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
            }
        }

        #endregion


        #region Windows Action

        /// <summary>
        /// With isDefault false, NormalWindown and MaxWindown leave the window state unchanged.
        /// </summary>
        private void NormalWindown(bool isDefault = true)
        {
            if (isDefault)
                this.WindowState = WindowState.Normal;
        }

        private void MaxWindown(bool isDefault = true)
        {
            if (isDefault)
                this.WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// Drag state: canMaxToNormal means the press began while maximized, so a drag may restore
        /// the window; canNormalToMax means a drag began in the normal state; readyNormalToMax is
        /// set by WindowProc when the cursor reaches a screen's top edge during that drag.
        /// </summary>
        private bool canMaxToNormal;
        private bool canNormalToMax;
        private bool readyNormalToMax;

        /// <summary>
        /// A double click toggles between maximized and normal. A single click records the starting
        /// state and calls DragMove, which returns only when the button is released; a drag that
        /// began in the normal state is then finished by calling the mouse-up handler directly.
        /// </summary>
        private void gridTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                if (this.WindowState == WindowState.Maximized)
                {
                    NormalWindown();
                }
                else
                {
                    MaxWindown();
                }
            }
            else
            {
                canMaxToNormal = this.WindowState == WindowState.Maximized;
                canNormalToMax = this.WindowState == WindowState.Normal;
                this.DragMove();
                if (canNormalToMax)
                {
                    gridTitle_MouseLeftButtonUp(sender, e);
                }
            }
        }

        /// <summary>
        /// Acts only for gridTitle. It always clears canMaxToNormal, and it maximizes the window
        /// only when the drag began in the normal state and WindowProc has flagged the top edge. It
        /// also removes the highlight border and resets the flags so the next press starts clean.
        /// </summary>
        private void gridTitle_MouseLeftButtonUp(object sender, MouseButtonEventArgs? e)
        {
            if (sender == gridTitle)
            {
                this.canMaxToNormal = false;
                if (this.canNormalToMax)
                {
                    this.canNormalToMax = false;
                    if (readyNormalToMax)
                    {
                        readyNormalToMax = false;
                        this.BorderThickness = new System.Windows.Thickness(0, 0, 0, 0);
                        MaxWindown();
                    }
                }
            }
        }

        /// <summary>
        /// The top resize thumb from the control template, looked up on first use and cached.
        /// </summary>
        private System.Windows.Controls.Primitives.Thumb? _topSizeThumb;

        /// <summary>
        /// Returns the top thumb's height, or 2 when the template has no element named
        /// topSizeThumb.
        /// </summary>
        private double GetTopThumbHeight()
        {
            double topSize = 2;
            if (_topSizeThumb == null)
            {
                _topSizeThumb = this.Template.FindName("topSizeThumb", this) as System.Windows.Controls.Primitives.Thumb;
            }
            if (_topSizeThumb != null)
            {
                topSize = _topSizeThumb.Height;
            }
            return topSize;
        }

        /// <summary>
        /// While the left button is held on a maximized window, moving the cursor below the thumb
        /// height restores the window under the cursor. The cursor keeps its relative horizontal
        /// place; for example, X = 960 in a 1920-wide window gives 0.5, so a window restored to 800
        /// pixels wide has Left at the cursor's screen X minus 400. The window's top goes to the
        /// top of the screen that holds the cursor.
        /// </summary>
        private void gridTitle_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var topSize = GetTopThumbHeight();

                var p = e.MouseDevice.GetPosition(this);
                var p2 = this.PointToScreen(p);
                var screen = Forms.Screen.FromPoint(new Drawing.Point((int)p2.X, (int)p2.Y));
                if (this.canMaxToNormal && p.Y > topSize)
                {
                    this.canMaxToNormal = false;
                    // A non-positive ActualWidth is replaced by 1 so the proportion never divides
                    // by zero.
                    double xProportion = p.X / (this.ActualWidth <= 0.0 ? 1 : this.ActualWidth);
                    this.Left = p2.X - this.RestoreBounds.Width * xProportion;
                    this.Top = screen.Bounds.Y;
                    NormalWindown();
                    // After the restore, the drag continues through DragMove, and it can end in a
                    // new maximize exactly like a drag that started in the normal state.
                    this.canNormalToMax = this.WindowState == WindowState.Normal;
                    this.DragMove();
                    if (this.canNormalToMax)
                    {
                        gridTitle_MouseLeftButtonUp(sender, null);
                    }
                }
            }
        }

        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            
        }
        #endregion

        #region WindowsAction
        /// <summary>
        /// Opens the version information dialog modally; any failure is logged.
        /// </summary>
        private void VersionInfoMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dlg = new Dialog.VersionInfoWindow();
                dlg.Owner = this;
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
            }
        }

        /// <summary>
        /// Opens the hot-key settings dialog modally over the main window.
        /// </summary>
        private void HotKeyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dlg = new Settings.HotKeySettingView();
                dlg.Owner = this;
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
            }
        }


        /// <summary>
        /// Opens the theme selection dialog modally over the main window.
        /// </summary>
        private void themeToggle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dlg = new Settings.ChangeThemeView();
                dlg.Owner = this;
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
            }
        }
        #endregion

        /// <summary>
        /// The native handle first exists at SourceInitialized. The drop shadow is added to the
        /// window class style, which SetClassLong applies to the class rather than only to this
        /// window, and WindowProc is hooked for the drag-to-top handling.
        /// </summary>
        private void MainWindow_SourceInitialized(object? sender, EventArgs? e)
        {
            var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            SetClassLong(hwnd, GCL_STYLE, GetClassLong(hwnd, GCL_STYLE) | CS_DROPSHADOW);

            Interop.HwndSource.FromHwnd(hwnd).AddHook(new Interop.HwndSourceHook(this.WindowProc));
        }

        /// <summary>
        /// Runs the base procedure first. For message 534, while the left button is down during a
        /// drag that began in the normal state, it marks the window ready to maximize and shows a
        /// 2-pixel border as a cue, or clears both. For example, with the screen top at 0, the
        /// cursor at Y 0.5, Top at −5 and a thumb height of 2, the cursor is within 1 pixel of the
        /// edge and −5 &lt; −2, so the window becomes ready. The method then always returns 0.
        /// </summary>
        protected override nint WindowProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
        {
            base.WindowProc(hwnd, msg, wParam, lParam, ref handled);
            try
            {
                if (msg == 534 && System.Windows.Input.Mouse.LeftButton == MouseButtonState.Pressed && this.canNormalToMax)
                {
                    var topSize = GetTopThumbHeight();
                    var p = Mouse.GetPosition(this);
                    var p2 = this.PointToScreen(p);
                    var screen = Forms.Screen.FromPoint(new Drawing.Point((int)p2.X, (int)p2.Y));
                    if (p2.Y - screen.Bounds.Y >= -1 && p2.Y - screen.Bounds.Y <= 1 && this.Top - screen.Bounds.Y < -topSize)
                    {
                        readyNormalToMax = true;

                        this.BorderThickness = new System.Windows.Thickness(2, 2, 2, 2);

                    }
                    else
                    {
                        readyNormalToMax = false;
                        this.BorderThickness = new System.Windows.Thickness(0, 0, 0, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
            }
            return (nint)0;
        }
    }
}
