/*
 * Builds a white, read-only print rendering of one label page at a given scale and page number. It
 * shows a print-flagged copy of the view model in a DocumentViewer or a DocumentGridViewer and
 * lays itself out at once at the computed size. Dispose passes disposal on to the child viewer.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Norlenex.Document.Views;
using Norlenex.Document.Views.ViewModels;
using norlenex.Editor.ViewModels;
using norlenex.Util;
using System;


namespace norlenex.Editor.Print;

public class LabelPrintViewer : Border, IDisposable
{
   
    public LabelPrintViewer(LabelViewModel labelVM, int pageNumber,double scale)
    {
         // Print flags are set on a new view model rather than on labelVM. Besides what the
         // constructor takes, only auto-increase count, colour inversion and vertical mirroring
         // are copied across.
         LabelViewModel copyLabelVM = new LabelViewModel(labelVM.Model, labelVM.DataInfo, true, labelVM.Parent)
        {
           IsPrintView = true,
           LayoutScale = scale,
           IsReadOnly =true,
            IsHideCarvingPath =true,
            IsGridView =true,
        AutoIncreaseCount = labelVM.AutoIncreaseCount,
        IsInvertColor = labelVM.IsInvertColor,
        PageNumber = pageNumber
        };
        copyLabelVM.ForceUpdateLayout();
        copyLabelVM.IsVerticalMirror = labelVM.IsVerticalMirror;
        Background = Brushes.White;
        // A grid of at most one row and one column is shown as a single viewer clipped to the
        // label's ShapeGeometry; anything larger goes to the grid viewer.
        if (copyLabelVM.RowCount <= 1 && copyLabelVM.ColumnCount <= 1)
        {
            var docViewer = new DocumentViewer 
            { 
                DataContext = copyLabelVM 
            };
            docViewer.Bind(Visual.ClipProperty, new Binding("ShapeGeometry"));
               
            docViewer.Margin = new Thickness(labelVM.MarginLeft * scale, labelVM.MarginTop * scale, labelVM.MarginRight * scale, labelVM.MarginBottom * scale);
            Child = docViewer;
        }
        else
        {
            DocumentGridViewer viewer = new    DocumentGridViewer ();
            viewer.Background = Brushes.Transparent;
            viewer.Initialize(copyLabelVM);
            viewer.Margin = new Thickness(labelVM.MarginLeft * scale, labelVM.MarginTop * scale, labelVM.MarginRight * scale, labelVM.MarginBottom * scale);
            Child = viewer;
        }
        // GridWidth is added as it is, while the margins are multiplied by scale: GridWidth 200,
        // margins 5 and 5 and scale 2 give 200 + 10 * 2 = 220.
        double width = copyLabelVM.GridWidth + (copyLabelVM.MarginLeft + copyLabelVM.MarginRight) * scale;
        double height = copyLabelVM.GridHeight + (copyLabelVM.MarginTop + copyLabelVM.MarginBottom) * scale;
        this.Arrange(new Rect(0, 0, width, height));
        this.UpdateLayout();
        // After the first pass, the view model layout is forced again and the control is arranged
        // once more at the same rectangle.
        copyLabelVM.ForceUpdateLayout();
        this.Arrange(new Rect(0, 0, width, height));
        this.UpdateLayout();

    }
    public void Dispose()
    {
        // Failures from the child's disposal are logged and not rethrown.
        try
        {
            if (this.Child is IDisposable disposableChild)
            {
                disposableChild.Dispose();
            }

        }
        catch (Exception ex)
        {
            Log.Error($"Error:{ex}");
            // nothing to do
        }
      
    }
   
}
