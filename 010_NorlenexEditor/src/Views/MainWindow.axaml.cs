/*
 * Runs the editor's main window. It routes application-wide action requests from ActionManager to
 * dialogs and print windows, and manages the window's own size, position and closing. The
 * constructor wires up resources, key-binding targets, the file dialog service and window events.
 * On Loaded, the saved bounds are restored and the theme guide is posted. Print dialogs are kept
 * in fields, so a second request while one is open returns without opening another, and the static
 * PrintWindow holds the open standard or tube print dialog. Closing takes two passes: the first
 * close is cancelled while label tabs are closed asynchronously, then the window closes itself
 * again and Closed ends the process.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Reactive;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using norlenex.Editor.Controls;
using norlenex.Editor.Services;
using norlenex.Editor.ViewModels;
using norlenex.Editor.ViewModels.Files;
using norlenex.Editor.ViewModels.Navigates;
using norlenex.Print;
using Norlenex.Templates;
using System.ComponentModel;
using Norlenex.Document.Views.ViewModels;
using norlenex.Editor.Views.Home;
using norlenex.Util;
using System;
using System.IO;
using System.Linq;
using Norlenex.Documents.ViewModels;

namespace norlenex.Editor.Views
{
    public partial class MainWindow : CustomWindow
    {
        /// <summary>
        /// Set just before the window closes itself the second time, so that MainWindow_Closing
        /// lets that close through instead of cancelling it again.
        /// </summary>
        private bool isReClose = false;
        /// <summary>
        /// Position and size recorded each time WindowState becomes Normal, by
        /// OnWindowStateChanged.
        /// </summary>
        private Avalonia.Rect _normalBounds;

        /// <summary>
        /// The open standard or multi-colour print dialog, or null. ShowPrintView and
        /// ShowMutilColorPrintView both check it, so only one of them is open through this field,
        /// and each Closed handler sets it back to null.
        /// </summary>
        private PrintLabelView? _printLabelView;
        /// <summary>
        /// Plays the same single-instance role for the tube print dialog; ShowTubeLabelPrintView
        /// sets it and clears it.
        /// </summary>
        private TubeLabelPrintView? _tubeLabelPrintView;
        /// <summary>
        /// Holds the most recent print progress dialog; each ShowPrintProgressView call replaces
        /// it.
        /// </summary>
        private PrintProgressView _printProgressView;

        /// <summary>
        /// Set at each single left press on the title area by gridTitle_MouseLeftButtonDown,
        /// together with canNormalToMax. Each is true when the drag began from Maximized or Normal
        /// respectively.
        /// </summary>
        private bool canMaxToNormal = false;
        private bool canNormalToMax = false;
        private bool readyNormalToMax = false;

        private Thumb? _topSizeThumb;

        /// <summary>
        /// Identifies the <see cref="InsertToolBarWidth"/> avalonia property.
        /// </summary>
        public static readonly StyledProperty<GridLength> InsertToolBarWidthProperty =
            AvaloniaProperty.Register<MainWindow, GridLength>(
                nameof(InsertToolBarWidth),
                defaultValue: new GridLength(0d));

        public MainWindow()
        {
            // The templates, converters and menu styles the markup names (MainWindow.xaml.cs).
            InitializeResources();
            // InitializeResources must come before this call, because the markup loaded here and
            // the Resources lookups just below read what it built.
            InitializeComponent();
            // The resources InitializeResources builds for the markup.
            titleMenu.Theme = Resources["TitleMenu.Menu.Style"] as Avalonia.Styling.ControlTheme;
            languageMenuItem.ItemTemplate = Resources["LanguageItemTemplate"] as Avalonia.Controls.Templates.IDataTemplate;
            MainTabControl.ContentTemplate = Resources["MainWindowViewModelTemplateSelector"] as Avalonia.Controls.Templates.IDataTemplate;
            // WPF's IsVisibleChanged of the insert tool bar (Avalonia raises property changes).
            InsertPanel.PropertyChanged += (s, e) =>
            {
                // Only IsVisible changes are forwarded; every other property change on the panel
                // is ignored.
                if (e.Property == IsVisibleProperty)
                {
                    InsertPanel_IsVisibleChanged(s, e);
                }
            };
            // Each key binding of type MyInputBinding gets this window as its Target; bindings of
            // other types are left unchanged.
            foreach (MyInputBinding item in this.KeyBindings.OfType<MyInputBinding>())
            {
                item.Target = this;
            }

            // Hands this window to the shared file dialog service. ShowOpenFileView and AsSave
            // later resolve the same service from the provider.
            App.ServiceProvider.GetRequiredService<IFileDialogService>().Initialize(this);

            this.Opened += MainWindow_SourceInitialized;
            // Every action raised through ActionManager reaches Instance_DoActionRequest from here
            // on.
            ActionManager.Instance.DoActionRequest += Instance_DoActionRequest;
            this.Closing += MainWindow_Closing;
            this.Closed += MainWindow_Closed;
            // When no screen is found, the nullable comparison is false and the height is kept.
            // Otherwise, a height at or above the working area is cut to 30 below it; for example,
            // 1080 on a 1040-high working area becomes 1010.
            var c_rectScreen = this.Screens.ScreenFromWindow(this)?.WorkingArea;
            var currentHeight = Height;
            if (currentHeight >= c_rectScreen?.Height)
            {
                this.Height = c_rectScreen.Value.Height - 30;
            }
            this.Loaded += MainWindow_Loaded;

            // WindowState changes are observed so that _normalBounds follows the last Normal-state
            // geometry.
            this.GetObservable(WindowStateProperty).Subscribe(new AnonymousObserver<WindowState>(OnWindowStateChanged));
            MainTabControl.SelectionChanged += MainTabControl_SelectionChanged;
        }

        /// <summary>
        /// When the selected item is a TabItem whose content is a Control, that control is redrawn
        /// and re-measured; any other kind of selected item is skipped.
        /// </summary>
        private void MainTabControl_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            if (sender is TabControl tabControl && tabControl.SelectedItem is TabItem selectedItem)
            {
                if (selectedItem.Content is Control content)
                {
                    content.InvalidateVisual();
                    content.InvalidateMeasure();
                }
            }
        }

        /// <summary>
        /// Geometry is recorded only on entering Normal, so switching to Maximized or Minimized
        /// keeps the last normal bounds. X and Y come from the pixel Position; width and height
        /// come from Width and Height.
        /// </summary>
        private void OnWindowStateChanged(WindowState state)
        {
            if (state == WindowState.Normal)
            {
                _normalBounds = new Rect(Position.X, Position.Y, Width, Height); ;
            }
        }

        /// <summary>
        /// Static handle to the open standard or tube print dialog. It is set when one opens and
        /// reset to null in that dialog's Closed handler; the multi-colour print view leaves it
        /// untouched.
        /// </summary>
        public static Window PrintWindow { get; set; }

        private void MainWindow_Loaded(object? sender, RoutedEventArgs e)
        {
            ToastService.Initialize(null);
            // The bounds saved at the last close (MainWindow_Closing) are restored; none saved
            // (the window was maximized) opens it maximized.
            var rect = AppViewModel.Instance.Settings.WindowRect;
            if (rect != null)
            {
                this.WindowState = WindowState.Normal;
                // The int casts truncate the saved coordinates to whole pixels; for example, an X
                // of 100.7 becomes 100.
                this.Position = new PixelPoint((int)rect.Value.X, (int)rect.Value.Y);
                this.Width = rect.Value.Width;
                this.Height = rect.Value.Height;
            }
            else
            {
                this.WindowState = WindowState.Maximized;
            }

            // Posting at Loaded priority lets the theme guide open after the current loading pass
            // instead of inside this handler.
            Dispatcher.UIThread.Post(ShowThemeGuideIfNeeded, DispatcherPriority.Loaded);
        }

        /// <summary>
        /// 选色引导弹窗
        /// </summary>
        private async void ShowThemeGuideIfNeeded()
        {
            // Failures are logged and swallowed here, because this async void method runs from the
            // dispatcher and nothing awaits it.
            try
            {
                // NeedsGuide decides from the saved ThemeGuided setting; when it returns false, no
                // dialog opens.
                if (!ThemeResolver.NeedsGuide(AppViewModel.Instance.Settings.ThemeGuided))
                {
                    return;
                }

                var view = new ChangeThemeView();
                await view.ShowDialog(this);
            }
            catch (Exception ex)
            {
                Log.Error($"Theme guide failed: {ex}");
            }
        }

        public GridLength InsertToolBarWidth
        {
            get => GetValue(InsertToolBarWidthProperty);
            set => SetValue(InsertToolBarWidthProperty, value);
        }

        /// <summary>
        /// Mirrors the panel's visibility into InsertToolBarWidth. For example, a visible panel 48
        /// wide gives a GridLength of 48, and hiding it gives 0.
        /// </summary>
        private void InsertPanel_IsVisibleChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
        {
            if (InsertPanel.IsVisible)
            {
                InsertToolBarWidth = new GridLength(InsertPanel.Width);
            }
            else
            {
                InsertToolBarWidth = new GridLength(0d);
            }
        }

        private async void MainWindow_Closing(object? sender, WindowClosingEventArgs e)
        {
            if (!isReClose)
            {
                // Cancel has to be set before the first await. The handler hands control back to
                // the window at that point, and the close is decided by the value set so far. The
                // later writes to e.Cancel only matter for the bookkeeping below, while the actual
                // close comes from the second Close call.
                e.Cancel = true;
                // A false result means some label tabs stayed open, so the window stays open and
                // isReClose remains false for the next attempt.
                if (!await AppViewModel.Instance.CloseAllLabelTabItem())
                {
                    e.Cancel = true;
                }
                else
                {
                    e.Cancel = false;

                    /* 
                     * Cache window rect
                    */
                    if (WindowState == WindowState.Maximized)
                    {
                        AppViewModel.Instance.Settings.WindowRect = null;
                    }
                    else {

                        AppViewModel.Instance.Settings.WindowRect = new Rect(Position.X, Position.Y, Width, Height);
                    }
                    // The flag must be set before Close, so that the Closing event raised by that
                    // call skips this whole block.
                    isReClose = true;
                    this.Close();
                }
            }
        }
        /// <summary>
        /// After the window has closed, the USB printer caches are cleared and the current process
        /// is killed, so the application ends here.
        /// </summary>
        private void MainWindow_Closed(object? sender, EventArgs e)
        {
            // Clean usb printer caches
            USBPrinter.RemoveAllDeviceCache();
            var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            if (currentProcess != null)
            {
                currentProcess.Kill();
            }
        }

        /// <summary>
        /// Maps each Actions value to the method that handles it. Where a label is expected, args
        /// is cast to LabelViewModel, so an argument of another type arrives as null. Values
        /// without a case are ignored. Exceptions thrown before a called method's first await are
        /// logged here.
        /// </summary>
        private void Instance_DoActionRequest(object? sender, Actions action, object? args)
        {
            try
            {
                switch (action)
                {
                    case Actions.SwitchHomePageView:
                        SwitchHomePageView();
                        break;
                    case Actions.ShowCreateLabelView:
                        ShowCreateLabelView();
                        break;
                    case Actions.ShowModifyLabelView:
                        ShowModifyLabelView();
                        break;
                    case Actions.ShowModifyOrCreateLabelView:
                        ShowModifyOrCreateLabelView(args as LabelViewModel);
                        break;
                    case Actions.ShowPrintView:
                        ShowPrintView(args);
                        break;
                    case Actions.ShowMutilColorPrintView:
                        ShowMutilColorPrintView();
                        break;
                    case Actions.ShowOpenFileView:
                        ShowOpenFileView();
                        break;
                    case Actions.ShowPrintProgressView:
                        ShowPrintProgressView(args);
                        break;
                    case Actions.ShowAsSaveFileView:
                        AsSave(args as LabelViewModel);
                        break;
                    case Actions.ShowAsSaveCloudFileView:
                        AsSaveCloud(args as LabelViewModel);
                        break;
                    case Actions.Exit:
                        // Exit goes through the normal Closing sequence, so open label tabs still
                        // get their close check.
                        this.Close();
                        break;
                    case Actions.ShowImportDataView:
                        ShowImportDataView();
                        break;
                    case Actions.ShowLoginView:
                        ShowLoginView();
                        break;
                    case Actions.ShowUserInfoView:
                        ShowUserInfoView();
                        break;
                    case Actions.ShowFeedBackView:
                        ShowFeedBackView();
                        break;
                    case Actions.ShowTubePreview:
                        ShowTubePreview();
                        break;
                    case Actions.OpenShareTemplateView:
                        ShowPublicTemplateView();
                        break;
                    case Actions.OpenCloudTemplateView:
                        ShowCloudTemplateView();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        private async void ShowCloudTemplateView()
        {
            var dialog = new CloudFilesDialog();
            await dialog.ShowDialog(this);
        }

        private async void ShowTemplateView()
        {
            DialogTemplate? dlg = new DialogTemplate();
            await dlg.ShowDialog(this);
        }
        
        private async void ShowPublicTemplateView()
        {
            var dialog = new IndustryTemplateDialog();
            await dialog.ShowDialog(this); // Use 'this' to get the OwnerView
        }
        
        private void SwitchHomePageView()
        {
            AppViewModel.Instance.SwitchHome();
        }

        private void ShowLoginView()
        {
            try
            {
                // The login window opens only when login is enabled. It is shown with Show and not
                // awaited, so this method returns at once.
                if (AppViewModel.Instance.User.IsLoginEnabled)
                {
                    LoginWindow.Show(new LoginView());
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        private async void ShowUserInfoView()
        {
            try
            {
                // Without a logged-in user, nothing opens.
                if (!AppViewModel.Instance.User.IsLogined)
                {
                    return;
                }
                var view = new PersonalAccountView();
                await view.ShowDialog(this);
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

       /// <summary>
       /// 在线反馈
       /// </summary>
       private async void ShowFeedBackView()
       {
           try
           {
               var view = new FeedBackView();
               await view.ShowDialog(this);
           }
           catch (Exception ex)
           {
               Log.Error($"Error:{ex}");
           }
       }
       /// <summary>
        /// 外接数据
        /// </summary>
        private async void ShowImportDataView()
        {
            try
            {
                // The external data dialog receives this window and whatever label is being edited
                // at the moment of the request.
                var view = new ExternalDataDialog(this, AppViewModel.Instance.EditingLabel);
                await view.ShowDialog(this);
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// 创建标签
        /// </summary>
        private async void ShowCreateLabelView(bool needCreatedNew = true)
        {
            try
            {
                var dataContext = this.DataContext as AppViewModel;
                if (dataContext != null)
                {
                    // current selected usb printer
                    var printer = dataContext.SelectedPrinter as USBPrinter;
                    // A qualifying printer is a USBPrinter with a non-blank RFIDNum that differs
                    // from the sixteen-zero string.
                    if (printer != null && !string.IsNullOrWhiteSpace(printer.RFIDNum) && !printer.RFIDNum.Equals("0000000000000000"))
                    {
                        // rfid template dialog
                        var window = new RFIDTemplateDialog(printer.SeriesType, printer.Name, printer.RFIDNum, needCreatedNew);
                        var dialogResult = await window.ShowDialog<bool?>(this);
                        // Trace of the outcomes: true or null returns; false with needCreatedNew
                        // opens the new label window; false without needCreatedNew returns.
                        if (dialogResult != false || !needCreatedNew)
                        {
                            return;
                        }
                        ShowNewLabelWindow();
                        return;
                    }
                }

                // Without an AppViewModel DataContext or a qualifying RFID printer, needCreatedNew
                // alone decides whether the new label window opens.
                if (needCreatedNew)
                {
                    ShowNewLabelWindow();
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        private async void ShowNewLabelWindow()
        {
            // Passes true and no label, whereas ShowModifyLabelView passes false with the label
            // being edited.
            var view = new NewLabelWindow(true, null);
            await view.ShowDialog(this);
        }

        /// <summary>
        /// 修改标签
        /// </summary>
        private async void ShowModifyLabelView()
        {
            try
            {
                var label = AppViewModel.Instance.EditingLabel;
                // No label being edited means nothing opens.
                if (label == null)
                {
                    return;
                }

                var view = new NewLabelWindow(false, label);
                await view.ShowDialog(this);
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        private void ShowModifyOrCreateLabelView(LabelViewModel label)
        {
            try
            {
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// 打开文件
        /// </summary>
        private async void ShowOpenFileView()
        {
            try
            {
                // The picker filter is built from this extension; for example, an extension of lbl
                // gives the pattern *.lbl.
                var ext = AppViewModel.Instance.LabelFileExtension;
                var fileDialogService = App.ServiceProvider.GetRequiredService<IFileDialogService>();
                var fileName = await fileDialogService.OpenFilesAsync(
                    ResourceUtil.GetString("FileMenu.Open"),
                    false,
                    FileManagerViewModel.Instance.GetDefaultDirectory(),
                        new FilePickerFileType("模板文件")
                        {
                            Patterns = new[] { "*" + "." + ext },
                            MimeTypes = new[] { "*" + "." + ext }
                        });

                if (fileName != null)
                {
                    // Only the first returned file is used.
                    var file = fileName.FirstOrDefault();
                    if (file != null)
                    {
                        // A picked path that no longer exists is removed from the recent-files
                        // list instead of being opened.
                        if (File.Exists(file.Path.LocalPath))
                        {
                            AppViewModel.Instance.OpenLabel(file.Path.LocalPath, false);
                        }
                        else
                        {
                            FileManagerViewModel.Instance.RemoveLatestFile(file.Path.LocalPath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }

            return;
        }

        /// <summary>
        /// 打印标签
        /// </summary>
        private async void ShowPrintView(object? args = null)
        {
            // A label passed in args takes precedence; otherwise, the label being edited is
            // printed, and with neither the method returns.
            var label = args as LabelViewModel;
            if (label == null)
            {
                label = AppViewModel.Instance.EditingLabel;
            }
            if (label == null)
            {
                return;
            }

            // Tube-marking and USB-net TF980 labels go to the tube print dialog instead.
            if (label.IsTubeMarkingSeries || label.IsUsbNetTF980Series)
            {
                ShowTubeLabelPrintView(args);
                return;
            }

            label.Model.IsPrintOrPreview = true;
            var p = new PrintLabelViewModel(label);
            if (_printLabelView != null)
            {
                return;
            }

            _printLabelView = new PrintLabelView(p);
            PrintWindow = _printLabelView;
            // On close, the label's page number is reset to 1, the dialog is disposed, and both
            // the field and PrintWindow are cleared so a new print dialog can open. Focus then
            // returns to this window.
            _printLabelView.Closed += (s, e) =>
            {
                try
                {
                    label.PageNumber = 1;
                    _printLabelView.Dispose();
                    _printLabelView = null;
                    PrintWindow = null;
                    GC.Collect();
                    this.Activate();
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
            };
            // Shown modally with this window as owner, so the main window is blocked until the
            // print dialog closes.
            await _printLabelView.ShowDialog(this);
        }

        /// <summary>
        /// 管类标签打印视图
        /// </summary>
        /// <param name="args"></param>
        private async void ShowTubeLabelPrintView(object? args = null)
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
            // Marks the label as previewing before the tube print view model is built from it.
            label.IsPreview = true;
            var p = new TubeLabelPrintViewModel(label);
            if (_tubeLabelPrintView != null)
            {
                return;
            }

            _tubeLabelPrintView = new TubeLabelPrintView(p);
            PrintWindow = _tubeLabelPrintView;
            // Does the same cleanup as the standard print dialog: page number back to 1, dispose,
            // clear both handles, reactivate this window.
            _tubeLabelPrintView.Closed += (s, e) =>
            {
                try
                {
                    label.PageNumber = 1;
                    _tubeLabelPrintView.Dispose();
                    _tubeLabelPrintView = null;
                    PrintWindow = null;
                    GC.Collect();
                    this.Activate();
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
            };
            await _tubeLabelPrintView.ShowDialog(this);
        }
        /// <summary>
        /// Multi-colour printing reuses PrintLabelView with a MutilColorPrintViewModel for the
        /// label being edited.
        /// </summary>
        private async void ShowMutilColorPrintView()
        {
            if (AppViewModel.Instance.EditingLabel == null)
            {
                return;
            }
            // Shares _printLabelView with ShowPrintView, so an open standard print dialog also
            // blocks this one.
            if (_printLabelView != null)
            {
                return;
            }
            var label = AppViewModel.Instance.EditingLabel;
            var p = new MutilColorPrintViewModel(label);
            _printLabelView = new PrintLabelView(p);
            // On close, this handler resets the page number, clears the field and reactivates this
            // window; PrintWindow is not touched here.
            _printLabelView.Closed += (s, e) =>
            {
                try
                {
                    label.PageNumber = 1;
                    _printLabelView = null;
                    GC.Collect();
                    this.Activate();
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
            };
            await _printLabelView.ShowDialog(this);
        }

        /// <summary>
        /// 以新名称另存本地
        /// </summary>
        /// <param name="label"></param>
        private async void AsSave(LabelViewModel label)
        {
            try
            {
                if (label == null)
                {
                    return;
                }

                var ext = AppViewModel.Instance.LabelFileExtension;

                var fileDialogService = App.ServiceProvider.GetRequiredService<IFileDialogService>();
                // The suggested file name is the label name with spaces removed, * turned into x
                // and / turned into --; for example, "A 4*6/B" becomes "A4x6--B". An empty or
                // cancelled result skips the save.
                var filePath = (await fileDialogService.SaveFileAsync(
                    ResourceUtil.GetString("FileMenu.AsSave"),
                    label.Model.Name.Replace(" ", "").Replace("*", "x").Replace("/", "--"),
                    FileManagerViewModel.Instance.GetDefaultDirectory(),
                        new FilePickerFileType("模板文件")
                        {
                            Patterns = new[] { "*" + "." + ext }
                        }))?.TryGetLocalPath();

                if (!string.IsNullOrEmpty(filePath))
                {
                    var info = new FileInfo(filePath);
                    // Converting the model to a template, clearing its id and converting it back
                    // gives a separate label info for the copy.
                    var template = TemplateConvert.ToTemplate(label.Model);
                    template.id = string.Empty;
                    var tmp = TemplateConvert.ToLabelInfo(template, false);
                    // The label name becomes the chosen file name without its extension; for
                    // example, shelf.lbl gives shelf.
                    tmp.Name = info.Name.Substring(0, info.Name.Length - info.Extension.Length);
                    var labelNew = new LabelViewModel(tmp)
                    {
                        FilePath = filePath,
                    };
                    // The copy is saved to the chosen path before the tabs are swapped. The old
                    // label's tab is removed and the new label is added in its place.
                    labelNew.Save(LabelSaveType.SaveAs_OpenNew);

                    // remove prev label from tab view
                    AppViewModel.Remove(label);
                    AppViewModel.Instance.AddLabel(labelNew, false);
                }

            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// 以新名称另存到云端
        /// </summary>
        /// <param name="label"></param>
        private async void AsSaveCloud(LabelViewModel label)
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
                        // The login window is not awaited, so the check just below reads the login
                        // state right after it opens.
                        ShowLoginView();
                    }
                    if (!AppViewModel.Instance.User.IsLogined)
                    {
                        return;
                    }
                }
                try
                {
                    // The storage refresh is started through UIAction.STAAsync and not awaited;
                    // CanUploadTemplate is read immediately afterwards.
                    UIAction.STAAsync(() => { AppViewModel.Instance.User.RefreshUserCloudStorage(); });
                    if (!AppViewModel.Instance.User.CanUploadTemplate)
                    {
                        UIAction.Run(() => {});
                        return;
                    }
                    // The dialog is opened on the UI thread, prefilled with the current title.
                    await Dispatcher.UIThread.InvokeAsync(async () =>
                    {
                        var dialog = new CloudTemplateDialog(label.Title.ToString());
                        var dialogResult = await dialog.ShowDialog<bool?>(this);
                        // Only an explicit true continues; false or null leaves the title and the
                        // cloud copy unchanged.
                        if (!(dialogResult.HasValue && dialogResult.Value))
                        {
                            return;
                        }
                        // The title is replaced with the dialog's name before the cloud save. Save
                        // failures are logged, and the renamed title stays.
                        label.Title = dialog.LabelName;
                        try
                        {
                            label.Save(LabelSaveType.SaveAs_Cloud);
                        }
                        catch (Exception ex)
                        {
                            Log.Error($"Error:{ex}");   
                        }

                    });
                    return;
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        private async void ShowTubePreview()
        {
            var label = AppViewModel.Instance.EditingLabel;
            if (label == null)
            {
                return;
            }
            // The preview opens only for tube-marking or USB-net TF980 labels; other labels return
            // silently.
            if (!label.IsTubeMarkingSeries && !label.IsUsbNetTF980Series)
            {
                return;
            }

            var view = new ShowTubePreviewView(new TubePreviewViewModel(label));
            await view.ShowDialog(this);
        }
        
        private async void ShowPrintProgressView(object args)
        {
            try
            {
                // The same args object is given to the view as its view model and also set
                // directly as its DataContext.
                _printProgressView = new PrintProgressView(args as PrintProgressViewModel);
                _printProgressView.DataContext = args;
                await _printProgressView.ShowDialog(this);
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// NormalWindown and MaxWindown change WindowState only when isDefault is true; false does
        /// nothing.
        /// </summary>
        private void NormalWindown(bool isDefault = true)
        {
            if (isDefault)
            {
                WindowState = WindowState.Normal;
            }
        }

        private void MaxWindown(bool isDefault = true)
        {
            if (isDefault)
            {
                WindowState = WindowState.Maximized;
            }
        }

        /// <summary>
        /// Handles presses on the title area. A double left click toggles between maximized and
        /// normal, and a single left press starts a window drag.
        /// </summary>
        private void gridTitle_MouseLeftButtonDown(object? sender, PointerPressedEventArgs e)
        {
            var properties = e.GetCurrentPoint(this).Properties;
            if (e.ClickCount == 2)
            {
                if (properties.IsLeftButtonPressed)
                {
                    if (this.WindowState == WindowState.Maximized)
                    {
                        NormalWindown(true);
                    }
                    else
                    {
                        MaxWindown(true);
                    }
                }
            }
            else
            {
                if (properties.IsLeftButtonPressed)
                {
                    // The starting state is recorded before BeginMoveDrag, so the flags describe
                    // the window as it was when the press began.
                    canMaxToNormal = this.WindowState == WindowState.Maximized;
                    canNormalToMax = this.WindowState == WindowState.Normal;
                    this.BeginMoveDrag(e);
                    // When the drag started from the Normal state, gridTitle_MouseLeftButtonUp is
                    // called right away with null event arguments.
                    if (canNormalToMax)
                    {
                        gridTitle_MouseLeftButtonUp(sender, null);
                    }
                }
            }
        }
    }
}
