/*
 * Shows the recent-documents list, where each row has a "more" button with a flyout menu. It also
 * handles two behaviours: closing those flyouts when the user clicks somewhere else, and showing a
 * scroll-to-top panel while the list is scrolled down. When the view loads, it registers a
 * tunnelling pointer-pressed handler on its top-level window and removes it again on unload. Every
 * press anywhere in that window therefore passes through OnRootPointerPressed, which walks up the
 * visual tree from the press source to decide which flyouts to hide. The list's ScrollViewer is
 * looked up lazily inside itemsContainer and cached, and its Loaded and ScrollChanged events drive
 * the panel's visibility.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;
using norlenex.Util;
using System;
using System.Linq;

namespace norlenex.Editor.Views.Options
{
    /// <summary>
    /// 最近访问的文档模块中最近访问的文档文件的视图界面控件
    /// </summary>
    public partial class RecentFilesView : UserControl
    {
        /// <summary>
        /// 当前界面所挂载的顶级窗口，用来监听“点击其他地方关闭浮层”。
        /// </summary>
        private TopLevel _hostTopLevel;

        /// <summary>
        /// 最近访问的文档文件视图列表的滚动视图器
        /// </summary>
        private ScrollViewer _itemsScrollViewer;

        /// <summary>
        /// 文档文件最近访问的视图列表界面控件
        /// </summary>
        public ScrollViewer ItemsScrollViewer
        {
            // The first read searches itemsContainer's visual descendants and caches the result.
            // If nothing is found yet, the field stays null, so the next read searches again.
            get
            {
                try
                {
                    if (_itemsScrollViewer == null)
                    {
                        _itemsScrollViewer = this.itemsContainer.FindDescendantOfType<ScrollViewer>();
                    }
                    return _itemsScrollViewer;
                }
                catch (Exception ex)
                {
                    // On failure the getter logs and returns null, so every caller has to handle a
                    // null viewer.
                    Log.Error($"Error:{ex}");
                    return null;
                }
            }
        }

        /// <summary>
        /// 最近访问的文件文档视图控件构造函数
        /// </summary>
        public RecentFilesView()
        {
            InitializeComponent();

            // Loaded and Unloaded tie the window-level pointer handler to the time this view is
            // attached.
            this.Loaded += RecentFilesView_Loaded;
            this.Unloaded += RecentFilesView_Unloaded;
            // Removing before adding keeps ItemsContainer_Loaded subscribed at most once.
            this.itemsContainer.Loaded -= ItemsContainer_Loaded;
            this.itemsContainer.Loaded += ItemsContainer_Loaded;
        }

        /// <summary>
        /// 最近访问的文件列表控件加载事件
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">路由事件</param>
        private void ItemsContainer_Loaded(object sender, RoutedEventArgs e)
        {
            // The ScrollViewer only exists once the list's visuals are built, which is why the
            // hookup waits for the list's Loaded. Each -=/+= pair keeps its handler attached only
            // once if the list loads more than once.
            if (this.ItemsScrollViewer != null)
            {
                this.ItemsScrollViewer.ScrollChanged -= itemsContainerScrollViewer_ScrollChanged;
                this.ItemsScrollViewer.ScrollChanged += itemsContainerScrollViewer_ScrollChanged;

                this.ItemsScrollViewer.Loaded -= itemsContainerScrollViewer_Loaded;
                this.ItemsScrollViewer.Loaded += itemsContainerScrollViewer_Loaded;
            }
        }

        /// <summary>
        /// 最近访问的文件文档控件加载事件
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">路由事件</param>
        private void RecentFilesView_Loaded(object sender, RoutedEventArgs e)
        {
            // 保底:防止上一个实例没卸载干净造成的重复挂载
            DetachHostTopLevel();
            // Tunnel routing lets the window see the press before the clicked control gets it.
            _hostTopLevel = TopLevel.GetTopLevel(this);
            _hostTopLevel?.AddHandler(InputElement.PointerPressedEvent, OnRootPointerPressed, RoutingStrategies.Tunnel);
        }

        /// <summary>
        /// 最近访问的文件文档控件卸载事件
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">路由事件</param>
        private void RecentFilesView_Unloaded(object sender, RoutedEventArgs e)
        {
            DetachHostTopLevel();
        }

        /// <summary>
        /// 最近访问的文件文档视图卸载之前先解除绑定操作
        /// </summary>
        private void DetachHostTopLevel()
        {
            if (_hostTopLevel != null)
            {
                // Clearing the field makes repeated calls harmless, which matters because Loaded
                // calls this method before attaching.
                _hostTopLevel.RemoveHandler(InputElement.PointerPressedEvent, OnRootPointerPressed);
                _hostTopLevel = null;
            }
        }

        /// <summary>
        /// 根节点的顶级窗口的指针按下事件
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">路由事件</param>
        private void OnRootPointerPressed(object sender, PointerPressedEventArgs e)
        {
            try
            {
                // A press whose source is not a Visual cannot be walked up the visual tree, so it
                // is ignored.
                if (e.Source is not Visual source)
                {
                    return;
                }
                // 限定作用域：本界面内只有 RecentFilesView 自己的 Flyout 会被关闭；
                // 其它页面里的 Flyout 不受影响，也无需在这里做范围保护。
                if (IsUnderFlyoutPresenter(source))
                {
                    // 点击对象源在Flyout浮层本身，保持浮窗可见
                    return;
                }

                // Clicking a row's more button finds that button, so every other more flyout is
                // hidden while that one is left alone. Clicking empty space finds null, so all of
                // them are hidden.
                var clickedMenuButton = FindAncestorMoreButton(source);
                CloseAllMoreFlyouts(clickedMenuButton);
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// 监听Flyout浮层打开时，再进行数据上下文联动
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">系统事件</param>
        private void MoreFlyout_Opening(object sender, EventArgs e)
        {
            try
            {
                // Target is the control the flyout was shown from. Copying its DataContext onto
                // the flyout content lets the menu items bind to that row's item, and
                // MoreMenuItem_Click relies on this to find the row again.
                if (sender is not Flyout flyout || flyout.Target is not Control anchor || flyout.Content is not StyledElement content)
                {
                    return;
                }
                content.DataContext = anchor.DataContext;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// 关闭最近访问的文件文档视图的更多多有菜单按钮
        /// </summary>
        /// <param name="except">排除的菜单按钮</param>
        private void CloseAllMoreFlyouts(Button except = null)
        {
            if (this.itemsContainer == null)
            {
                return;
            }

            // Only buttons currently present in the list's visual tree are found and hidden.
            var buttons = this.itemsContainer.GetVisualDescendants()
                .OfType<Button>()
                .Where(IsMoreButton);

            foreach (var button in buttons)
            {
                // The excepted button is skipped so that its own flyout is not forced closed by
                // the same press.
                if (!ReferenceEquals(button, except))
                {
                    button.Flyout?.Hide();
                }
            }
        }

        /// <summary>
        /// 判断菜单按钮是不是“更多”菜单按钮
        /// </summary>
        /// <param name="button">菜单按钮</param>
        /// <returns></returns>
        private static bool IsMoreButton(Button button)
        {
            // A button counts as a "more" button if its Name is "tb" or its Tag equals the string
            // "RecentFilesMore". Equals compares by value, so a Tag holding that string matches.
            return button.Name == "tb" ||
                   Equals(button.Tag, "RecentFilesMore");
        }

        /// <summary>
        /// 判断源对象是否位于Flyout的浮层内
        /// </summary>
        /// <param name="source">视图对象源</param>
        /// <returns></returns>
        private static bool IsUnderFlyoutPresenter(Visual source)
        {
            // 用 Flyout 内容里的独有可视化元素类型判断，
            // 绕开官方用 internal 类型（FlyoutDismissOverlay）做的判断
            for (Visual current = source; current != null; current = current.GetVisualParent())
            {
                // Any FlyoutPresenter ancestor returns true. A press inside any flyout's content
                // therefore leaves the flyouts open.
                if (current is FlyoutPresenter)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 从最近访问的文件文档视图的界面控件中，按可视化树向上查找“更多”按钮（菜单按钮）
        /// </summary>
        /// <param name="source">视图对象源</param>
        /// <returns></returns>
        private static Button FindAncestorMoreButton(Visual source)
        {
            for (Visual current = source; current != null; current = current.GetVisualParent())
            {
                // The nearest matching ancestor is returned. If the walk reaches the root without
                // a match, the result is null.
                if (current is Button button && IsMoreButton(button))
                {
                    return button;
                }
            }
            return null;
        }

        /// <summary>
        /// 要决定“向上箭头图标按钮”按钮是否要显示，则每次滚动时都要判断
        /// </summary>
        /// <param name="targetScrollViewer">目标的滚动容器视图界面控件</param>
        private void UpdateItemsScrollToTopPanelVisibility(ScrollViewer targetScrollViewer)
        {
            try
            {
                if (targetScrollViewer == null)
                {
                    return;
                }

                // Only an offset of exactly 0 hides the panel. Any downward scroll, even 0.5,
                // shows it.
                if (targetScrollViewer.Offset.Y == 0)
                {
                    this.itemsScrollToTopPanel.IsVisible = false;
                }
                else
                {
                    this.itemsScrollToTopPanel.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// 滚动规则为，鼠标点击向上箭头按钮，即可回到文档文件最近访问的列表顶部
        /// </summary>
        /// <param name="targetScrollViewer">目标的滚动容器视图界面控件</param>
        private void ScrollItemsThumbToTop(ScrollViewer targetScrollViewer)
        {
            try
            {
                if (targetScrollViewer == null)
                {
                    return;
                }

                // ScrollToHome moves the offset back to the top. That raises ScrollChanged, which
                // hides the panel again.
                targetScrollViewer.ScrollToHome();
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// 目标的滚动容器视图界面控件的加载事件
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">路由事件</param>
        private void itemsContainerScrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // Running the same check on Loaded sets the panel's visibility before any scrolling
            // happens.
            UpdateItemsScrollToTopPanelVisibility(sender as ScrollViewer);
        }

        /// <summary>
        /// 目标的滚动容器视图界面控件的滚动视图变化事件
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">滚动变化事件</param>
        private void itemsContainerScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The sender is the ScrollViewer whose offset changed. A sender of another type
            // becomes null and is ignored.
            UpdateItemsScrollToTopPanelVisibility(sender as ScrollViewer);
        }

        /// <summary>
        /// 鼠标左键单击，保证达到滚动至最近访问的文档文件列表顶部的效果
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">路由事件</param>
        private void itemsScrollToTopButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This uses the cached viewer; if it was never found, the call does nothing.
                ScrollItemsThumbToTop(this.ItemsScrollViewer);
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// 打开最近访问的文档文件列表项的“更多”按钮菜单按钮菜单项的鼠标左键单击事件
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">路由事件</param>
        private void MoreMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 先捕获要关闭的 Flyout，别让后续点击事件干扰我们
                Button moreButton = null;
                // The menu item's DataContext is the row item copied in MoreFlyout_Opening.
                // ContainerFromItem maps it back to the row container, and that row's more button
                // is then searched for. If the container or button is not found, moreButton stays
                // null and the fallback below closes every more flyout.
                if (sender is Control control && control.DataContext is { } item && itemsContainer != null)
                {
                    var itemContainer = itemsContainer.ContainerFromItem(item);
                    moreButton = itemContainer?.GetVisualDescendants().OfType<Button>().FirstOrDefault(IsMoreButton);
                }

                // 延后到当前输入事件派发完之后再关，避免和即将处理的 PointerPressed 竞态
                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                {
                    // Posting at Input priority makes the hide run after the current input event
                    // finishes dispatching, rather than inside it.
                    if (moreButton != null)
                    {
                        moreButton.Flyout?.Hide();
                    }
                    else
                    {
                        // 兜底：没找到目标按钮，就关掉所有“更多”的 Flyout
                        CloseAllMoreFlyouts();
                    }
                }, Avalonia.Threading.DispatcherPriority.Input);
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }
    }
}
