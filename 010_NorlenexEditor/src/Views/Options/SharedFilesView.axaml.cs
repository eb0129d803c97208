/*
 * Shows a scroll-to-top panel only while the items list is scrolled away from its top, and scrolls
 * back to the top when the panel's button is clicked. When the items container loads, its first
 * descendant ScrollViewer is found and cached, and handlers are attached to that viewer's scroll
 * and load events. Each of these events rechecks the panel's visibility from the vertical offset.
 * Exceptions are logged rather than rethrown.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Presenters;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using norlenex.Editor.Models;
using norlenex.Editor.ViewModels;
using norlenex.Editor.Views.Options.Controls;
using norlenex.Util;

namespace norlenex.Editor.Views.Options;

public partial class SharedFilesView : UserControl
{
    /// <summary>
    /// Stays null until a ScrollViewer exists in the container's visual tree.
    /// </summary>
    private ScrollViewer _itemsScrollViewer;
    
    public SharedFilesView()
    {
        InitializeComponent();
        
        // 注册Loaded事件
        itemsContainer.Loaded -= ItemsContainer_Loaded;
        // Removing before adding keeps exactly one subscription if this code runs again.
        itemsContainer.Loaded += ItemsContainer_Loaded;
    }

    public ScrollViewer ItemsScrollViewer
    {
        get
        {
            try
            {
                // A null result is stored too, so every access keeps searching until a viewer is
                // found.
                _itemsScrollViewer ??= itemsContainer.FindDescendantOfType<ScrollViewer>();
                return _itemsScrollViewer;
            }
            catch (Exception e)
            {
                Log.Error($"Error:{e}");
                return null;
            }
        }
    }
    
    private void ItemsContainer_Loaded(object sender, RoutedEventArgs e)
    {
        // If no viewer has been found yet, no scroll handlers are attached and the panel is never
        // updated.
        if (ItemsScrollViewer != null)
        {
            // 移除可能存在的事件处理器，再重新添加
            ItemsScrollViewer.ScrollChanged -= itemsContainerScrollViewer_ScrollChanged;
            ItemsScrollViewer.ScrollChanged += itemsContainerScrollViewer_ScrollChanged;
            
            ItemsScrollViewer.Loaded -= itemsContainerScrollViewer_Loaded;
            ItemsScrollViewer.Loaded += itemsContainerScrollViewer_Loaded;
        }
    }

    private void UpdateItemsScrollToTopPanelVisibility(ScrollViewer targetScrollViewer)
    {
        try
        {
            if (targetScrollViewer != null)
            {
                // This is an exact comparison, so any nonzero offset such as 0.5 shows the panel.
                if (targetScrollViewer.Offset.Y == 0)
                {
                    itemsScrollToTopPanel.IsVisible = false;
                }
                else
                {
                    itemsScrollToTopPanel.IsVisible = true;
                }
            }
        }
        catch (Exception e)
        {
            Log.Error($"Error:{e}");
        }
    }

    private void ScrollItemsThumbToTop(ScrollViewer targetScrollViewer)
    {
        try
        {
            // A null viewer makes this a no-op.
            targetScrollViewer?.ScrollToHome();
        }
        catch (Exception e)
        {
            Log.Error($"Error:{e}");
        }
    }

    private void itemsContainerScrollViewer_Loaded(object sender, RoutedEventArgs e)
    {
        // If the sender is not a ScrollViewer, the cast yields null and nothing changes.
        UpdateItemsScrollToTopPanelVisibility(sender as ScrollViewer);
    }
    
    private void itemsContainerScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        UpdateItemsScrollToTopPanelVisibility(sender as ScrollViewer);
    }

    private void itemsScrollToTopButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            ScrollItemsThumbToTop(ItemsScrollViewer);
        }
        catch (Exception exception)
        {
            Log.Error($"Error:{exception}");
        }
    }
}
