/*
 * Builds a preview sheet of identical label cells in rows and columns for a LabelViewModel. The
 * control picks up the view model when it loads or its data context changes. Count or
 * printer-series changes queue a full rebuild through the worker built around StartInitialize.
 * Size, spacing and shape changes only resize the grid and replace the cell clips. Initialize lays
 * out label tracks with gap tracks between them, binds them to the view model, and puts one
 * clipped image border in each label track.
 */
using System;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using System.ComponentModel;
using norlenex.Editor.ViewModels;
using norlenex.Util;

namespace norlenex.Editor.Controls;

public class LabelPreviewGrid : Grid
{
    public LabelPreviewGrid()
    {
        // The worker is given StartInitialize as its work, and each Run call below requests a full
        // rebuild.
        _backgroundWorker = new LazyBackgroundWorker(StartInitialize);
        Loaded += LabelPreviewGrid_Loaded;
        DataContextChanged += LabelPreviewGrid_DataContextChanged;;
    }
    
    private LazyBackgroundWorker _backgroundWorker;

    private void LabelPreviewGrid_DataContextChanged(object? sender, EventArgs e)
    {
        if(DataContext != null && DataContext is LabelViewModel)
        {
            LabelViewModel = DataContext as LabelViewModel;
            // Removing the handler before adding it keeps a single subscription when Loaded and
            // DataContextChanged both see the same view model.
            LabelViewModel.PropertyChanged -= LabelViewModel_PropertyChanged;
            LabelViewModel.PropertyChanged += LabelViewModel_PropertyChanged!;
            _backgroundWorker.Run();
        }
    }

    private void LabelPreviewGrid_Loaded(object? sender, RoutedEventArgs e)
    {
        if(DataContext != null)
        {
            if(DataContext as LabelViewModel is var m and not null)
            {
                LabelViewModel = m;
                LabelViewModel.PropertyChanged -= LabelViewModel_PropertyChanged;
                LabelViewModel.PropertyChanged += LabelViewModel_PropertyChanged!;
                _backgroundWorker.Run();
            }
        }
    }

    private void LabelViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        

