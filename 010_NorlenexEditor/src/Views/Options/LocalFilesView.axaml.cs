/*
 * Shows a scroll-to-top panel only while the item list is scrolled away from its top, and scrolls
 * the list back when the button is clicked. When the items container loads, the view finds the
 * ScrollViewer inside it, caches it, and subscribes to its ScrollChanged and Loaded events. Both
 * handlers recompute the panel's visibility from the viewer's vertical offset. The button click
 * scrolls that same cached viewer to its start. Exceptions in these steps are logged rather than
 * rethrown.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using norlenex.Util;
using System;

namespace norlenex.Editor.Views.Options;

/// <summary>
/// 本地文件列表视图页面
/// </summary>
public partial class LocalFilesView : UserControl
{
    /// <summary>
    /// 构造函数
    /// </summary>
    public LocalFilesView()
    {
        InitializeComponent();

        itemsContainer.Loaded -= ItemsContainer_Loaded;
        itemsContainer.Loaded += ItemsContainer_Loaded;
    }

    /// <summary>
    /// 获得 列表容器 滚动查看器
    /// </summary>
    public ScrollViewer? ItemsScrollViewer
    {
        get
        {
            try
            {
                // The ??= stores a result only while the cache is null, so if the template has not
                // yet produced a ScrollViewer, nothing is cached and a later access searches
                // again.
                _itemsScrollViewer ??= itemsContainer.FindDescendantOfType<ScrollViewer>();
                return _itemsScrollViewer;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
                return null;
            }
        }
    }

    /// <summary>
    /// 模板列表容器载入完成，更新控件的可见性
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ItemsContainer_Loaded(object? sender, RoutedEventArgs e)
    {
        if (ItemsScrollViewer is not null)
        {
            // Loaded can fire again when the view is re-attached to the visual tree; removing each
            // handler before adding it keeps it subscribed once.
            ItemsScrollViewer.ScrollChanged -= itemsContainerScrollViewer_ScrollChanged;
            ItemsScrollViewer.ScrollChanged += itemsContainerScrollViewer_ScrollChanged;
            ItemsScrollViewer.Loaded -= itemsContainerScrollViewer_Loaded;
            ItemsScrollViewer.Loaded += itemsContainerScrollViewer_Loaded;
        }
    }

    /// <summary>
    /// 更新控件的可见性
    /// </summary>
    /// <param name="targetScrollViewer"></param>
    private void UpdateItemsScrollToTopPanelVisibility(ScrollViewer? targetScrollViewer)
    {
        try
        {
            if (targetScrollViewer is not null)
            {
                // Only an offset of exactly 0 hides the panel; any other offset, such as 0.5,
                // shows it.
                if (targetScrollViewer.Offset.Y is 0)
                {
                    itemsScrollToTopPanel.IsVisible = false;
                }
                else
                {
                    itemsScrollToTopPanel.IsVisible = true;
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error($"Error:{ex}");
        }
    }

    /// <summary>
    /// 滚动查查看器滚动到最顶部
    /// </summary>
    /// <param name="targetScrollViewer"></param>
    private static void ScrollItemsThumbToTop(ScrollViewer? targetScrollViewer)
    {
        try
        {
            // A null viewer is skipped, so the click does nothing before the viewer has been
            // found.
            targetScrollViewer?.ScrollToHome();
        }
        catch (Exception ex)
        {
            Log.Error($"Error:{ex}");
        }
    }

    /// <summary>
    /// 列表滚动查看器载入完毕事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void itemsContainerScrollViewer_Loaded(object? sender, RoutedEventArgs e)
    {
        UpdateItemsScrollToTopPanelVisibility(sender as ScrollViewer);
    }

    /// <summary>
    /// 列表滚动查看器滚动偏移量变化事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void itemsContainerScrollViewer_ScrollChanged(object? sender, ScrollChangedEventArgs e)
    {
        UpdateItemsScrollToTopPanelVisibility(sender as ScrollViewer);
    }

    /// <summary>
    /// 一键到顶按钮点击事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void itemsScrollToTopButton_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            ScrollItemsThumbToTop(ItemsScrollViewer);
        }
        catch (Exception ex)
        {
            Log.Error($"Error:{ex}");
        }
    }


    /// <summary>
    /// Cached list viewer, filled lazily by ItemsScrollViewer and shared by the load, scroll and
    /// click handlers.
    /// </summary>
    private ScrollViewer? _itemsScrollViewer;
}
