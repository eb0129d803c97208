using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using norlenex.Editor.ViewModels;
using norlenex.Print.Series;

namespace norlenex.Editor;

public partial class LabelPropertysViewSelector : UserControl
{
    public LabelPropertysViewSelector()
    {
        InitializeComponent();
        DataContextChanged += LabelPropertysViewSelector_DataContextChanged;
    }

    private void LabelPropertysViewSelector_DataContextChanged(object? sender, EventArgs e)
    {
        if (DataContext != null && DataContext is LabelViewModel)
        {
            if (DataContext is LabelViewModel labelVM)
            {
                if (labelVM.PrinterSeriesType == PrinterSeriesType.S10)
                {
                    Content = new CommonLabelPropertysView();
                    return;
                }
                else if (labelVM.PrinterSeriesType == PrinterSeriesType.S14)
                {
                    Content = new AutoWidthLabelPropertysView();
                    return;
                }
                else if (labelVM.IsTubeMarkingSeries)
                {
                    Content = new TubeMarkingLabelPropertysView();
                    return;
                }
                else if (labelVM.IsUsbNetTF980Series)
                {
                    Content = new UsbNet980SLabelPropertysView();
                    return;
                }
            }
            Content = new LabelPropertysView();
        }
    }

}