        // These values change the number of tracks and cells, so the grid is rebuilt, and
        // UpdateSize sets the new overall size.
        if (e.PropertyName is "RowCount" or "ColumnCount" or "PrinterSeries")
        {
            _backgroundWorker.Run();
            UIAction.Run(UpdateSize);
            return;
        }
        // Track and cell sizes are already bound to these values, but the overall Width and Height
        // and the clip geometries are not, so only those are refreshed.
        if (e.PropertyName == "Width" || e.PropertyName == "Height" || e.PropertyName == "DocumentShape"
                                      || e.PropertyName == "ColumnSpace" || e.PropertyName == "RowSpace")
        {
            UIAction.Run(UpdateSize);
        }
    }
    
    private void UpdateSize()
    {
        if (LabelViewModel is null) return;
        // Total width is every label plus the gaps between them; for example, 3 columns of 40 with
        // spacing 5 give 3*40 + 2*5 = 130.
        Width = LabelViewModel.ColumnCount * LabelViewModel.Width + (LabelViewModel.ColumnCount - 1) * LabelViewModel.ColumnSpace;
        Height = LabelViewModel.RowCount * LabelViewModel.Height + (LabelViewModel.RowCount - 1) * LabelViewModel.RowSpace;
        foreach (var child in Children)
        {
            // Each clip is a fixed geometry built from the current size and shape, so every cell
            // needs a new one after a change.
            child.Clip = CreatePreviewClip(LabelViewModel.Width, LabelViewModel.Height);
        }
    }

    private void StartInitialize()
    {
        // This check is what keeps Initialize, which uses LabelViewModel without checking, from
        // running without a view model.
        if (LabelViewModel is null) return;
        UIAction.Run(Initialize);
    }
    
    protected  void Initialize()
    {
        // Clearing first makes each rebuild start empty, so cells and tracks left from a larger
        // layout do not remain.
        Children.Clear();
        RowDefinitions.Clear();
        ColumnDefinitions.Clear();
        Width = LabelViewModel.ColumnCount * LabelViewModel.Width + (LabelViewModel.ColumnCount - 1) * LabelViewModel.ColumnSpace;
        Height = LabelViewModel.RowCount * LabelViewModel.Height + (LabelViewModel.RowCount - 1) * LabelViewModel.RowSpace;
        //初始化Grid
        for (int i = 0; i < LabelViewModel.RowCount; i++)
        {
            //添加行距
            if (i != 0)
            {
                // A gap track goes before every label row except the first, so 3 rows give 5 row
                // definitions: label, gap, label, gap, label.
                Binding rowSpace = new Binding("RowSpace") { Source = LabelViewModel };
                var rowDef0 = new RowDefinition();
                rowDef0.Bind(RowDefinition.HeightProperty, rowSpace);
                RowDefinitions.Add(rowDef0);
            }
            RowDefinition rowDef = new RowDefinition();
            Binding heightBinding = new Binding("Height") { Source = LabelViewModel };
            rowDef.Bind(RowDefinition.HeightProperty, heightBinding);
            RowDefinitions.Add(rowDef);
        }

        for (int i = 0; i < LabelViewModel.ColumnCount; i++)
        {
            //添加列距
            if (i != 0)
            {
                Binding columnSpace = new Binding("ColumnSpace") { Source = LabelViewModel };
                var columnDef0 = new ColumnDefinition();
                columnDef0.Bind(ColumnDefinition.WidthProperty, columnSpace);
                ColumnDefinitions.Add(columnDef0);
            }
            ColumnDefinition rowDef = new ColumnDefinition();
            Binding widthBinding = new Binding("Width") { Source = LabelViewModel };
            rowDef.Bind(ColumnDefinition.WidthProperty, widthBinding);
            ColumnDefinitions.Add(rowDef);
        }
        //初始化Label
        for (int i = 0; i < LabelViewModel.RowCount; i++)
        {
            for (int j = 0; j < LabelViewModel.ColumnCount; j++)
            {
                // Because gap tracks sit between labels, label row i is grid row 2i, so with 3
                // rows the last label lands in grid row 4.
                int gridI = i * 2;
                int gridJ = j * 2;
                //新建一个模型
                Border imgBox = new();
                Binding imgBoxWidthBinding = new Binding("Width") { Source = LabelViewModel };
                Binding imgBoxHeightBinding = new Binding("Height") { Source = LabelViewModel };
                imgBox.Bind(Border.WidthProperty, imgBoxWidthBinding);
                imgBox.Bind(Border.HeightProperty, imgBoxHeightBinding);
                imgBox.Background = Brushes.White;
                //绑定单个Lable外型
                Image img = new();
                img.Stretch = Stretch.Fill;
                // Clipping the border to the label's shape at the cell's size gives each cell the
                // label's outline over the filled image (ShapeGeometry is the size on the canvas,
                // turned for a vertical label).
                Binding imgSourceBinding = new Binding("BackgroundImage") { Source = LabelViewModel };

                imgBox.Clip = CreatePreviewClip(LabelViewModel.Width, LabelViewModel.Height);
                img.Bind(Image.SourceProperty, imgSourceBinding);

                imgBox.Child = img;
                Grid.SetColumn(imgBox, gridJ);
                Grid.SetRow(imgBox, gridI);

                Children.Add(imgBox);
            }
        }
    }

    /// <summary>
    /// Returns null, meaning no clip, when there is no view model or either side is not positive;
    /// otherwise the geometry fits a box of the given size at the origin.
    /// </summary>
    private Geometry? CreatePreviewClip(double width, double height)
    {
        if (LabelViewModel == null || width <= 0 || height <= 0)
        {
            return null;
        }

        switch (LabelViewModel.DocumentShape)
        {
            case Norlenex.Documents.DocumentShape.RoundRect:
                return new RectangleGeometry(new Avalonia.Rect(0, 0, width, height), 2, 2);
            case Norlenex.Documents.DocumentShape.Ellipse:
                return new EllipseGeometry(new Avalonia.Rect(0, 0, width, height));
            case Norlenex.Documents.DocumentShape.Circle:
                // A circle uses the shorter side and is centred; for example, 60 by 40 gives
                // diameter 40 at offset (10, 0).
                double diameter = Math.Min(width, height);
                return new EllipseGeometry(new Avalonia.Rect((width - diameter) / 2, (height - diameter) / 2, diameter, diameter));
            default:
                return new RectangleGeometry(new Avalonia.Rect(0, 0, width, height));
        }
    }

    /// <summary>
    /// This is set only when the data context is a LabelViewModel, so a data context of another
    /// type leaves the previous value in place.
    /// </summary>
    public LabelViewModel? LabelViewModel { get; protected set; }
}
