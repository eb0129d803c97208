/*
 * Fits a label-sheet preview into its host grid while keeping the sheet's aspect ratio, and scales
 * the dimension tip grids to match. The label view model comes from the data context. Load, every
 * layout pass and changes to layout properties all lead to UpdatePreviewBoxLayout, which waits
 * until the control is loaded and visible. The sheet's size is built from counts, item sizes,
 * spacing and margins, and is swapped for quarter-turn rotations before fitting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Norlenex.Documents.ViewModels;
using Norlenex.ViewModels;
using Utils;

namespace Norlenex.Views.Templates
{
    /// <summary>
    /// PreviewControl.xaml 的交互逻辑
    /// </summary>
    public partial class PreviewControl : UserControl
    {
        /// <summary>
        /// Names of view-model properties whose change forces a re-layout; changes to any other
        /// property are ignored.
        /// </summary>
        private List<string> _layoutPropertys = new List<string>()
        {
            "Width", "Height", "PreviewLayoutHeight", "CreateHeight", "DisplayHeight",
            "RotateAngle", "RowSpace", "RowCount", "ColumnCount", "ColumnSpace",
            "MarginLeft", "MarginTop", "MarginRight", "MarginBottom"
        };

        public PreviewControl()
        {
            InitializeComponent();
            // Together these hooks cover a view model that arrives before or after load, and later
            // resizes of the host.
            DataContextChanged += PreviewControl_DataContextChanged;
            this.LayoutUpdated +=new EventHandler(PreviewControl_LayoutUpdated);
            Loaded += PreviewControl_Loaded;
        }

        private void PreviewControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdatePreviewBoxLayout();
        }

        private void PreviewControl_LayoutUpdated(object sender, EventArgs e)
        {
            UpdatePreviewBoxLayout();
        }

        private void PreviewControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _labelViewModel = this.DataContext as LabelViewModel;
            if (_labelViewModel != null)
            {
                // Before load this pass is skipped, and the Loaded handler performs the first one.
                if (IsLoaded && IsVisible)
                {
                    UpdatePreviewBoxLayout();
                }
                // Removing the handler first keeps exactly one subscription when the same view
                // model is assigned again.
                _labelViewModel.PropertyChanged -= _labelViewModel_PropertyChanged;
                _labelViewModel.PropertyChanged += _labelViewModel_PropertyChanged;
            }

        }

        private void _labelViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_layoutPropertys.Contains(e.PropertyName))
            {
                UpdatePreviewBoxLayout();
            }
        }


        /// <summary>
        /// This is null whenever the data context is not a LabelViewModel, and then every update
        /// does nothing.
        /// </summary>
        private LabelViewModel _labelViewModel;
        private void UpdatePreviewBoxLayout()
        {
            if (_labelViewModel == null)
            {
                return;
            }
            UIAction.Run(() =>
            {
                try
                {
                    if (!IsLoaded)
                    {
                        return;
                    }
                    if (!IsVisible)
                    {
                        return;
                    }
                    if (double.IsNaN(ActualHeight))
                    {
                        return;
                    }
                    if (double.IsNaN(ActualWidth))
                    {
                        return;
                    }
                    //LeftGrid

                    var gridWidth = LeftGrid.ActualWidth - HeightLabelColumn.Width.Value;//布局区域的宽度
                    // Width and height both exclude the caption column and row, so the fit uses
                    // only the free area.
                    var gridHeight = LeftGrid.ActualHeight - WidthLabelRow.Height.Value;//布局区域的高度
                    var gridProportion = gridWidth / gridHeight;//布局区域的长宽比例
                    var layoutHeight = _labelViewModel.PreviewLayoutHeight;//预览单个item的高度
                    // For example, 2 columns of width 50 with column space 10 and margins of 5 and
                    // 5 give 100 + 10 + 10 = 120, since there is one fewer gap than columns.
                    var layoutWidth = _labelViewModel.ColumnCount*_labelViewModel.Width +
                                      (_labelViewModel.ColumnCount - 1)*_labelViewModel.ColumnSpace
                                      + _labelViewModel.MarginLeft + _labelViewModel.MarginRight;//预览总宽度
                    // For example, 3 rows of 30 with row space 5 and margins of 5 and 5 give 90 +
                    // 10 + 10 = 110.
                    var layoutTotalHeight = _labelViewModel.RowCount*layoutHeight +
                                            (_labelViewModel.RowCount - 1)*_labelViewModel.RowSpace
                                            + _labelViewModel.MarginTop + _labelViewModel.MarginBottom;//预览总高度

                    // Only exact quarter turns swap the extents; 180 and every other angle keep
                    // the unrotated orientation.
                    if (_labelViewModel.RotateAngle == 90 || _labelViewModel.RotateAngle == 270)
                    {
                        var swapWidth = layoutWidth;
                        layoutWidth = layoutTotalHeight;
                        layoutTotalHeight = swapWidth;
                    }
                    var totalProportion = layoutWidth/layoutTotalHeight;//预览的长宽比例
                    double previeWidth = 0;
                    double previeHeight = 0;
                    // If the free area is relatively wider than the sheet, the fit is by height,
                    // otherwise by width. For example, an area of 400x300 (1.33) and a sheet of
                    // 120x110 (1.09) fit by height, giving 327.3x300.
                    if (gridProportion >= totalProportion)
                    {
                        previeHeight = gridHeight;
                        previeWidth = gridHeight*totalProportion;
                    }
                    else
                    {
                        previeWidth = gridWidth;
                        previeHeight = gridWidth/totalProportion;
                    }

                    // Because the aspect ratio is preserved, this factor equals the vertical scale
                    // too, so heights are scaled with it; in the example it is 327.3/120, about
                    // 2.73.
                    var scaleX = previeWidth/layoutWidth;//预览比例系数

                    PreviewViewBox.Width = previeWidth;
                    PreviewViewBox.Height = previeHeight;

                    // These margins stay in sheet units, while the tip grid margins below are
                    // multiplied by the scale.
                    LabelPreviewGrid.Margin = new Thickness(_labelViewModel.MarginLeft, _labelViewModel.MarginTop,
                        _labelViewModel.MarginRight, _labelViewModel.MarginBottom);//设置外边缘布局,完成

                    WidthTipGrid.Width = _labelViewModel.DisplayWidth*scaleX;
                    WidthTipGrid.Margin = new Thickness(0, 0, _labelViewModel.MarginRight*scaleX, 0);

                    HeightTipGrid.Height = _labelViewModel.DisplayHeight*scaleX;
                    HeightTipGrid.Margin = new Thickness(0, _labelViewModel.MarginTop*scaleX, 0, 0);

                    ColumnSpaceTipGrid.Width = _labelViewModel.DisplayColumnSpace*scaleX;
                    RowSpaceTipGrid.Height = _labelViewModel.DisplayRowSpace*scaleX;
                }
                catch (Exception e)
                {
                    // A failure is logged and swallowed, so the sizes from the previous pass
                    // remain.
                    LogUtil.Log(e, "");
                }
            });
        }
    }
}
