/*
 * Shows a popup of borders and applies or clears a content border on the paragraph being edited.
 * Its view model is fetched again on each open. Wheel events from inner controls are re-raised on
 * the scroll viewer. Clicking an item sets a new ContentBorder built from that item's local path,
 * and the remove button sets null.
 */
using System;
using System.Data.Common;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;
using norlenex.Editor.ViewModels;
using norlenex.Editor.ViewModels.Borders;
using Norlenex.Document.Views;
using Norlenex.Document.Views.Documents;
using Norlenex.Document.Views.Image;
using Button = Avalonia.Controls.Button;
using Window = Avalonia.Controls.Window;
using WindowState = Avalonia.Controls.WindowState;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using CommunityToolkit.Mvvm.Input;


namespace norlenex.Editor.Tools;

public partial class BordersView : Popup
{
    private BordersViewModel _logosViewModel;
    public BordersView()
    {
        InitializeComponent();
        Opened += BordersView_Opened;
        ScrollViewer.PointerWheelChanged += ScrollViewer_PreviewMouseWheel;
    }

    private void ScrollViewer_PreviewMouseWheel(object? sender, PointerWheelEventArgs e)
    {
        // Events already sourced from the ScrollViewer are skipped, so the re-raised event below
        // is not raised again in a loop.
        if (ReferenceEquals(e.Source, ScrollViewer))
            return;
        // The copy keeps the delta, modifiers and timestamp, takes the ScrollViewer as its source,
        // and measures position against the visual root.
        var eventArgs = new PointerWheelEventArgs(ScrollViewer, e.Pointer, (Visual)ScrollViewer.GetVisualRoot(), 
            e.GetPosition((Visual)ScrollViewer.GetVisualRoot()), 
            e.Timestamp, e.Properties, e.KeyModifiers, e.Delta) ;
        ScrollViewer.RaiseEvent(eventArgs);
    }

    private void BordersView_Opened(object? sender, EventArgs e)
    {
        // Fetching on every open rather than once in the constructor keeps the DataContext
        // current.
        _logosViewModel = AppViewModel.Instance.GetBordersViewModel();
        DataContext = _logosViewModel;
    }

    private void RemoveButton_Click(object? sender, RoutedEventArgs e)
    {
        // Nothing happens unless the paragraph being edited is a ParagraphViewModel.
        if (AppViewModel.Instance.EditingParagraph is ParagraphViewModel paragraphViewModel)
        {
            paragraphViewModel.SetContentBorder(null);
        }
    }
    
    // 新建Image和ContetnBorder添加到paragraph
    private void ImageButton_Click(object? sender, RoutedEventArgs e)
    {
        // The clicked item's DataContext holds its BorderViewModel.
        var border = (sender as Avalonia.Controls.Control)?.DataContext as BorderViewModel;
        if (AppViewModel.Instance.EditingParagraph is ParagraphViewModel paragraphViewModel)
        {
            paragraphViewModel.SetContentBorder(
                new ContentBorder()
                {
                    Source = border.LocalPath
                });
        }
    }
}
