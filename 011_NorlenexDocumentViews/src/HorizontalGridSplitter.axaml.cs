/*
 * GridSplitter that, on each size change, sets a bottom margin of minus half its height, logging
 * any error instead of throwing.
 */
using System;
using Avalonia.Controls;
using Avalonia.Media;

namespace Norlenex.Document.Views;

public partial class HorizontalGridSplitter : GridSplitter
{
    public HorizontalGridSplitter()
    {
        InitializeComponent();
        this.SizeChanged += HorizontalGridSplitter_SizeChanged;
    }

    private void HorizontalGridSplitter_SizeChanged(object? sender, SizeChangedEventArgs e)
    {
        try
        {
            // A NaN height would give a NaN margin, so the margin is left as it was.
            if (double.IsNaN(Bounds.Height))
            {
                return;
            }

            // For example, a height of 8 gives the margin (0, 0, 0, -4).
            Margin = new(0d, 0d, 0d, -Bounds.Height / 2d);
        }
        catch (Exception ex)
        {
            norlenex.Util.Log.Error($"Error:{ex}");
        }
    }
}
