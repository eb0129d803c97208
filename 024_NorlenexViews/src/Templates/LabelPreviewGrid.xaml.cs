/*
 * Lays out a preview sheet of labels as a grid of RowCount by ColumnCount cells, each a white
 * Border clipped to the document shape and showing the bound BackgroundImage. It takes a
 * LabelViewModel from its DataContext when loaded or when the DataContext changes, and subscribes
 * to that view model's PropertyChanged. It then calls Run on a LazyBackgroundWorker built around
 * StartInitialize, which hands Initialize to UIAction.Run to rebuild rows, columns and cells.
 * Count or printer-series changes trigger both a rebuild and UpdateSize, while size, spacing or
 * shape changes only call UpdateSize on the existing cells. Even grid indexes hold labels and odd
 * ones are gaps bound to RowSpace or ColumnSpace.
 */
using Norlenex.Documents;
using Norlenex.ViewModels;
using Utils;
using Utils.MVVM;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Norlenex.Documents.ViewModels;

namespace Norlenex.Views.Templates
{
    public class LabelPreviewGrid : Grid
    {
        /// <summary>
        /// Built with StartInitialize as its work; each rebuild trigger in this class calls its
        /// Run.
        /// </summary>
        private LazyBackgroundWorker _backgroundWorker;

        public LabelPreviewGrid()
        {
            _backgroundWorker = new LazyBackgroundWorker(StartInitialize);
            Loaded += LabelPreviewGrid_Loaded;
            DataContextChanged += LabelPreviewGrid_DataContextChanged;
        }

        private void LabelPreviewGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(DataContext != null && DataContext is LabelViewModel)
            {
                LabelViewModel = DataContext as LabelViewModel;             
                // Removing before adding means a view model picked up again here or in Loaded gets
                // only one handler attached.
                LabelViewModel.PropertyChanged -= LabelViewModel_PropertyChanged;
                LabelViewModel.PropertyChanged += LabelViewModel_PropertyChanged;
                _backgroundWorker.Run();
            }
        }

