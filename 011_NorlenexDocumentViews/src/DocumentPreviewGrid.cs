/*
 * Shows a read-only preview of one document repeated over a grid of cells, each cell holding its
 * own clone of the document view model inside a DocumentViewer, with thin gray separators between
 * cells. Initialize must run first: it sets DocVM, builds the row and column definitions and fills
 * the cells. Afterwards the two styled properties, SetLayoutScale and DocVM's page-number and
 * increase-count events push new values into every cell's clone. Dispose releases the clones but
 * leaves DocVM to its owner.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.TextFormatting.Unicode;
using Norlenex.Document.Views.Edit;
using Norlenex.Document.Views.ViewModels;
using norlenex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Norlenex.Documents.ViewModels;

namespace Norlenex.Document.Views;

public class DocumentPreviewGrid : Grid
{
    /// <summary>
    /// Passed as the coerce callback, so IsReverseWhiteBlackChanged runs whenever a value is set
    /// and returns it unchanged after copying it into the cells.
    /// </summary>
    public static readonly StyledProperty<bool> IsReverseWhiteBlackProperty =
        AvaloniaProperty.Register<DocumentPreviewGrid, bool>(
            nameof(IsReverseWhiteBlack),
            false, false, Avalonia.Data.BindingMode.OneWay, null, IsReverseWhiteBlackChanged);

    public static readonly StyledProperty<bool> IsVerticalMirrorProperty =
        AvaloniaProperty.Register<DocumentPreviewGrid, bool>(
            nameof(IsVerticalMirror),
            false, false, Avalonia.Data.BindingMode.OneWay, null, IsVerticalMirrorChanged);

    /// <summary>
    /// Kept apart from Children so SetLayoutScale can reach each viewer directly and recompute its
    /// Clip.
    /// </summary>
    private List<DocumentViewer> _documentViewers = new();
    /// <summary>
    /// Side effect only: forwards the new value to the cells. A null or foreign sender is ignored,
    /// and the value always comes back unchanged.
    /// </summary>
    private static bool IsReverseWhiteBlackChanged(object sender, bool args)
    {
        (sender as DocumentPreviewGrid)?.UpdateWhiteBlack(args);
        return args;
    }
    private static bool IsVerticalMirrorChanged(object sender, bool args)
    {
        (sender as DocumentPreviewGrid)?.UpdateVerticalMirror(args);
        return args;
    }
    public bool IsReverseWhiteBlack
    {
        get { return GetValue(IsReverseWhiteBlackProperty); }
        // SetCurrentValue changes the value without replacing a OneWay binding on the property.
        set { SetCurrentValue(IsReverseWhiteBlackProperty, value); }
    }
    public bool IsVerticalMirror
    {
        get { return GetValue(IsVerticalMirrorProperty); }
        set { SetCurrentValue(IsVerticalMirrorProperty, value); }
    }
    /// <summary>
    /// Reaches every child whose DataContext is a DocumentViewModel. The separator borders have no
    /// DataContext of their own and inherit this grid's, which is DocVM, so DocVM is updated along
    /// with the clones.
    /// </summary>
    protected void UpdateWhiteBlack(bool isReverseWhiteBlack)
    {
        foreach (var item in Children)
        {
            if (item.DataContext is DocumentViewModel docVM)
            {
                docVM.IsInvertColor = isReverseWhiteBlack;
            }
        }
    }
    /// <summary>
    /// Same walk as UpdateWhiteBlack, so DocVM is reached through the separators here too.
    /// </summary>
    protected void UpdateVerticalMirror(bool isVerticalMirror)
    {
        foreach (var item in Children)
        {
            if (item.DataContext is DocumentViewModel docVM)
            {
                docVM.IsVerticalMirror = isVerticalMirror;
            }
        }
    }
    /// <summary>
    /// Rebuilds the whole grid from docVM and can be called again. Cells sit at even grid indices
    /// and separators at odd ones, so a layout of 2 rows by 3 columns gets 3 row definitions and 5
    /// column definitions.
    /// </summary>
    public virtual void Initialize(DocumentViewModel docVM)
    {
        DocVM = docVM;
        DataContext = docVM;

        Children.Clear();
        RowDefinitions.Clear();
        ColumnDefinitions.Clear();
        // Total size is cells plus gaps, then scaled. For example, ColumnCount 3, RenderWidth 100,
        // ColumnSpace 10 and LayoutScale 2 give (300 + 20) × 2 = 640. This uses ColumnCount and
        // RowCount, while the definitions below use the Actual counts.
        Width = DocVM.ColumnCount * DocVM.RenderWidth + (DocVM.ColumnCount - 1) * DocVM.ColumnSpace;
        Height = DocVM.RowCount * DocVM.RenderHeight + (DocVM.RowCount - 1) * DocVM.RowSpace;
        Width *= DocVM.LayoutScale;
        Height *= DocVM.LayoutScale;
        // Removing the handlers before adding them means repeated calls with the same view model
        // never leave the handlers attached twice.
        docVM.PageNumberChanged -= DocumentViewModel_PageNumberChanged;
        docVM.IncreaseCountChanged -= DocumentViewModel_IncreaseCountChanged;
        docVM.PageNumberChanged += DocumentViewModel_PageNumberChanged;
        docVM.IncreaseCountChanged += DocumentViewModel_IncreaseCountChanged;
        _documentViewers.Clear();
       
        for (int row = 0; row < DocVM.ActualRowCount; row++)
        {
            // A gap row goes before every cell row except the first, so there is no gap at the
            // outer edge.
            if (row != 0)
            {
                var rowDefinitionSep = new RowDefinition();
                rowDefinitionSep.Height = new GridLength(docVM.RowSpace * docVM.LayoutScale, GridUnitType.Pixel);
                RowDefinitions.Add(rowDefinitionSep);
            }
            var rowDefinition = new RowDefinition();
            rowDefinition.Height = new GridLength( docVM.RenderHeight * docVM.LayoutScale, GridUnitType.Pixel);
            RowDefinitions.Add(rowDefinition);
        }
        for (int column = 0; column < DocVM.ActualColumnCount; column++)
        {
            if (column!= 0)
            {
                var columnDefinitionSep = new ColumnDefinition();
                columnDefinitionSep.Width = new GridLength(docVM.ColumnSpace * docVM.LayoutScale, GridUnitType.Pixel);
                ColumnDefinitions.Add(columnDefinitionSep);
            }
            var columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(docVM.RenderWidth * docVM.LayoutScale, GridUnitType.Pixel);
            ColumnDefinitions.Add(columnDefinition);
        }
        for (int row = 0; row < DocVM.ActualRowCount; row++)
        {
            for (int column = 0; column < DocVM.ActualColumnCount; column++)
            {
                // Doubling the cell index skips the gap rows and columns between cells.
                var rowIndex = row * 2;
                var columnIndex = column * 2;
                var grid = new Grid();
                var documentViewer = new DocumentViewer() {  Name = "PrintElementViewer" };
                // Each cell works on its own clone, so per-cell settings such as RowIndex and
                // ColumnIndex never touch the source. The clone is forced read-only and into
                // preview mode, together with every element it holds.
                var docVMClone = docVM.Clone();
                docVMClone.LayoutScale = docVM.LayoutScale;
                docVMClone.ResizeMode = DocumentResizeMode.Custom;
                docVMClone.IsPrintView = docVM.IsPrintView;
                docVMClone.IsReadOnly = true;
                docVMClone.IsHideCarvingPath = true;
                docVMClone.IsGridView = true;
                docVMClone.ColumnIndex = column;
                docVMClone.RowIndex = row;
                docVMClone.IsInvertColor = docVM.IsInvertColor;
                docVMClone.PageNumber = DocVM.PageNumber;
                docVMClone.AutoIncreaseCount = DocVM.AutoIncreaseCount;
                docVMClone.IsVerticalMirror = DocVM.IsVerticalMirror;
                docVMClone.IsPreview = true;
                foreach (var ele in docVMClone.Elements)
                {
                    ele.IsPreview = true;
                }

                // Clips the viewer to the document's outline, so content outside that shape is not
                // drawn.
                documentViewer.Clip = docVMClone.GetActualShapeGeometry();
                if (Norlenex.Document.Views.Base.BaseLibraryPayment.IsAdvanceVersion())
                {
                    // Added before the viewer, so it is drawn underneath it.
                    EditBackgroundGridView gridView = new EditBackgroundGridView();
                    grid.Children.Add(gridView);
                }
                grid.Children.Add(documentViewer);

                grid.DataContext = docVMClone;
                documentViewer.DataContext = docVMClone;
                Grid.SetColumn(grid, columnIndex);
                Grid.SetRow(grid, rowIndex);
                Children.Add(grid);
                _documentViewers.Add(documentViewer);
            }
        }
        // Separators are only needed when there are at least two cells.
        if (DocVM.ActualRowCount > 1 || DocVM.ActualColumnCount > 1)
        {
            var separatorBrush = new SolidColorBrush(Color.FromRgb(224, 224, 224), 1.0);
            
            for (int i = 0; i < DocVM.ActualRowCount - 1; i++)
            {
                Border border = new Border();
                border.Background = separatorBrush;
                border.BorderThickness = new Thickness(0);
                // Separators ignore hit testing, so pointer input goes to the cells or to this
                // grid instead.
                border.IsHitTestVisible = false;
                // Row separator i sits in gap row 2i+1 and spans every column definition,
                // including the gap columns.
                Grid.SetRow(border, i * 2 + 1);
                Grid.SetColumn(border, 0);
                Grid.SetColumnSpan(border, ColumnDefinitions.Count);
                Children.Add(border);
            }
            for (int i = 0; i < DocVM.ActualColumnCount - 1; i++)
            {
                Border border = new Border();
                border.Background = separatorBrush;
                border.BorderThickness = new Thickness(0);
                border.IsHitTestVisible = false;
                Grid.SetRow(border, 0);
                Grid.SetRowSpan(border, RowDefinitions.Count);
                Grid.SetColumn(border, i * 2 + 1);
                Children.Add(border);
            }
        }
    }
    /// <summary>
    /// Recomputes the outer size with the same formula as Initialize and hands the new scale to
    /// each cell view model. The clips are rebuilt afterwards, because each outline geometry is
    /// taken from a view model that now has the new scale.
    /// </summary>
    public void SetLayoutScale(double scale)
    {
        Width = DocVM.ColumnCount * DocVM.RenderWidth + (DocVM.ColumnCount - 1) * DocVM.ColumnSpace;
        Height = DocVM.RowCount * DocVM.RenderHeight + (DocVM.RowCount - 1) * DocVM.RowSpace;
        Width *= scale;
        Height *= scale;
        foreach (var item in Children)
        {
            if (item.DataContext is DocumentViewModel docVM)
            {
                docVM.LayoutScale = scale;
            }
        }
        foreach (var item in _documentViewers)
        {
            if (item.DataContext is DocumentViewModel docVM)
            {
                item.Clip = docVM.GetActualShapeGeometry();
            }
        }
    }

    /// <summary>
    /// Hands the refresh to UIAction.Run and reads DocVM.AutoIncreaseCount only when it runs, so it
    /// picks up the latest value rather than one captured from the event.
    /// </summary>
    private void DocumentViewModel_IncreaseCountChanged(object? sender, EventArgs e)
    {
        UIAction.Run(()=>
        {
            UpdateIncreaseCount(DocVM.AutoIncreaseCount);
        });
    }

    private void DocumentViewModel_PageNumberChanged(object? sender, EventArgs e)
    {
        UIAction.Run(() =>
        {
            // DocVM is checked here because it can still be null when the deferred action runs.
            if (DocVM != null)
            {
                UpdatePageNumber(DocVM.PageNumber);
            }
        });
    }

    /// <summary>
    /// The source view model given to Initialize; null until Initialize has run.
    /// </summary>
    public DocumentViewModel DocVM { get; protected set; }

    public void UpdatePageNumber(int pageNumber)
    {
        foreach (var item in Children)
        {
            if (item.DataContext is DocumentViewModel docVM)
            {
                docVM.PageNumber = pageNumber;
            }
        }
    }

    public void UpdateIncreaseCount(int increaseCount)
    {
        foreach (var item in Children)
        {
            if (item.DataContext is DocumentViewModel docVM)
            {
                docVM.AutoIncreaseCount = increaseCount;
            }
        }
    }

    /// <summary>
    /// Disposes each cell clone once; DocVM is skipped by reference because it reaches Children
    /// through the separators but belongs to the caller. Any exception is logged and not thrown
    /// again, so a clone that fails midway leaves the remaining clones undisposed.
    /// </summary>
    public virtual void Dispose()
    {
        try
        {
            foreach(var child in Children)
            {
                if(child.DataContext is DocumentViewModel docVM && !ReferenceEquals(docVM, DocVM))
                {
                    docVM.Dispose();
                }
            }
            _documentViewers.Clear();
            Children.Clear();
            DataContext = null;
        }
        catch(Exception ex)
        {
            Log.Error($"Error:{ex}");
        }
    }
}
