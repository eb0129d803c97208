/*
 * Avalonia user control for label editing; when its scale selector raises an auto-scale request,
 * the handler has the Editor element resize itself to its best size.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;

namespace norlenex.Editor;

public partial class LabelEditView : UserControl
{
    public LabelEditView()
    {
        InitializeComponent();
        Unloaded += LabelEditView_Unloaded;
    }

    private void LabelEditView_Unloaded(object? sender, RoutedEventArgs e)
    {
    }

    private void ScaleSelector_AutoScaleRequest(object? sender, EventArgs e)
    {
        // AutoScaleの場合は実際のサイズに合わせる
        Editor.ScaleToBestSize();
    }

}