        private void LabelPreviewGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if(DataContext != null)
            {             
                // The as cast yields null for any other DataContext type, and then nothing is
                // subscribed or built.
                LabelViewModel labelViewModel = DataContext as LabelViewModel;
                if(labelViewModel != null)
                {
                    LabelViewModel = labelViewModel;
                    LabelViewModel.PropertyChanged -= LabelViewModel_PropertyChanged;
                    LabelViewModel.PropertyChanged += LabelViewModel_PropertyChanged;
                    _backgroundWorker.Run();
                }
            }
        }

        private void LabelViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // These properties change how many rows or columns exist, or the printer series, so
            // the grid is rebuilt and sizes are updated too.
            if(e.PropertyName == "RowCount" || e.PropertyName == "ColumnCount" || e.PropertyName == "PrinterSeries")
            {               
                _backgroundWorker.Run();
                UIAction.Run(UpdateSize);
            }
            else if(e.PropertyName == "Width" || e.PropertyName == "Height" || e.PropertyName == "PreviewLayoutHeight" || e.PropertyName == "CreateHeight" || e.PropertyName == "ColumnSpace" || e.PropertyName == "RowSpace" || e.PropertyName == "DocumentShape")
            {
                // These properties only change dimensions, spacing or clip shape, so the existing
                // cells are resized without rebuilding.
                UIAction.Run(UpdateSize);
            }
        }

        private void UpdateSize()
        {
            if(LabelViewModel == null)
            {
                return;
            }

            double width = LabelViewModel.Width;
            double height = LabelViewModel.PreviewLayoutHeight;
            // Total width is the label columns plus the gaps between them; for example, 3 columns
            // of width 50 with ColumnSpace 5 give 3*50 + 2*5 = 160.
            Width = LabelViewModel.ColumnCount * width + (LabelViewModel.ColumnCount - 1) * LabelViewModel.ColumnSpace;
            Height = LabelViewModel.RowCount * height + (LabelViewModel.RowCount - 1) * LabelViewModel.RowSpace;

            // Only even indexes are label rows; odd spacer rows keep their RowSpace binding and
            // are left alone.
            for (int i = 0; i < RowDefinitions.Count; i++)
            {
                if(i % 2 == 0)
                {
                    RowDefinitions[i].Height = new GridLength(height);
                }
               
            }

            for (int i = 0; i < ColumnDefinitions.Count; i++)
            {
                if(i % 2 == 0)
                {
                    ColumnDefinitions[i].Width = new GridLength(width);
                }               
            }

            foreach(UIElement uelement in Children)
            {               
                Border border = uelement as Border;
                if(border != null)
                {                   
                    // Bindings on these properties are removed so that the local values assigned
                    // below take effect.
                    BindingOperations.ClearBinding(border, WidthProperty);
                    BindingOperations.ClearBinding(border, HeightProperty);
                    BindingOperations.ClearBinding(border, ClipProperty);
                    border.Width = width;
                    border.Height = height;
                    border.Background = Brushes.White;
                    // The clip is recreated because the size and DocumentShape may both have
                    // changed.
                    border.Clip = CreatePreviewClip(width, height);
                }
            }
        }

        private void StartInitialize()
        {
            // Nothing is queued until a view model has been captured from the DataContext.
            if(LabelViewModel == null)
            {
                return;
            }
            
            UIAction.Run(Initialize);       
        }

        protected void Initialize()
        {
            // Everything is cleared first, so a rebuild with fewer rows or columns leaves no stale
            // definitions or cells behind.
            Children.Clear();
            RowDefinitions.Clear();
            ColumnDefinitions.Clear();

            double width = LabelViewModel.Width;
            double height = LabelViewModel.PreviewLayoutHeight;

            Width = LabelViewModel.ColumnCount * width + (LabelViewModel.ColumnCount - 1) * LabelViewModel.ColumnSpace;
            Height = LabelViewModel.RowCount * height + (LabelViewModel.RowCount - 1) * LabelViewModel.RowSpace;

            for(int i = 0; i < LabelViewModel.RowCount; i++)
            {
                // A spacer row goes before every row except the first, so N label rows produce
                // 2N-1 row definitions.
                if(i != 0)
                {
                    RowDefinition rowDefinitionSpace = new RowDefinition();
                    // The path binding resolves against the inherited DataContext, so the gap
                    // follows RowSpace without a rebuild.
                    rowDefinitionSpace.SetBinding(RowDefinition.HeightProperty, "RowSpace");
                    RowDefinitions.Add(rowDefinitionSpace);
                }
                RowDefinition rowDefinition = new RowDefinition();
                rowDefinition.Height = new GridLength(height);
                RowDefinitions.Add(rowDefinition);
            }

            for (int j = 0; j < LabelViewModel.ColumnCount; j++)
            {
                if (j != 0)
                {
                    ColumnDefinition columnDefinitionSpace = new ColumnDefinition();
                    columnDefinitionSpace.SetBinding(ColumnDefinition.WidthProperty, "ColumnSpace");
                    ColumnDefinitions.Add(columnDefinitionSpace);
                }
                ColumnDefinition columnDefinition = new ColumnDefinition();
                columnDefinition.Width = new GridLength(width);
                ColumnDefinitions.Add(columnDefinition);
            }

            for(int i = 0; i < LabelViewModel.RowCount;i++)
            {
                for(int j = 0; j < LabelViewModel.ColumnCount; j ++)
                {
                    // Doubling skips the spacer indexes; for example, label row 1, column 2 sits
                    // at grid row 2, column 4.
                    int realRow = i * 2;
                    int realColumn = j * 2;
                    Border child = new Border();
                    child.Width = width;
                    child.Height = height;
                    child.Background = Brushes.White;
                    child.Clip = CreatePreviewClip(width, height);
                    Image image = new Image();
                    image.Stretch = System.Windows.Media.Stretch.Fill;
                    // Every cell binds to the same BackgroundImage path on the inherited
                    // DataContext, stretched to fill the label.
                    image.SetBinding(Image.SourceProperty, "BackgroundImage");
                    child.Child = image;
                    SetColumn(child, realColumn);
                    SetRow(child, realRow);
                    Children.Add(child);
                }
            }
            
        }

        private Geometry CreatePreviewClip(double width, double height)
        {
            // Null means no clipping; this is returned when there is no view model or either
            // dimension is zero or negative.
            if (LabelViewModel == null || width <= 0 || height <= 0)
            {
                return null;
            }

            switch (LabelViewModel.DocumentShape)
            {
                case DocumentShape.RoundRect:
                    // Corners are rounded with a radius of 2 on both axes.
                    return new RectangleGeometry(new Rect(0, 0, width, height), 2, 2);
                case DocumentShape.Ellipse:
                    return new EllipseGeometry(new Rect(0, 0, width, height));
                case DocumentShape.Circle:
                    // The circle uses the shorter side and is centred; for example, width 60 and
                    // height 40 give diameter 40 at x 10, y 0.
                    double diameter = System.Math.Min(width, height);
                    double x = (width - diameter) / 2;
                    double y = (height - diameter) / 2;
                    return new EllipseGeometry(new Rect(x, y, diameter, diameter));
                case DocumentShape.Rectangle:
                default:
                    return new RectangleGeometry(new Rect(0, 0, width, height));
            }
        }

        /// <summary>
        /// Assigned from the DataContext by the Loaded and DataContextChanged handlers; every build
        /// and resize step reads from it.
        /// </summary>
        public LabelViewModel LabelViewModel
        {
            get; protected set;
        }
    }
}
