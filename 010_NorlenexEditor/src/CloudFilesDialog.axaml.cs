/*
 * Shows a dialog bound to the shared cloud-files view model and manages a scroll-to-top panel for
 * its item list. Once the item container loads, the dialog finds and caches the ScrollViewer
 * inside it and listens to that viewer's scroll and load events. Each of these events sets the
 * panel's visibility from the vertical offset, and the panel's button scrolls the cached viewer
 * back to the top.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Controls.Presenters;
using Avalonia.VisualTree;

namespace norlenex.Editor;

public partial class CloudFilesDialog : Controls.SimpleWindow {
    public CloudFilesDialog() {
        InitializeComponent();

        // Removing the handler before adding it leaves exactly one subscription, even if this code
        // runs more than once.
        itemsContainer.Loaded -= ItemsContainer_Loaded;
        itemsContainer.Loaded += ItemsContainer_Loaded;

        // The dialog uses the view model's static Instance rather than creating its own.
        DataContext = ViewModels.Options.CloudFilesViewModel.Instance;

        Opened -= CloudFilesDialog_Opened;
        Opened += CloudFilesDialog_Opened;
    }

    private void CloudFilesDialog_Opened(object? sender, System.EventArgs e) {
        // The null-conditional call skips the notification when no instance exists.
        ViewModels.Options.CloudFilesViewModel.Instance?.OnViewAttached();
    }

    private ScrollViewer? _itemsScrollViewer;

    public ScrollViewer? ItemsScrollViewer {
        get {
            try {
                // If no ScrollViewer is found, the cache stays null, so the next access searches
                // the visual tree again.
                if (_itemsScrollViewer == null) {
                    _itemsScrollViewer = itemsContainer.FindDescendantOfType<ScrollViewer>();
                }
                return _itemsScrollViewer;
            } catch (System.Exception ex) {
                Util.Log.Error($"Error:{ex}");
                return null;
            }
        }
    }

    private void ItemsContainer_Loaded(object? sender, Avalonia.Interactivity.RoutedEventArgs e) {
        // Bind ScrollViewer events
        if (ItemsScrollViewer != null) {
            ItemsScrollViewer.ScrollChanged -= itemsContainerScrollViewer_ScrollChanged;
            ItemsScrollViewer.ScrollChanged += itemsContainerScrollViewer_ScrollChanged;
            ItemsScrollViewer.Loaded -= itemsContainerScrollViewer_Loaded;
            ItemsScrollViewer.Loaded += itemsContainerScrollViewer_Loaded;
        }
    }

    // Update scroll-to-top button visibility
    private void UpdateItemsScrollToTopPanelVisibility(ScrollViewer? targetScrollViewer) {
        try {
            if (targetScrollViewer != null) {
                // The panel is hidden only at an offset of exactly 0, and any downward scroll,
                // such as Y = 0.5, shows it. A null viewer leaves the panel's visibility
                // unchanged.
                if (targetScrollViewer.Offset.Y == 0) {
                    itemsScrollToTopPanel.IsVisible = false;
                } else {
                    itemsScrollToTopPanel.IsVisible = true;
                }
            }
        } catch (System.Exception ex) {
            Util.Log.Error($"Error:{ex}");
        }
    }

    // Scroll list to top
    private void ScrollItemsThumbToTop(ScrollViewer? targetScrollViewer) {
        try {
            // A null viewer makes this call do nothing.
            targetScrollViewer?.ScrollToHome();
        } catch (System.Exception ex) {
            Util.Log.Error($"Error:{ex}");
        }
    }

    private void itemsContainerScrollViewer_Loaded(object? sender, Avalonia.Interactivity.RoutedEventArgs e) {
        UpdateItemsScrollToTopPanelVisibility(sender as ScrollViewer);
    }

    private void itemsContainerScrollViewer_ScrollChanged(object? sender, Avalonia.Controls.ScrollChangedEventArgs e) {
        UpdateItemsScrollToTopPanelVisibility(sender as ScrollViewer);
    }

    private void itemsScrollToTopButton_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e) {
        try {
            ScrollItemsThumbToTop(this.ItemsScrollViewer);
        } catch (System.Exception ex) {
            Util.Log.Error($"Error:{ex}");
        }
    }
}
