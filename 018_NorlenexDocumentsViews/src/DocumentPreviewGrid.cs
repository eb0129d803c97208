/*
 * Shows a live preview sheet of document cells. Each cell is a wrapper Grid that holds a
 * background and a DocumentViewer, and the wrapper's DataContext is the cell's own clone of the
 * source view model. After Initialize, changes to the two dependency properties, page number and
 * increase count events from DocVM, and SetLayoutScale calls are each copied into every cell's
 * clone. SetLayoutScale and the event handlers read DocVM, so Initialize must run first. Dispose
 * releases the clones.
 */
using Norlenex.Documents.ViewModels;
using Norlenex.Documents.Views.Edit;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Utils;

namespace Norlenex.Documents.Views
{
    /// <summary>
    /// 文档结果预览
    /// </summary>
    public class DocumentPreviewGrid : Grid
    {
        /// <summary>
        /// When this changes, the value is pushed into every cell as IsInvertColor. Before
        /// Initialize there are no cells, so the change has no effect.
        /// </summary>
        public static readonly DependencyProperty IsReverseWhiteBlackProperty
            = DependencyProperty.Register("IsReverseWhiteBlack", typeof(bool), typeof(DocumentPreviewGrid)
            , new PropertyMetadata(false, IsReverseWhiteBlackChanged));

        private static void IsReverseWhiteBlackChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as DocumentPreviewGrid).UpdateWhiteBlack();
        }

        /// <summary>
        /// When this changes, the value is copied into every cell's IsVerticalMirror, in the same
        /// way as the property above.
        /// </summary>
        public static readonly DependencyProperty IsVerticalMirrorProperty
            = DependencyProperty.Register("IsVerticalMirror", typeof(bool), typeof(DocumentPreviewGrid)
            , new PropertyMetadata(false, IsVerticalMirrorChanged));

        private static void IsVerticalMirrorChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as DocumentPreviewGrid).UpdateVerticalMirror();
        }

        /// <summary>
        /// SetCurrentValue changes the value without replacing a binding set on the property, so
        /// the binding keeps working.
        /// </summary>
        public bool IsReverseWhiteBlack
        {
            get { return (bool)GetValue(IsReverseWhiteBlackProperty); }
            set { SetCurrentValue(IsReverseWhiteBlackProperty, value); }
        }

        public bool IsVerticalMirror
        {
            get { return (bool)GetValue(IsVerticalMirrorProperty); }
            set { SetCurrentValue(IsVerticalMirrorProperty, value); }
        }



        /// <summary>
        /// Every child is a wrapper whose DataContext is that cell's clone, so this loop reaches
        /// every cell.
        /// </summary>
        protected void UpdateWhiteBlack()
        {
            foreach (FrameworkElement child in this.Children)
            {
                var vm = child.DataContext as DocumentViewModel;
                vm.IsInvertColor = IsReverseWhiteBlack;
            }
        }

        protected void UpdateVerticalMirror()
        {
            foreach (FrameworkElement child in this.Children)
            {
                var vm = child.DataContext as DocumentViewModel;
                vm.IsVerticalMirror = IsVerticalMirror;
            }
        }

        /// <summary>
        /// Virtual, so subclasses can build the cells differently. The size, spacer rows and spacer
        /// columns follow the same rules as the grid viewer: N cells make 2N-1 definitions, and
        /// cells sit on even indices.
        /// </summary>
        public virtual void Initialize(DocumentViewModel docVM)
        {
            this.DocVM = docVM;
            DataContext = docVM;
            Children.Clear();
            RowDefinitions.Clear();
            ColumnDefinitions.Clear();
            this.Width = (DocVM.ColumnCount * DocVM.RenderWidth + (DocVM.ColumnCount - 1) * DocVM.ColumnSpace) * DocVM.LayoutScale;
            this.Height = (DocVM.RowCount * DocVM.RenderHeight + (DocVM.RowCount - 1) * DocVM.RowSpace) * DocVM.LayoutScale;

            // The handlers are removed before they are added, so calling Initialize again with the
            // same view model does not subscribe twice. Removing a handler that was never added
            // does nothing.
            docVM.PageNumberChanged -= DocumentViewModel_PageNumberChanged;
            docVM.IncreaseCountChanged -= DocumentViewModel_IncreaseCountChanged;

            docVM.PageNumberChanged += DocumentViewModel_PageNumberChanged;
            docVM.IncreaseCountChanged += DocumentViewModel_IncreaseCountChanged;
            // This list is rebuilt below in step with Children; SetLayoutScale reads it to refresh
            // the clips.
            _documentViewers.Clear();

            for (var i = 0; i < DocVM.ActualRowCount; i++)
            {
                if (i != 0)
                {
                    var rowSpace = new RowDefinition();
                    rowSpace.Height = new GridLength(docVM.RowSpace*docVM.LayoutScale, GridUnitType.Star);
                    RowDefinitions.Add(rowSpace);
                }
                var row = new RowDefinition();
                row.Height = new GridLength(docVM.RenderHeight * docVM.LayoutScale, GridUnitType.Star);
                RowDefinitions.Add(row);
            }
            for (var j = 0; j < DocVM.ActualColumnCount; j++)
            {
                if (j != 0)
                {
                    var columnSpace = new ColumnDefinition();
                    columnSpace.Width = new GridLength(docVM.ColumnSpace * docVM.LayoutScale, GridUnitType.Star);
                    ColumnDefinitions.Add(columnSpace);
                }
                var column = new ColumnDefinition();
                column.Width = new GridLength(docVM.RenderWidth * docVM.LayoutScale, GridUnitType.Star);
                ColumnDefinitions.Add(column);
            }
            for (var i = 0; i < DocVM.ActualRowCount; i++)
            {
                for (var j = 0; j < DocVM.ActualColumnCount; j++)
                {
                    var row = i * 2;
                    var col = j * 2;
                    // The viewer gets no DataContext of its own and inherits the clone through the
                    // wrapper, which is how SetLayoutScale later finds its view model.
                    var grid = new Grid();
                    var viewer = new DocumentViewer();
                    var vm = docVM.Clone();
                    vm.LayoutScale = docVM.LayoutScale;
                    vm.ResizeMode = DocumentResizeMode.None;
                    vm.IsPrintView = docVM.IsPrintView;
                    vm.IsGridView = true;
                    vm.ColumnIndex = j;
                    vm.RowIndex = i;
                    vm.IsInvertColor = docVM.IsInvertColor;
                    vm.PageNumber = DocVM.PageNumber;
                    vm.AutoIncreaseCount = DocVM.AutoIncreaseCount;
                    vm.IsVerticalMirror = DocVM.IsVerticalMirror;
                    viewer.Clip = vm.GetActualShapeGeometry();
                    // The background is added first, so the viewer, added after it, draws on top.
                    var bg = new EditBackgroundGridView();
                    grid.Children.Add(bg);
                    grid.Children.Add(viewer);
                    grid.DataContext = vm;
                    Grid.SetColumn(grid, col);
                    Grid.SetRow(grid, row);
                    Children.Add(grid);
                    _documentViewers.Add(viewer);
                }
            }
        }

        private List<DocumentViewer> _documentViewers = new List<DocumentViewer>();

        /// <summary>
        /// The row and column definitions are not rebuilt. Every star weight was multiplied by the
        /// same scale, so their ratios stay the same, and only the total Width and Height change.
        /// For example, 2 columns of 100 with a gap of 10 at scale 1.5 give (200 + 10) * 1.5 = 315.
        /// </summary>
        public void SetLayoutScale(double scale)
        {
            this.Width = (DocVM.ColumnCount * DocVM.RenderWidth + (DocVM.ColumnCount - 1) * DocVM.ColumnSpace) * scale;
            this.Height = (DocVM.RowCount * DocVM.RenderHeight + (DocVM.RowCount - 1) * DocVM.RowSpace) * scale;
            foreach (FrameworkElement child in Children)
            {
                var viewModel = child.DataContext as DocumentViewModel;
                viewModel.LayoutScale = scale;
            }
            // The clips are recomputed only after each clone's LayoutScale has been updated, so
            // GetActualShapeGeometry sees the new scale.
            foreach (DocumentViewer child in _documentViewers)
            {
                var viewModel = child.DataContext as DocumentViewModel;
                if (viewModel != null)
                {
                    child.Clip = viewModel.GetActualShapeGeometry();
                }
            }
        }

        /// <summary>
        /// Copies the current DocVM.AutoIncreaseCount into every cell through UIAction.Run.
        /// </summary>
        private void DocumentViewModel_IncreaseCountChanged(object sender, EventArgs e)
        {
            UIAction.Run(() => UpdateIncreaseCount(DocVM.AutoIncreaseCount));
        }

        /// <summary>
        /// DocVM is checked inside the action, so nothing runs if DocVM is null at the time the
        /// action executes.
        /// </summary>
        private void DocumentViewModel_PageNumberChanged(object sender, EventArgs e)
        {
            UIAction.Run(() =>
            {
                if (DocVM != null)
                {
                    UpdatePageNumber(DocVM.PageNumber);
                }
            });
        }

        public DocumentViewModel DocVM { get; protected set; }

        /// <summary>
        /// Children whose DataContext is not a DocumentViewModel are skipped.
        /// </summary>
        public void UpdatePageNumber(int pageNumber)
        {
            foreach (FrameworkElement child in Children)
            {
                var vm = child.DataContext as DocumentViewModel;
                if (vm != null)
                {
                    vm.PageNumber = pageNumber;
                }
            }
        }

        public void UpdateIncreaseCount(int increaseCount)
        {
            foreach (FrameworkElement child in Children)
            {
                var viewmodel = child.DataContext as DocumentViewModel;
                viewmodel.AutoIncreaseCount = increaseCount;
            }
        }

        /// <summary>
        /// Only the cell clones are disposed here. The steps run in order, and an exception stops
        /// the steps that remain; it is logged through LogUtil.Log instead of being thrown.
        /// </summary>
        public virtual void Dispose()
        {
            try
            {

                foreach (FrameworkElement child in Children)
                {
                    var vm = child.DataContext as DocumentViewModel;
                    vm.Dispose();
                }

                this._documentViewers.Clear();
                this.Children.Clear();
                DataContext = null;
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }
    }
}
