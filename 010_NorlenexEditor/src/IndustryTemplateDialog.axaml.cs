/*
 * Shows the industry template window and keeps a "scroll to top" panel in step with how far its
 * item list is scrolled. The constructor builds the layout, binds the window to the shared view
 * model and asks that model to reload each time the window opens. Once the list loads, its
 * template is applied and the inner ScrollViewer is found and cached. Its load and scroll events
 * then show the panel whenever the list is not at the top, and the panel's button scrolls back
 * there.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using norlenex.Util;
using norlenex.Editor.ViewModels;
using norlenex.Editor.Controls;
using System;
using System.Linq;

namespace norlenex.Editor;

public partial class IndustryTemplateDialog : SimpleWindow
{
    private ScrollViewer _itemsScrollViewer = null!;

    public IndustryTemplateDialog()
    {
        // The layout is built in code (IndustryTemplateDialog.Layout).
        BuildLayout();

        // Removing the handler before adding it leaves exactly one subscription.
        itemsContainer.Loaded -= ItemsContainer_Loaded;
        itemsContainer.Loaded += ItemsContainer_Loaded;

        //初始化后添加事件,便于更新行业模板内容
        this.DataContext = IndustryTemplatDialogViewModel.Instance;

        this.Opened -= IndustryTemplateDialog_Opened;
        this.Opened += IndustryTemplateDialog_Opened;
    }
    private void IndustryTemplateDialog_Opened(object? sender, EventArgs e)
    {
        // The null-conditional skips the reload when no shared instance exists.
        IndustryTemplatDialogViewModel.Instance?.ReloadOnOpen();
    }

    public ScrollViewer ItemsScrollViewer
    {
        get
        {
            try
            {
                // The result is cached only once a ScrollViewer is found, so a null result before
                // the template exists leads to a fresh search on the next read.
                if (_itemsScrollViewer == null)
                {
                    _itemsScrollViewer = itemsContainer.GetTemplateChildren().OfType<ScrollViewer>().FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
                // On failure the property yields null without caching it, so callers must check
                // for null.
                return null!;
            }
            return _itemsScrollViewer;
        }
    }

    private void ItemsContainer_Loaded(object? sender, RoutedEventArgs e)
    {
        // The list is hidden until the first results arrive, and a hidden list has no template yet.
        itemsContainer.ApplyTemplate();
        if (ItemsScrollViewer != null)
        {
            // Unsubscribing first keeps one subscription per handler if the list's Loaded event
            // fires more than once.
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
                // Only an offset of exactly 0 hides the panel; an Offset.Y of 0.5 still shows it.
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
        catch (Exception ex)
        {
            Log.Error($"Error:{ex}");
        }
    }

    private void ScrollItemsThumbToTop(ScrollViewer targetScrollViewer)
    {
        try
        {
            //滚动到偏移0点
            if (targetScrollViewer != null)
            {
                targetScrollViewer.ScrollToHome();
            }
        }
        catch (Exception ex)
        {
            Log.Error($"Error:{ex}");
        }
    }

    private void itemsContainerScrollViewer_Loaded(object? sender, RoutedEventArgs? e)
    {
        // Checks the offset as soon as the viewer loads, so the panel is right before any
        // scrolling.
        UpdateItemsScrollToTopPanelVisibility(sender as ScrollViewer);
    }

    private void itemsContainerScrollViewer_ScrollChanged(object? sender, ScrollChangedEventArgs e)
    {
        UpdateItemsScrollToTopPanelVisibility(sender as ScrollViewer);
    }
    private void itemsScrollToTopButton_Click(object? sender, RoutedEventArgs? e)
    {
        try
        {
            // Uses the cached property, because the sender here is the button, not the scroll
            // viewer.
            ScrollItemsThumbToTop(this.ItemsScrollViewer);
        }
        catch (Exception ex)
        {
            Log.Error($"Error:{ex}");
        }
    }
}
