/*
 * Lays out a grid of read-only copies of one document view model, with one DocumentViewer per cell
 * and spacing rows and columns between cells. Initialize clears the grid and sizes it from the
 * model's counts, render size, spacing and layout scale. It then builds alternating content and
 * spacing definitions and fills each content cell with a separately configured clone. Dispose
 * disposes each viewer and its cloned model and empties the grid; Initialize clears children
 * without disposing them.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Norlenex.Document.Views.ViewModels;
using System;
using Norlenex.Documents.ViewModels;

namespace Norlenex.Document.Views
{
    public class DocumentGridViewer : Grid, IDisposable
    {
        /// <summary>
        /// 初始化模板
        /// </summary>
        public void Initialize(DocumentViewModel labelViewModel)
        {
            ViewModel = labelViewModel;
            this.DataContext = labelViewModel;
            this.Children.Clear();
            this.RowDefinitions.Clear();
            this.ColumnDefinitions.Clear();

            // Example: ColumnCount 3, RenderWidth 50, ColumnSpace 5 and scale 2 give (150 + 10) ×
            // 2 = 320. The size uses ColumnCount and RowCount, while the definitions below use the
            // Actual counts.
            this.Width = (ViewModel.ColumnCount * ViewModel.RenderWidth + (ViewModel.ColumnCount - 1) * ViewModel.ColumnSpace) * labelViewModel.LayoutScale;
            this.Height = (ViewModel.RowCount * ViewModel.RenderHeight + (ViewModel.RowCount - 1) * ViewModel.RowSpace) * labelViewModel.LayoutScale;

            //行
            for (int i = 0; i < ViewModel.ActualRowCount; i++)
            {
                // A spacing row comes before every row but the first, so content rows sit at even
                // indices; two rows give three definitions: content, spacing, content.
                if (i != 0)
                {
                    //间距行
                    var distanceRow = new RowDefinition();
                    // Star units make these heights relative weights that share the grid's fixed
                    // Height.
                    distanceRow.Height = new GridLength(labelViewModel.RowSpace * labelViewModel.LayoutScale, GridUnitType.Star);
                    this.RowDefinitions.Add(distanceRow);
                }
                //内容行
                var row = new RowDefinition();
                row.Height = new GridLength(labelViewModel.RenderHeight * labelViewModel.LayoutScale, GridUnitType.Star);
                this.RowDefinitions.Add(row);
            }
            //列
            for (int i = 0; i < ViewModel.ActualColumnCount; i++)
            {
                if (i != 0)
                {
                    //间距列
                    var distanceColumn = new ColumnDefinition();
                    distanceColumn.Width = new GridLength(labelViewModel.ColumnSpace * labelViewModel.LayoutScale, GridUnitType.Star);
                    this.ColumnDefinitions.Add(distanceColumn);
                }
                //内容列
                var column = new ColumnDefinition();
                column.Width = new GridLength(labelViewModel.RenderWidth * labelViewModel.LayoutScale, GridUnitType.Star);
                this.ColumnDefinitions.Add(column);
            }

            for (int i = 0; i < ViewModel.ActualRowCount; i++)
            {
                for (int j = 0; j < ViewModel.ActualColumnCount; j++)
                {
                    var view = new DocumentViewer();

                    // Each cell gets its own clone, set up for read-only print rendering and
                    // tagged with its row and column index, so cells don't share state.
                    var viewModel = ViewModel.Clone();
                    viewModel.IsHideCarvingPath = true;
                    viewModel.ResizeMode = DocumentResizeMode.Custom;
                    viewModel.IsReadOnly = true;
                    viewModel.IsPrintView = true;
                    viewModel.LayoutScale = ViewModel.LayoutScale;
                    viewModel.AutoIncreaseCount = labelViewModel.AutoIncreaseCount;
                    viewModel.IsGridView = true;
                    viewModel.ColumnIndex = j;
                    viewModel.RowIndex = i;
                    viewModel.PageNumber = labelViewModel.PageNumber;
                    viewModel.IsInvertColor = labelViewModel.IsInvertColor;
                    viewModel.IsVerticalMirror = labelViewModel.IsVerticalMirror;

                    // Called after all settings are applied and before the clone is handed to the
                    // viewer.
                    viewModel.ForceUpdateLayout();

                    view.DataContext = viewModel;

                    // The viewer is clipped to the clone's shape geometry, so drawing outside that
                    // shape is hidden.
                    view.Clip = viewModel.GetActualShapeGeometry();

                    // Doubling skips the spacing definitions: cell (1, 2) lands in grid row 2,
                    // column 4.
                    int row = i * 2;
                    int column = j * 2;

                    Grid.SetColumn(view, column);
                    Grid.SetRow(view, row);
                    this.Children.Add(view);
                }
            }
        }

        /// <summary>
        /// Only DocumentViewer children are disposed, each along with the DocumentViewModel clone
        /// in its DataContext.
        /// </summary>
        public void Dispose()
        {
            foreach (Avalonia.Controls.Control child in Children)
            {
                if (child is DocumentViewer viewer)
                {
                    var viewModel = viewer.DataContext as DocumentViewModel;
                    if (viewModel != null)
                    {
                        viewModel.Dispose();
                    }
                    viewer.Dispose();
                }
            }
            Children.Clear();
        }

        /// <summary>
        /// Holds the source model passed to Initialize; the per-cell clones are reachable only
        /// through the viewers' DataContext.
        /// </summary>
        public DocumentViewModel ViewModel { get; protected set; }
    }
}
