/*
 * Keeps a row of tab items inside the width of a target ItemsControl and lists the items that do
 * not fit in a drop-down popup. Each LayoutUpdated of the target posts one UpdateOverflowLayout
 * pass, which measures the children, hides those that do not fit, and syncs their view models into
 * TabItemViewModelList for the popup. The popup's light dismiss is turned off and replaced by a
 * tunnelling pointer-press handler on the host TopLevel, which closes the popup on presses outside
 * it. Tapping a listed item runs ShowLabelCommand for that view model and then closes the popup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using norlenex.Util;
namespace norlenex.Editor.Controls
{
  public class SimTabItemDropDownButton : Norlenex.Document.Views.Controls.EasyColorButton
  {
    private Popup _labelsPopup;
    /// <summary>
    /// Set by Popup_Closed and read by the click handler to ignore a click that comes within 150 ms
    /// of a close.
    /// </summary>
    private DateTime? _popupLastCloseTime;

    // 记录上一次高亮的 VM，窗口无变化时用于保持状态
    private object _lastHighlightedVm;

    // 外部点击关闭所需的宿主 TopLevel 事件句柄
    private TopLevel _hostTopLevel;

    /// <summary>
    /// Guards against adding the TopLevel pointer handler twice, since attachment is tried on
    /// template apply, on visual-tree attach and on every popup open.
    /// </summary>
    private bool _lightDismissHandlerAttached;

    // 防止重复调度整理布局
    private bool _overflowLayoutScheduled;
    /// <summary>
    /// The registered default is one collection shared by every instance, so the constructor gives
    /// each control its own collection.
    /// </summary>
    public static readonly StyledProperty<ObservableCollection<object>> TabItemViewModelListProperty =
        AvaloniaProperty.Register<SimTabItemDropDownButton, ObservableCollection<object>>(
            nameof(TabItemViewModelList), 
            defaultValue: new ObservableCollection<object>());

    public ObservableCollection<object> TabItemViewModelList
    {
      get => GetValue(TabItemViewModelListProperty);
      set => SetValue(TabItemViewModelListProperty, value);
    }

    public static readonly StyledProperty<ItemsControl> TargetItemsControlProperty =
      AvaloniaProperty.Register<SimTabItemDropDownButton, ItemsControl>(nameof(TargetItemsControl));

    public ItemsControl TargetItemsControl
    {
      get => GetValue(TargetItemsControlProperty);
      // SetCurrentValue changes the value without removing any binding on the property.
      set => SetCurrentValue(TargetItemsControlProperty, value);
    }
    /// <summary>
    /// Last known occupied width per item DataContext, so items hidden by an earlier pass can still
    /// be measured; entries are only added or overwritten.
    /// </summary>
    private readonly Dictionary<object, double> _itemWidthCache = new();
    public SimTabItemDropDownButton()
    {
      // Stays hidden until a layout pass finds at least one item that does not fit.
      IsVisible = false;
      SetCurrentValue(TabItemViewModelListProperty, new ObservableCollection<object>());
      Click += TabItemDropDownButton_Click;
      AttachedToVisualTree += OnAttachedToVisualTree;
      DetachedFromVisualTree += OnDetachedFromVisualTree;
    }

    static SimTabItemDropDownButton()
    {
      TargetItemsControlProperty.Changed.AddClassHandler<SimTabItemDropDownButton>((s, e) => s.OnTargetItemsControlChanged(e));
    }

    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
      base.OnApplyTemplate(e);

      // Unhooks the previous popup before the template is searched again, so reapplying a template
      // does not leave duplicate Opened and Closed handlers.
      if (_labelsPopup != null)
      {
        _labelsPopup.Opened -= LabelsPopup_Opened;
        _labelsPopup.Closed -= Popup_Closed;
      }

      _labelsPopup = e.NameScope.Find<Popup>("labelsPopup");
      if (_labelsPopup != null)
      {
        _labelsPopup.PlacementTarget = this;
        // 最小化样式：自定义外部点击判定，避免 overlay 损坏
        _labelsPopup.IsLightDismissEnabled = false;
        _labelsPopup.Opened += LabelsPopup_Opened;
        _labelsPopup.Closed += Popup_Closed;
      }

      var listBox = e.NameScope.Find<ListBox>("labelItems");
      if (listBox != null)
      {
        // Tapped is handled on the ListBox itself; handled taps are skipped.
        listBox.AddHandler(InputElement.TappedEvent, OnLabelItemsTapped,
            RoutingStrategies.Bubble, handledEventsToo: false);
      }

      AttachLightDismissHandler();
    }

    private void OnLabelItemsTapped(object sender, TappedEventArgs e)
    {
      if (e.Source is not Visual src) return;

      // 向上找到命中的重影按钮 VM，再手动执行命令
      var item = src as ListBoxItem ?? src.FindAncestorOfType<ListBoxItem>(includeSelf: false);
      if (item?.DataContext is not norlenex.Editor.ViewModels.ITabItemViewModel vm) return;

      if (norlenex.Editor.ViewModels.AppViewModel.ShowLabelCommand.CanExecute(vm))
        norlenex.Editor.ViewModels.AppViewModel.ShowLabelCommand.Execute(vm);

      ClosePopup();
      e.Handled = true;
    }

    private void OnAttachedToVisualTree(object sender, VisualTreeAttachmentEventArgs e)
    {
      AttachLightDismissHandler();
    }

    private void OnDetachedFromVisualTree(object sender, VisualTreeAttachmentEventArgs e)
    {
      DetachLightDismissHandler();
      ClosePopup();
    }

    private void AttachLightDismissHandler()
    {
      var topLevel = TopLevel.GetTopLevel(this);
      // Returns early when not yet in a tree, or when this TopLevel is already hooked; a different
      // TopLevel first unhooks the old one.
      if (topLevel == null || (ReferenceEquals(_hostTopLevel, topLevel) && _lightDismissHandlerAttached))
        return;

      DetachLightDismissHandler();
      _hostTopLevel = topLevel;
      // Tunnel routing sees the press on its way down, before the element under the pointer
      // handles it.
      _hostTopLevel.AddHandler(InputElement.PointerPressedEvent, HostTopLevel_PointerPressed,
          RoutingStrategies.Tunnel, handledEventsToo: false);
      _lightDismissHandlerAttached = true;
    }

    private void DetachLightDismissHandler()
    {
      if (_hostTopLevel != null && _lightDismissHandlerAttached)
      {
        _hostTopLevel.RemoveHandler(InputElement.PointerPressedEvent, HostTopLevel_PointerPressed);
      }
      // Cleared even when nothing was hooked, so the next attach always starts from a clean state.
      _hostTopLevel = null;
      _lightDismissHandlerAttached = false;
    }

    private void HostTopLevel_PointerPressed(object sender, PointerPressedEventArgs e)
    {
      if (_labelsPopup?.IsOpen != true) 
        return;
      if (e.Source is not Visual source) 
        return;
      // Presses on this button are left to the Click toggle; closing here as well would fight that
      // toggle.
      if (IsVisualDescendantOf(source, this)) 
        return;

      var childView = _labelsPopup.Child;
      if (childView != null && IsVisualDescendantOf(source, childView)) 
        return;

      // The popup content can live under its own visual root, so a press anywhere in that root
      // also counts as inside.
      var popupTopLevel = _labelsPopup.Child?.GetVisualRoot();
      if (popupTopLevel != null && source.GetVisualRoot() == popupTopLevel) 
        return;
      ClosePopup();
    }

    private static bool IsVisualDescendantOf(Visual source, Visual ancestor)
    {
      for (Visual v = source; v != null; v = v.GetVisualParent())
      {
        if (ReferenceEquals(v, ancestor)) 
          return true;
      }
      return false;
    }

    private void LabelsPopup_Opened(object sender, EventArgs e)
    {
      AttachLightDismissHandler();
    }

    private void TabItemDropDownButton_Click(object sender, RoutedEventArgs e)
    {
      if (_labelsPopup == null) return;
      // Example: the popup closes at t and a click comes at t + 100 ms; 100 < 150, so the click is
      // ignored and the popup stays closed.
      if (_popupLastCloseTime.HasValue && 
        (DateTime.Now - _popupLastCloseTime.Value).TotalMilliseconds < 150) return;
      _labelsPopup.IsOpen = !_labelsPopup.IsOpen;
    }

    private void ClosePopup()
    {
      if (_labelsPopup != null && _labelsPopup.IsOpen)
        _labelsPopup.IsOpen = false;
    }

    private void Popup_Closed(object sender, EventArgs e)
    {
      _popupLastCloseTime = DateTime.Now;
    }

    protected virtual void OnTargetItemsControlChanged(AvaloniaPropertyChangedEventArgs args)
    {
      if (args.OldValue is ItemsControl oldItemControl)
        oldItemControl.LayoutUpdated -= TargetItemsControl_LayoutUpdated;

      if (args.NewValue is ItemsControl newItemControl)
      {
        // Removing before adding keeps exactly one subscription even if the same control is
        // assigned again.
        newItemControl.LayoutUpdated -= TargetItemsControl_LayoutUpdated;
        newItemControl.LayoutUpdated += TargetItemsControl_LayoutUpdated;
      }
    }

    // 获取控件实际占用宽度：不可见时为 0；可见时用 Bounds，
    // Bounds 未就绪时回退到 <c>DesiredSize</c>，再回退到显式设置的 Width
    private static double GetOccupiedWidth(Control control)
    {
      // Example: a visible control with Bounds width 0, DesiredSize 24 and margins of 2 and 2
      // gives 28.
      if (control == null || !control.IsVisible) return 0;
      double w = control.Bounds.Width;
      if (w <= 0) w = control.DesiredSize.Width;
      if (w <= 0 && !double.IsNaN(control.Width) && control.Width > 0) w = control.Width;
      return w + control.Margin.Left + control.Margin.Right;
    }

    // 便捷获取单元项占用宽度；折叠/布局未完成时用缓存，否则用 <c>DesiredSize</c> 兜底
    private double GetItemOccupiedWidth(Control item)
    {
      // Only a laid-out visible item refreshes the cache; items hidden by an earlier pass fall
      // through to the cached width.
      if (item.IsVisible && item.Bounds.Width > 0)
      {
        var w = item.Bounds.Width + item.Margin.Left + item.Margin.Right;
        if (item.DataContext != null) _itemWidthCache[item.DataContext] = w;
        return w;
      }

      if (item.DataContext != null && _itemWidthCache.TryGetValue(item.DataContext, out var cached) && cached > 0) return cached;

      var desired = item.DesiredSize.Width;
      if (desired > 0) return desired + item.Margin.Left + item.Margin.Right;
      return 120; // 最后兜底，避免除零/无限循环
    }

    private void TargetItemsControl_LayoutUpdated(object sender, EventArgs e)
    {
      // Many LayoutUpdated events before the posted pass runs lead to a single pass.
      if (_overflowLayoutScheduled) return;
      _overflowLayoutScheduled = true;
      Dispatcher.UIThread.Post(UpdateOverflowLayout, DispatcherPriority.Loaded);
    }

    // 两阶段策略：
    // 1）先锁定"当前选中"项：即便塞满也要留在主区，自身宽度用真实值
    // 2）再按顺序扫描其余：能完整放下就留主区；放不下就进溢出列表
    private void UpdateOverflowLayout()
    {
      // Cleared first, so layout changes caused by this pass can schedule a later pass.
      _overflowLayoutScheduled = false;
      try
      {
        TabItemViewModelList ??= new ObservableCollection<object>();
        var source = TargetItemsControl;
        if (source == null) 
        {
          IsVisible = false;
          return;
        }

        if (source is not IGetChilds getChilds) 
        { 
          IsVisible = false; 
          return; 
        }

        var children = getChilds.GetChilds();
        if (children is null || children.Count == 0) 
        { 
          IsVisible = false; 
          TabItemViewModelList.Clear(); 
          return; 
        }

        var availableWidth = source.Bounds.Width;
        // An unmeasured target leaves the current visibility and list unchanged.
        if (availableWidth <= 0 ) 
        {
          return;
        }

        var assistReserved = GetOccupiedWidth(getChilds.AssistElement);
        // 自身宽度未设置时用 30 兜底
        var selfWidth = Width;
        if (double.IsNaN(selfWidth) || selfWidth <= 0) selfWidth = 30;
        var selfReserved = selfWidth + Margin.Left + Margin.Right;

        // 先按完整宽度判断是否需要重影，再单独计算溢出模式下用于可用空间的
        // 重影宽度，避免"剩余不够装下重影按钮"与"可用空间为 0"互相导致流动
        var totalItemsWidth = 0.0;
        foreach (var child in children)
          totalItemsWidth += GetItemOccupiedWidth(child);
        // The 0.5 slack keeps fractional rounding from making a row that just fits look like
        // overflow.
        var collapsePossible = totalItemsWidth + assistReserved > availableWidth + 0.5;

        // The button's width is reserved only when something may overflow. Example: width 500,
        // assist 40, five items of 100, button 30: 540 > 500.5, so 500 − 40 − 30 = 430 is left for
        // tabs.
        var availableForTabs = availableWidth - assistReserved - (collapsePossible ? selfReserved : 0);
        if (availableForTabs < 0) availableForTabs = 0;

        Control selected = null;
        foreach (var item in children)
        {
          if (item.DataContext is norlenex.Editor.ViewModels.ITabItemViewModel vm && vm.IsSelected)
          {
            selected = item;
            break;
          }
        }

        // 只使用 availableForTabs 做放置判定，其中已按需预留重影按钮宽度
        var used = 0.0;
        var placedMain = new HashSet<Control>();
        // The selected item is placed first and keeps its place even if items before it do not
        // fit. An item wider than the whole space goes to overflow.
        if (selected != null)
        {
          var w = GetItemOccupiedWidth(selected);
          if (w <= availableForTabs + 0.5)
          {
            placedMain.Add(selected);
            used += w;
          }
        }

        // 剩余按原顺序扫描：能放下就留在主区，放不下就进溢出；已放置项不再参与
        foreach (var item in children)
        {
          if (placedMain.Contains(item)) continue;

          var w = GetItemOccupiedWidth(item);
          if (used + w <= availableForTabs + 0.5)
          {
            placedMain.Add(item);
            used += w;
          }
        }

        var overflowVms = new List<object>();
        foreach (var item in children)
        {
          var inMain = placedMain.Contains(item);
          // Setting IsVisible here changes layout, which raises LayoutUpdated again and can post
          // another pass.
          item.IsVisible = inMain;
          if (!inMain && item.DataContext != null) 
            overflowVms.Add(item.DataContext);
        }

        // 仅在集合内容变化时才修改 ObservableCollection，减少按钮可见性切换与白框跳动
        for (var i = TabItemViewModelList.Count - 1; i >= 0; i--)
        {
          if (!overflowVms.Contains(TabItemViewModelList[i]))
            TabItemViewModelList.RemoveAt(i);
        }

        foreach (var vm in overflowVms)
        {
          if (!TabItemViewModelList.Contains(vm))
            TabItemViewModelList.Add(vm);
        }

        IsVisible = overflowVms.Count > 0;

        // The assist element's left margin depends on whether this button is shown.
        if (getChilds.AssistElement != null)
          getChilds.AssistElement.Margin = IsVisible
            ? new Thickness(4, 0, 0, 0)
            : new Thickness(26, 0, 0, 0);

        if (selected != null && selected.IsVisible)
        {
          // The highlight is applied only when the selected view model changes, so repeated passes
          // do not reapply it.
          if (!ReferenceEquals(_lastHighlightedVm, selected.DataContext))
          {
            ApplyClickHighlight(selected);
            _lastHighlightedVm = selected.DataContext;
          }
        }
        else if (selected == null || !selected.IsVisible)
        {
          _lastHighlightedVm = null;
        }
      }
      catch (Exception ex)
      {
        // Exceptions are logged and not rethrown, because this runs as a posted dispatcher
        // callback.
        Log.Error($"Error:{ex}");
      }
    }

    private static void ApplyClickHighlight(Control container)
    {
      // The container may itself be the header, or may hold one as its first SimTabItemHeader
      // descendant; without a header nothing changes.
      var header = container as SimTabItemHeader
        ?? container.GetVisualDescendants().OfType<SimTabItemHeader>().FirstOrDefault();
      if (header == null) return;

      if (!(header.IsChecked ?? false))
      {
        header.IsChecked = true;
      }
      // Called even when IsChecked was already true, so the checked appearance is refreshed every
      // time.
      header.RefreshCheckedAppearance();
      // 仅置顶 ZIndex，边框样式交由模板与 :checked 选择器处理
      if (container is ListBoxItem lb)
      {
        lb.ZIndex = 1;
      }
    }
  }
}
