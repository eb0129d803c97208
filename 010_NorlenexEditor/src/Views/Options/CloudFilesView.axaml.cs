/*
 * Shows a scroll-to-top panel only while the item list is scrolled down, and scrolls the list back
 * to the top when its button is clicked. The constructor hooks the container's Loaded event. Once
 * the container is loaded, the handler finds the ScrollViewer inside it and subscribes to that
 * viewer's ScrollChanged and Loaded events. Both events recompute the panel's visibility from the
 * current vertical offset, and exceptions are logged rather than rethrown.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;
using System;

namespace norlenex.Editor.Views.Options
{
    public partial class CloudFilesView : UserControl
    {
        /// <summary>
        /// Filled lazily by ItemsScrollViewer; stays null until the lookup finds a viewer.
        /// </summary>
        private ScrollViewer _itemsScrollViewer;

        public ScrollViewer ItemsScrollViewer
        {
            get
            {
                try
                {
                    if (_itemsScrollViewer == null)
                    {
                        // The ScrollViewer exists only once the container's template is in the
                        // visual tree, so the first successful lookup happens from Loaded; a null
                        // result is retried on the next access.
                        _itemsScrollViewer = itemsContainer.FindDescendantOfType<ScrollViewer>();
                    }

                    return _itemsScrollViewer;
                }
                catch (Exception ex)
                {
                    norlenex.Util.Log.Error($"Error:{ex}");
                    return null;
                }
            }
        }

        public CloudFilesView()
        {
            InitializeComponent();
            // Detaching before attaching keeps at most one subscription of this handler.
            this.itemsContainer.Loaded -= ItemsContainer_Loaded;
            this.itemsContainer.Loaded += ItemsContainer_Loaded;
        }

        private void ItemsContainer_Loaded(object? sender, RoutedEventArgs e)
        {
            if (ItemsScrollViewer != null)
            {
                // Same detach-then-attach pattern, so repeated Loaded events do not stack
                // duplicate handlers.
                ItemsScrollViewer.ScrollChanged -= itemsContainerScrollViewer_ScrollChanged;
                ItemsScrollViewer.ScrollChanged += itemsContainerScrollViewer_ScrollChanged;
                ItemsScrollViewer.Loaded -= itemsContainerScrollViewer_Loaded;
                ItemsScrollViewer.Loaded += itemsContainerScrollViewer_Loaded;
            }
        }

        private void UpdateItemsScrollToTopPanelVisibility(ScrollViewer? targetScrollViewer)
        {
            try
            {
                if (targetScrollViewer != null)
                {
                    // Exact comparison: an offset of 0.5 still shows the panel, and only the very
                    // top hides it.
                    if (targetScrollViewer.Offset.Y == 0.0)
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
                norlenex.Util.Log.Error($"Error:{ex}");
            }
        }

        private void ScrollItemsThumbToTop(ScrollViewer? targetScrollViewer)
        {
            try
            {
                // The resulting offset change raises ScrollChanged, which hides the panel once the
                // offset is zero.
                targetScrollViewer?.ScrollToHome();
            }
            catch (Exception ex)
            {
                norlenex.Util.Log.Error($"Error:{ex}");
            }
        }

        private void itemsContainerScrollViewer_Loaded(object? sender, RoutedEventArgs e)
        {
            // A sender that is not a ScrollViewer becomes null, and the update then does nothing.
            UpdateItemsScrollToTopPanelVisibility(sender as ScrollViewer);
        }

        private void itemsContainerScrollViewer_ScrollChanged(object? sender, ScrollChangedEventArgs e)
        {
            UpdateItemsScrollToTopPanelVisibility(sender as ScrollViewer);
        }

        private void itemsScrollToTopButton_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                ScrollItemsThumbToTop(this.ItemsScrollViewer);
            }
            catch (Exception ex)
            {
                norlenex.Util.Log.Error($"Error:{ex}");
            }
        }
    }
}
