/*
 * A pager control that tracks its own shape and enables its navigation buttons from an element
 * index. The MainGrid size handler sets IsTall. The ElementIndex setter compares the index with
 * the element count of the nearest ViewerStackPanel ancestor and uses the result to switch the
 * Head, Previous, Play and Tail buttons.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;
using norlenex.Document.Views;
using Norlenex.Document.Views.Controls;
using norlenex.Editor.Services;
using norlenex.Editor.Views.Document;
using norlenex.Util;

namespace norlenex.Editor.Controls;

public partial class StackPanelPagerControl : UserControl
{
    public StackPanelPagerControl()
    {
        InitializeComponent();

        // 要监听大小变化，订阅 SizeChanged 事件
        MainGrid.SizeChanged += OnSelfSizedChanged;
    }

    private void OnSelfSizedChanged(object? sender, SizeChangedEventArgs e)
    {
        // Size deconstructs into width and height, so a zero or negative side skips the update and
        // IsTall keeps its last value, which is true at start.
        if (e.NewSize is not (> 0, > 0))
        {
            return;
        }
        IsTall = e.NewSize.Height > e.NewSize.Width;
    }

    public ViewerStackPanel? ClosestStackPanel => this.GetVisualAncestor<ViewerStackPanel>();

    public TutorialWriteModel OwnerTutorial => (TutorialWriteModel)ClosestStackPanel.DataContext;

    public int ElementIndex
    {
        get => field;
        set
        {
            field = value;

            // Until the control sits under a ViewerStackPanel, the index is stored but no button
            // changes.
            if (ClosestStackPanel is null)
                return;

            // With ElementCount 5, index 4 disables only Tail and index 5 disables Tail and Play;
            // the head check runs afterwards, so index 0 enables Play whatever the count.
            if (value >= ClosestStackPanel.ElementCount)
            {
                TailButton.IsEnabled = false;
                PlayButton.IsEnabled = false;
            }
            else if (value >= ClosestStackPanel.ElementCount - 1)
            {
                TailButton.IsEnabled = false;
                PlayButton.IsEnabled = true;
            }
            else
            {
                TailButton.IsEnabled = true;
                PlayButton.IsEnabled = true;
            }

            if (value <= 0)
            {
                HeadButton.IsEnabled = false;
                PreviousButton.IsEnabled = false;
                PlayButton.IsEnabled = true;
            }
            else
            {
                HeadButton.IsEnabled = true;
                PreviousButton.IsEnabled = true;
            }

        }
    }

    public bool IsTall
    {
        get;
        set => SetField(ref field, value);
    } = true;

}
