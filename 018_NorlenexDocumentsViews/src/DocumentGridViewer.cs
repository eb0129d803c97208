/*
 * Lays out a read-only, print-style sheet of document cells, one for each row and column of a
 * document view model, with spacer rows and columns between them. Initialize rebuilds the whole
 * grid from the given view model and gives each cell its own configured clone. Dispose releases
 * each clone and its viewer, then empties the grid.
 */
using Norlenex.Documents.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Norlenex.Documents.Views
{
    public class DocumentGridViewer : Grid, IDisposable
    {
        /// <summary>
        /// Each call starts over: the earlier children and row and column definitions are cleared
        /// before the new layout is built.
        /// </summary>
        public void Initialize(DocumentViewModel labelViewModel)
        {
            this.ViewModel = labelViewModel;
            this.DataContext = labelViewModel;
            this.Children.Clear();
            this.RowDefinitions.Clear();
            this.ColumnDefinitions.Clear();

            // The size is N cells plus N-1 gaps, times the scale. For example, ColumnCount 3,
            // RenderWidth 100, ColumnSpace 10 and LayoutScale 2 give (300 + 20) * 2 = 640.
            this.Width = (ViewModel.ColumnCount * ViewModel.RenderWidth + (ViewModel.ColumnCount - 1) * ViewModel.ColumnSpace) * labelViewModel.LayoutScale;
            this.Height = (ViewModel.RowCount * ViewModel.RenderHeight + (ViewModel.RowCount - 1) * ViewModel.RowSpace) * labelViewModel.LayoutScale;
            // A spacer row comes before every row except the first, so N rows make 2N-1
            // definitions. Star sizing splits the fixed Height in the ratio RenderHeight :
            // RowSpace.
            for (var i = 0; i < ViewModel.ActualRowCount; i++)
            {
                if (i != 0)
                {
                    var rowSpace = new RowDefinition();
                    rowSpace.Height = new GridLength(labelViewModel.RowSpace * labelViewModel.LayoutScale, GridUnitType.Star);
                    RowDefinitions.Add(rowSpace);
                }
                var row = new RowDefinition();
                row.Height = new GridLength(labelViewModel.RenderHeight * labelViewModel.LayoutScale, GridUnitType.Star);
                RowDefinitions.Add(row);
            }
            for (var j = 0; j < ViewModel.ActualColumnCount; j++)
            {
                if (j != 0)
                {
                    var columnSpace = new ColumnDefinition();
                    columnSpace.Width = new GridLength(labelViewModel.ColumnSpace * labelViewModel.LayoutScale, GridUnitType.Star);
                    ColumnDefinitions.Add(columnSpace);
                }
                var column = new ColumnDefinition();
                column.Width = new GridLength(labelViewModel.RenderWidth * labelViewModel.LayoutScale, GridUnitType.Star);
                ColumnDefinitions.Add(column);
            }
            for (int i = 0; i < ViewModel.ActualRowCount; i++)
            {
                for (int j = 0; j < ViewModel.ActualColumnCount; j++)
                {
                    var viewer = new DocumentViewer();
                    // Each cell gets its own clone, so its indices and display flags can differ
                    // without changing the source view model.
                    var vm = ViewModel.Clone();

                    vm.IsHideCarvingPath = true;
                    vm.ResizeMode = DocumentResizeMode.None;
                    vm.IsReadOnly = true;
                    vm.IsPrintView = true;
                    vm.LayoutScale = ViewModel.LayoutScale;
                    vm.AutoIncreaseCount = labelViewModel.AutoIncreaseCount;
                    vm.IsGridView = true;
                    vm.ColumnIndex = j;
                    vm.RowIndex = i;
                    vm.PageNumber = labelViewModel.PageNumber;
                    vm.IsInvertColor = labelViewModel.IsInvertColor;
                    vm.IsVerticalMirror = labelViewModel.IsVerticalMirror;
                    // ForceUpdateLayout runs before GetActualShapeGeometry, so the clip is taken
                    // after the settings above are applied.
                    vm.ForceUpdateLayout();
                    viewer.DataContext = vm;
                    viewer.Clip = vm.GetActualShapeGeometry();
                    // Cells sit on even indices because the odd ones are spacers: cell (1, 2) goes
                    // to grid row 2, column 4.
                    var row = i * 2;
                    var col = j * 2;
                    Grid.SetColumn(viewer, col);
                    Grid.SetRow(viewer, row);
                    this.Children.Add(viewer);
                }
            }
        }

        public DocumentViewModel ViewModel { get; protected set; }

        /// <summary>
        /// Each DocumentViewer child has its view model disposed before the viewer itself. Children
        /// of any other type are left as they are until the final Clear.
        /// </summary>
        public void Dispose()
        {
            foreach (var child in this.Children)
            {
                var viewer = child as DocumentViewer;
                if (viewer != null)
                {
                    var vm = viewer.DataContext as DocumentViewModel;
                    if (vm != null)
                    {
                        vm.Dispose();
                    }
                    viewer.Dispose();
                }
            }

            this.Children.Clear();
        }
    }
}
