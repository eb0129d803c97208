/*
 * A popup that takes its data context from the app-wide symbols view model each time it opens, and
 * closes when an image button is clicked. Light dismiss is off, so clicking outside does not close
 * it. Wheel events on the inner ScrollViewer are copied and raised again on that ScrollViewer,
 * with a flag that keeps the copy from being handled a second time.
 */
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using norlenex.Editor.ViewModels;

namespace norlenex.Editor.Tools;

public partial class SymbolView : Popup
{
    private norlenex.Editor.ViewModels.Symbol.SymbolsViewModel _logosViewModel;
    /// <summary>
    /// True only while a copied wheel event is being dispatched, so the handler skips its own copy
    /// instead of recursing.
    /// </summary>
    private bool _reraisingWheel;
    public SymbolView()
    {
       InitializeComponent();
        IsLightDismissEnabled = false;
        // 添加事件处理程序
        this.Opened += SymbolsView_Opened;
        ScrollViewer.PointerWheelChanged += ScrollViewer_PreviewMouseWheel;

    }

    private void ScrollViewer_PreviewMouseWheel(object sender, PointerWheelEventArgs e)
    {
        if (_reraisingWheel)
            return;
        // The copy keeps the original pointer, delta and modifiers, but its position is measured
        // against the visual root.
        var e2 = new PointerWheelEventArgs(ScrollViewer,
                                           e.Pointer,
                                           (Visual)ScrollViewer.GetVisualRoot(),
                                           e.GetPosition((Visual)ScrollViewer.GetVisualRoot()),
                                           e.Timestamp,
                                           e.Properties,
                                           e.KeyModifiers,
                                           e.Delta);
        _reraisingWheel = true;
        try
        {
            ScrollViewer.RaiseEvent(e2);
        }
        finally
        {
            // Cleared in finally so a throwing handler cannot leave later wheel events ignored.
            _reraisingWheel = false;
        }
    }

    private void SymbolsView_Opened(object sender, System.EventArgs e)
    {
        // Fetched on every opening, so the popup binds to whatever instance the app returns at
        // that moment.
        _logosViewModel = AppViewModel.Instance.GetSymbolsViewModel();
        this.DataContext = _logosViewModel;
    }

    private void ImageButton_Click(object sender, RoutedEventArgs e)
    {
        this.IsOpen = false;
    }
}
