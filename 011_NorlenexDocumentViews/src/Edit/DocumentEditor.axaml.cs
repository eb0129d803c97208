/*
 * Hosts an editable document view bound to a DocumentViewModel. It turns the view model's
 * CurrentCommand changes into registered handlers, and those handlers replace the active
 * EditAction. When DataContext changes, the editor unhooks the old view model and hooks the new
 * one. It then sets the items sources and mirror layout, and posts a Loaded-priority callback that
 * fits the scale and resets to a SelectAction. The CurrentAction setter exits the previous action
 * and starts the next one; when an action exits, its NextEditAction follows, or a SelectAction if
 * it has none. Window-level wheel, window-state and pointer handlers are added on Loaded and
 * removed on detach, and left clicks outside an open context menu close it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.Input;
using Norlenex.Document.Views.Controls;
using Norlenex.Document.Views.Documents;
using Norlenex.Document.Views.ViewModels;
using Norlenex.Document.Views.ViewModels.Commands;
using Norlenex.Document.Views.ViewModels.Paths;
using norlenex.util;
using norlenex.Util;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Norlenex.Documents;
using Norlenex.Documents.Views.Edit;
using Norlenex.Documents.ViewModels.Paths;

namespace Norlenex.Document.Views.Edit;

public partial class DocumentEditor : UserControl
{
    /// <summary>
    /// Holds the previous DataContext so its events can be unsubscribed on the next change; only a
    /// DocumentViewModel is unsubscribed.
    /// </summary>
    object _oldDataContext;
    /// <summary>
    /// ItemsPanel-relative position of the last right-click on the items panel; paste uses it and
    /// then clears it, and falls back to the current pointer position when it is null.
    /// </summary>
    Point? _pasteTargetPosition;
    /// <summary>
    /// Command key to handler list; registration removes a handler before adding it, so a list
    /// holds each handler at most once, in registration order.
    /// </summary>
    Dictionary<string, List<CommandHandler>> _commandHandlers;
    /// <summary>
    /// Fraction of the available area the document is fitted to in ScaleToBestSize.
    /// </summary>
    private const double BestViewLayoutPercent = 0.8;
    /// <summary>
    /// Counts consecutive ScaleToBestSize calls that found a zero-size bound; it caps the reposts
    /// at 10, resets on a successful fit and resets on every DataContext change.
    /// </summary>
    private int _scaleToBestSizeRetries;

    public DocumentEditor()
    {
        // The dictionary must exist before the RegisteCommandHandler calls below use it.
        _commandHandlers = new Dictionary<string, List<CommandHandler>>();
        InitializeComponent();
        // The default handlers point at virtual methods, so a subclass can override them; callers
        // can add more handlers per key through RegisteCommandHandler.
        RegisteCommandHandler(DefaultCommandKeys.Select, OnSelectCommand);
        RegisteCommandHandler(DefaultCommandKeys.AddElement, OnAddElementCommand);
        RegisteCommandHandler(DefaultCommandKeys.GetImageOutline, OnGetImageOutlineCommand);
        RegisteCommandHandler(DefaultCommandKeys.Erase, OnEraseCommand);
        RegisteCommandHandler(DefaultCommandKeys.Pen, OnPenCommand);
        RegisteCommandHandler(DefaultCommandKeys.FreePen, OnFreePenCommand);
        RegisteCommandHandler(DefaultCommandKeys.DrawLine, OnDrawLineCommand);
        // These bind the command properties to the same-named properties of the current
        // DataContext.
        BindingInsertCommand();
        BindingAddCommand();
        BindingCancelDrawCommand();
        DataContextChanged += OnDataContextChanged;
        Loaded += DocumentEditor_Loaded;
        PointerWheelChanged += DocumentEditor_MouseWheel;
        // Tunnel routing lets the editor see a press before child controls handle it.
        AddHandler(PointerPressedEvent, Editor_PointerPressedCloseContextMenu, Avalonia.Interactivity.RoutingStrategies.Tunnel);
        EditViewBox.ScaleChanged += EditViewBox_ScaleChanged;
        _itemsPanel.Loaded += ItemsPanel_Loaded;
        _itemsPanel.PointerPressed += ItemsPanel_PointerPressed;
        // handledEventsToo makes paste still run when the menu item has already marked the press
        // handled.
        PasteMenuItem.AddHandler(PointerPressedEvent, PasteMenuItem_Click, Avalonia.Interactivity.RoutingStrategies.Tunnel, handledEventsToo: true);
    }

    /// <summary>
    /// 当DataContext更改的时候
    /// </summary>
    protected void OnDataContextChanged(object sender, EventArgs e)
    {
        var dataContext = DataContext;

        // 不再接受旧的数据更新
        if (_oldDataContext is not null)
        {
            // Unhooking the old view model stops its property, size and scale events from driving
            // this editor after the switch.
            if (_oldDataContext is DocumentViewModel old)
            {
                old.PropertyChanged -= DocumentViewModel_PropertyChanged;
                old.SizeChanged -= DocumentViewModel_SizeChanged;
                if (old.ScaleToBestSizeAction is not null)
                {
                    old.ScaleToBestSizeAction -= ScaleToBestSize;
                }
            }
        }

        if (dataContext is DocumentViewModel)
        {
            var viewModel = DataContext as DocumentViewModel;

            // Removing before adding keeps a single subscription when the same view model is set
            // again.
            viewModel.PropertyChanged -= DocumentViewModel_PropertyChanged;
            viewModel.PropertyChanged += DocumentViewModel_PropertyChanged;

            viewModel.SizeChanged -= DocumentViewModel_SizeChanged;
            viewModel.SizeChanged += DocumentViewModel_SizeChanged;

            if (viewModel.ScaleToBestSizeAction is not null)
            {
                viewModel.ScaleToBestSizeAction -= ScaleToBestSize;
            }
            viewModel.ScaleToBestSizeAction += ScaleToBestSize;
            // Only the main panel gets the elements here; the mirror panel gets them through
            // UpdateMirrorView when mirroring is on.
            _itemsPanel.ItemsSource = viewModel.Elements;
            UpdateMirrorView(viewModel.MirrorType);
        }
        else
        {
            // Only the mirror panel's source is cleared here; the main panel's ItemsSource is left
            // as it was.
            _mirrorItemsPanel.ItemsSource = null;
        }

        _oldDataContext = DataContext;
        // A new context gets the full 10 retries for a zero-size layout.
        _scaleToBestSizeRetries = 0;
        // Keeps the view box hidden until ScaleToBestSize has centered it.
        EditViewBox?.HideUntilCentered();

        // Posting at Loaded priority runs the parameterless overload after layout has measured the
        // new content, so ScaleToBestSize sees real bounds.
        Avalonia.Threading.Dispatcher.UIThread.Post(OnDataContextChanged, Avalonia.Threading.DispatcherPriority.Loaded);
    }

    public MirrorType MirrorType
    {
        get => GetValue(MirrorTypeProperty);
        set => SetCurrentValue(MirrorTypeProperty, value);
    }

    private void EditViewBox_ScaleChanged(object sender, EventArgs e)
    {
        // With Ctrl held, the view box keeps its current offset instead of being recentered.
        if (!KeyboardStateTracker.IsCtrlPressed)
        {
            EditViewBox.MoveToParentCenter();
        }
    }

    private void Window_StateChanged(object state)
    {
        // A window state change changes the space available, so the fit is recomputed after
        // UIAction.DelayRun's short delay.
        UIAction.DelayRun(ScaleToBestSize, 10);
    }

    private void DocumentEditor_MouseWheel(object sender, Avalonia.Input.PointerWheelEventArgs e)
    {
        // Without Ctrl, the wheel scrolls through the thumb; a negative Y delta passes true to
        // Move.
        if ((e.KeyModifiers & Avalonia.Input.KeyModifiers.Control) == 0)
        {
            VerticalScrollThumb.Move(e.Delta.Y < 0);
        }
    }

    private void ItemsPanel_PointerPressed(object sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        var properties = e.GetCurrentPoint(ItemsPanel).Properties;
        // The right-click spot is kept so a paste chosen from the context menu lands where the
        // menu was opened.
        if (properties.IsRightButtonPressed)
        {
            _pasteTargetPosition = e.GetPosition(ItemsPanel);
        }
    }

    private void Editor_PointerPressedCloseContextMenu(object sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        // Presses on a context menu or menu item are ignored, so choosing an item is not
        // pre-empted by closing its menu.
        if (IsWithinContextMenu(e.Source as Avalonia.Visual))
        {
            return;
        }

        var properties = e.GetCurrentPoint(this).Properties;

        if (properties.IsLeftButtonPressed)
        {
            CloseOpenContextMenus();
        }
    }

    public void CloseOpenContextMenus()
    {
        // With a null panel, CloseContextMenuIfOpen receives null and does nothing, so this branch
        // in effect only returns.
        if (ItemsPanel is null)
        {
            CloseContextMenuIfOpen(ItemsPanel?.ContextMenu);
            return;
        }

        CloseContextMenuIfOpen(ItemsPanel?.ContextMenu);
        // Also closes menus on every control inside the panel, such as per-element menus.
        foreach (var child in ItemsPanel.GetVisualDescendants().OfType<Avalonia.Controls.Control>())
        {
            CloseContextMenuIfOpen(child.ContextMenu);
        }
    }

    private static void CloseContextMenuIfOpen(Avalonia.Controls.ContextMenu menu)
    {
        if (menu is not null && menu.IsOpen)
        {
            menu.Close();
        }
    }

    private static bool IsWithinContextMenu(Avalonia.Visual source)
    {
        // Walks visual parents up to the root; a null source or a chain with no ContextMenu or
        // MenuItem gives false.
        var current = source;
        while (current is not null)
        {
            if (current is Avalonia.Controls.ContextMenu || current is Avalonia.Controls.MenuItem)
            {
                return true;
            }
            current = current.GetVisualParent();
        }
        return false;
    }

    private void PasteMenuItem_Click(object sender, Avalonia.Input.PointerEventArgs e)
    {
        // Only a left press pastes; the target is the stored right-click spot, or else the pointer
        // position relative to ItemsPanel.
        if (e.Properties.IsLeftButtonPressed)
        {
            var position = _pasteTargetPosition ?? e.GetPosition(ItemsPanel);
            if (DataContext is DocumentViewModel viewModel && viewModel.CanPaste)
            {
                viewModel.Paste(position);
            }
            // The stored spot is cleared and menus are closed even when CanPaste was false and
            // nothing was pasted.
            _pasteTargetPosition = null;
            CloseOpenContextMenus();
        }
    }

    protected override void OnPropertyChanged(Avalonia.AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        // MirrorType is a styled property; every change to it re-lays out the mirror view.
        if (change.Property == MirrorTypeProperty)
        {
            UpdateMirrorView(change.GetNewValue<MirrorType>());
        }
    }

    /// <summary>
    /// ContentGrid is used as two rows by two columns. The None mode gives ItemsClipGrid the whole
    /// grid, hides the mirror and lets ContentGrid size itself. LeftRight puts items in column 0
    /// and the mirror in column 1 with the vertical line shown. UpDown puts items in row 0 and the
    /// mirror in row 1 with the horizontal line shown. Other values change nothing.
    /// </summary>
    private void UpdateMirrorView(MirrorType mirrorType)
    {
        // Without a DocumentViewModel nothing changes; OnDataContextChanged calls this again with
        // the view model's own MirrorType.
        if (DataContext is not DocumentViewModel viewModel)
        {
            return;
        }

        if (mirrorType == MirrorType.None)
        {
            ContentGrid.ClipToBounds = false;
            ItemsClipGrid.ClipToBounds = false;
            // NaN width and height let ContentGrid size to its content again after mirroring.
            ContentGrid.Width = double.NaN;
            ContentGrid.Height = double.NaN;
            ContentGrid.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top;
            ContentGrid.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
            Avalonia.Controls.Grid.SetRowSpan(ItemsClipGrid, 2);
            Avalonia.Controls.Grid.SetColumnSpan(ItemsClipGrid, 2);
            MirrorGrid.IsVisible = false;
            SyncMirrorElements(null);
            return;
        }

        if (mirrorType == MirrorType.LeftRight)
        {
            ContentGrid.ClipToBounds = true;
            ItemsClipGrid.ClipToBounds = true;
            Avalonia.Controls.Grid.SetRowSpan(ItemsClipGrid, 2);
            Avalonia.Controls.Grid.SetColumnSpan(ItemsClipGrid, 1);
            Avalonia.Controls.Grid.SetRowSpan(MirrorGrid, 2);
            Avalonia.Controls.Grid.SetColumnSpan(MirrorGrid, 1);
            Avalonia.Controls.Grid.SetRow(MirrorGrid, 0);
            Avalonia.Controls.Grid.SetColumn(MirrorGrid, 1);
            MirrorGrid.IsVisible = true;
            XMirrorLine.IsVisible = false;
            YMirrorLine.IsVisible = true;
            SyncMirrorElements(viewModel.Elements);
            return;
        }

        if (mirrorType == MirrorType.UpDown)
        {
            ContentGrid.ClipToBounds = true;
            ItemsClipGrid.ClipToBounds = true;
            Avalonia.Controls.Grid.SetRowSpan(ItemsClipGrid, 1);
            Avalonia.Controls.Grid.SetColumnSpan(ItemsClipGrid, 2);
            Avalonia.Controls.Grid.SetRowSpan(MirrorGrid, 1);
            Avalonia.Controls.Grid.SetColumnSpan(MirrorGrid, 2);
            Avalonia.Controls.Grid.SetRow(MirrorGrid, 1);
            Avalonia.Controls.Grid.SetColumn(MirrorGrid, 0);
            MirrorGrid.IsVisible = true;
            XMirrorLine.IsVisible = true;
            YMirrorLine.IsVisible = false;
            SyncMirrorElements(viewModel.Elements);
        }
    }

    private void SyncMirrorElements(INotifyCollectionChanged? elements)
    {
        // The mirror panel shares the main panel's collection, then is asked to reload; passing
        // null empties it.
        _mirrorItemsPanel.ItemsSource = elements;
        _mirrorItemsPanel.ReloadItems();
    }

    /// <summary>
    /// 当处于橡皮擦命令的时候
    /// </summary>
    protected virtual void OnEraseCommand(CommandBase command)
    {
        // Assigning CurrentAction exits the previous action and starts this one, as the setter
        // shows; the other command handlers below work the same way.
        CurrentAction = new EraserAction(this, 20);
    }

    /// <summary>
    /// 当处于画点的时候
    /// </summary>
    protected virtual void OnPenCommand(CommandBase command)
    {
        CurrentAction = new PenAction(this);
    }

    /// <summary>
    /// 当处于画任意形状的时候
    /// </summary>
    protected virtual void OnFreePenCommand(CommandBase command)
    {
        CurrentAction = new FreePenAction(this);
    }

    /// <summary>
    /// 获取图片轮廓
    /// </summary>
    protected virtual void OnGetImageOutlineCommand(CommandBase command)
    {
        CurrentAction = new GetImageOutlineAction(this);
    }

    /// <summary>
    /// 当处于选择状态
    /// </summary>
    protected virtual void OnSelectCommand(CommandBase command)
    {
        CurrentAction = new SelectAction(this);
    }

    protected virtual void OnAddElementCommand(CommandBase command)
    {
        var cmd = command as AddElementCommand;
        DocumentElement element = command.Args as DocumentElement;
        // The Inserted handler captures cmd, so each insertion made by this action calls OnLoad on
        // that same command.
        var action = new InsertElementAction(this, element);
        // 操作完成之后仍然允许加载第二个元素
        action.Inserted += (s, e) =>
        {
            cmd.OnLoad();
        };
        CurrentAction = action;
    }

    protected virtual void OnDrawLineCommand(CommandBase command)
    {
        // When Args is not an ILineViewModel, the action is given null.
        var action = new DrawLineAction(this, command.Args as ILineViewModel);
        CurrentAction = action;
    }

    public void RegisteCommandHandler(string commandKey, CommandHandler handler)
    {
        // Registering the same handler again leaves one entry, moved to the end of the list.
        if (!_commandHandlers.ContainsKey(commandKey))
        {
            _commandHandlers[commandKey] = new List<CommandHandler>();
        }
        _commandHandlers[commandKey].Remove(handler);
        _commandHandlers[commandKey].Add(handler);
    }

    public void UnregisteCommandHandler(string commandKey, CommandHandler handler)
    {
        // An unknown key or handler is ignored; an emptied list stays in the dictionary.
        if (_commandHandlers.ContainsKey(commandKey))
        {
            _commandHandlers[commandKey].Remove(handler);
        }
    }

    private void DocumentViewModel_SizeChanged(object sender, EventArgs e)
    {
        // The label fits the view at its new size at once (as when its tab is chosen), once layout
        // has measured it.
        Avalonia.Threading.Dispatcher.UIThread.Post(ScaleToBestSize, Avalonia.Threading.DispatcherPriority.Loaded);
    }

    private void OnDataContextChanged()
    {
        // Runs after layout, through the post in OnDataContextChanged; assigning a SelectAction
        // exits whatever action was active for the previous document.
        ScaleToBestSize();
        CurrentAction = new SelectAction(this);
    }

    private void DocumentViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        var viewModel = sender as DocumentViewModel;
        // Only CurrentCommand changes are dispatched; a null command or an unregistered key does
        // nothing.
        if (e.PropertyName == "CurrentCommand")
        {
            var cmd = viewModel.CurrentCommand;
            if (cmd is not null)
            {
                if (_commandHandlers.ContainsKey(cmd.Key))
                {
                    // ToList takes a snapshot, so a handler may register or unregister handlers
                    // during dispatch without breaking the loop.
                    foreach (var command in _commandHandlers[cmd.Key].ToList())
                    {
                        command(cmd);
                    }
                }
            }
        }
    }

    private void ItemsPanel_Loaded(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        ScaleToBestSize();
    }

    /// <summary>
    /// Compares the LayoutCanvas size (cw, ch) with the EditGrid size (ow, oh), picks a factor from
    /// the aspect ratios and divides it by the view box's BaseScale. Example: cw=1000, ch=500,
    /// ow=800, oh=600 gives 2 &gt; 1.33, so the factor is 0.8*500/600 ≈ 0.667; with BaseScale 1 the
    /// scale is ≈ 0.667.
    /// </summary>
    public void ScaleToBestSize()
    {
        var cw = LayoutCanvas.Bounds.Width;
        var ch = LayoutCanvas.Bounds.Height;

        var ow = EditGrid.Bounds.Width;
        var oh = EditGrid.Bounds.Height;

        // Before layout has run, a bound can be zero; the view stays hidden and the method reposts
        // itself, while the counter is 0 through 9, so at most 10 times until the counter is
        // reset.
        if (cw <= 0 || ch <= 0 || ow <= 0 || oh <= 0)
        {
            EditViewBox?.HideUntilCentered();
            if (_scaleToBestSizeRetries++ < 10)
            {
                Avalonia.Threading.Dispatcher.UIThread.Post(ScaleToBestSize, Avalonia.Threading.DispatcherPriority.Loaded);
            }
            return;
        }

        _scaleToBestSizeRetries = 0;
        var baseScale = EditViewBox.BaseScale;

        var bestViewLayoutPercent = BestViewLayoutPercent;
        if ((cw / ch) > (ow / oh))
        {
            bestViewLayoutPercent = BestViewLayoutPercent * ch / oh;
        }
        else
        {
            bestViewLayoutPercent = BestViewLayoutPercent * cw / ow;
        }

        var scale = bestViewLayoutPercent / baseScale;

        EditViewBox.HideUntilCentered();
        EditViewBox.SetCurrentValue(CustomViewBox.ScaleProperty, scale);
        // Layout is updated first so centering uses the bounds at the new scale; the view is made
        // visible here only when centering succeeds.
        EditViewBox.UpdateLayout();
        if (EditViewBox.TryMoveToParentCenter())
        {
            EditViewBox.Opacity = 1;
        }
        InvalidateVisual();
    }

    private void DocumentEditor_Loaded(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (Avalonia.Controls.TopLevel.GetTopLevel(this) is Avalonia.Controls.Window window)
        {
            // Removing before adding keeps one handler per window when Loaded fires more than
            // once; tunnel routing lets the editor see wheel events before children do.
            window.RemoveHandler(Avalonia.Input.InputElement.PointerWheelChangedEvent, Parent_MouseWheel);
            window.AddHandler(Avalonia.Input.InputElement.PointerWheelChangedEvent, Parent_MouseWheel, Avalonia.Interactivity.RoutingStrategies.Tunnel, handledEventsToo: false);
            window.PropertyChanged -= OnWindowPropertyChanged;
            window.PropertyChanged += OnWindowPropertyChanged;

            window.RemoveHandler(Avalonia.Input.InputElement.PointerPressedEvent, TopLevel_PointerPressedCloseContextMenu);
            // Bubble routing with handledEventsToo false means only presses that no control
            // handled reach this handler.
            window.AddHandler(Avalonia.Input.InputElement.PointerPressedEvent, TopLevel_PointerPressedCloseContextMenu, Avalonia.Interactivity.RoutingStrategies.Bubble, handledEventsToo: false);
        }
    }

    protected override void OnDetachedFromVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromVisualTree(e);
        // The window's handlers go with the editor, so the window does not keep it; Loaded adds
        // them again.
        if (e.Root is Avalonia.Controls.Window window)
        {
            window.RemoveHandler(Avalonia.Input.InputElement.PointerWheelChangedEvent, Parent_MouseWheel);
            window.PropertyChanged -= OnWindowPropertyChanged;
            window.RemoveHandler(Avalonia.Input.InputElement.PointerPressedEvent, TopLevel_PointerPressedCloseContextMenu);
        }
    }

    private void TopLevel_PointerPressedCloseContextMenu(object sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        // Also returns for presses on a menu, so the click can reach its item.
        if (IsWithinContextMenu(e.Source as Avalonia.Visual))
        {
            return;
        }

        var props = e.GetCurrentPoint(sender as Avalonia.Visual).Properties;
        // Only a left press closes menus, and only when one is open, so the descendant walk is
        // skipped otherwise.
        if (!props.IsLeftButtonPressed)
        {
            return;
        }

        if (!HasOpenContextMenu())
        {
            return;
        }

        CloseOpenContextMenus();
    }

    private bool HasOpenContextMenu()
    {
        // Checks the panel's own menu first, then any menu on a control inside the panel.
        if (ItemsPanel?.ContextMenu?.IsOpen ?? false)
        {
            return true;
        }

        if (ItemsPanel is null)
        {
            return false;
        }

        return ItemsPanel.GetVisualDescendants().OfType<Avalonia.Controls.Control>()
            .Any(c => c.ContextMenu?.IsOpen ?? false);
    }

    private void OnWindowPropertyChanged(object sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
    {
        // Only WindowState changes are passed on; other window properties are ignored.
        if (e.Property == Avalonia.Controls.Window.WindowStateProperty)
        {
            Window_StateChanged(e.NewValue);
        }
    }

    /// <summary>
    /// 当有全局鼠标滚轮的时候
    /// </summary>
    private void Parent_MouseWheel(object sender, Avalonia.Input.PointerWheelEventArgs e)
    {
        try
        {
            // The window reports wheel events from anywhere, so only those whose position falls
            // inside this editor's own bounds reach the view box.
            var rect = new Rect(0, 0, Bounds.Width, Bounds.Height);
            var p = e.GetPosition(this);
            if (rect.Contains(p))
            {
                EditViewBox.UpdateScaleOnMouseWheel(e);
            }
        }
        catch (Exception ex)
        {
            // Failures in the zoom path are logged and not rethrown, so the window's event routing
            // goes on.
            Log.Error($"Error:{ex}");
        }
    }

    public double Scale
    {
        // Scale reads and writes the view box's Scale directly; ActualScale below is read-only
        // from it.
        get => EditViewBox.Scale;
        set => EditViewBox.Scale = value;
    }

    public double ActualScale
    {
        get => EditViewBox.ActualScale;
    }

    public DocumentElementsEditPanel ItemsPanel => _itemsPanel;

    #region cancelLineCommand

    public ICommand CancelDrawCommand
    {
        get => GetValue(CancelDrawCommandProperty);
        set => SetCurrentValue(CancelDrawCommandProperty, value);
    }

    #endregion cancelLineCommand

    #region CompleteInsertCommand

    public RelayCommand<Rect> DrawCompletedCommand
    {
        get => GetValue(DrawCompletedCommandProperty);
        set => SetCurrentValue(DrawCompletedCommandProperty, value);
    }

    protected void BindingInsertCommand()
    {
        // A Binding with no source resolves against the DataContext, so the bound command follows
        // each DataContext change.
        var b = new Avalonia.Data.Binding(nameof(DrawCompletedCommand));
        Bind(DrawCompletedCommandProperty, b);
    }

    #endregion CompleteInsertCommand

    #region AddCommand

    public RelayCommand<DocumentElement> AddCommand
    {
        get => GetValue(AddCommandProperty);
        set => SetCurrentValue(AddCommandProperty, value);
    }

    protected void BindingAddCommand()
    {
        var b = new Avalonia.Data.Binding(nameof(AddCommand));
        Bind(AddCommandProperty, b);
    }

    #endregion AddCommand

    #region CancelDrawCommand

    protected void BindingCancelDrawCommand()
    {
        var b = new Avalonia.Data.Binding(nameof(CancelDrawCommand));
        Bind(CancelDrawCommandProperty, b);
    }

    #endregion CancelDrawCommand

    #region Action

    /// <summary>
    /// After the first assignment this is never null, because the setter puts a SelectAction in
    /// place of null.
    /// </summary>
    EditAction _currentAction;

    /// <summary>
    /// 当前状态
    /// </summary>
    public EditAction CurrentAction
    {
        get { return _currentAction; }
        set
        {
            // Assigning the current action again does nothing, so the same action is not
            // restarted.
            if (_currentAction != value)
            {
                var old = _currentAction;
                _currentAction = value;
                if (old is not null && !old.IsExited)
                {
                    // The old action is unhooked before Exit so its Exited event does not chain
                    // into another action switch.
                    old.Exited -= _currentAction_Exited;
                    old.Exit();
                }
                if (_currentAction is null)
                {
                    _currentAction = new SelectAction(this);
                }
                _currentAction.Start();
                // Removing before adding keeps a single Exited subscription for an action that is
                // assigned again later.
                _currentAction.Exited -= _currentAction_Exited;
                _currentAction.Exited += _currentAction_Exited;
            }
        }
    }

    private void _currentAction_Exited(object sender, EventArgs e)
    {
        var state = sender as EditAction;
        // Exits from actions that are no longer current are ignored; the current one chains to its
        // NextEditAction, or else to a new SelectAction.
        if (state == _currentAction)
        {
            if (state.NextEditAction is not null)
            {
                CurrentAction = state.NextEditAction;
            }
            else
            {
                CurrentAction = new SelectAction(this);
            }
        }
    }

    #endregion Action
}
