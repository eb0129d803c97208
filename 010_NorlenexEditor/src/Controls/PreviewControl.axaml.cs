/*
 * Fits a preview box to the left grid area so the whole label sheet described by a LabelViewModel
 * keeps its aspect ratio, and sizes the dimension tip grids to the same scale. A recalculation
 * runs when the control loads, after each layout pass, when the data context changes, and when one
 * of the listed layout properties changes. Each run is posted through UIAction.Run and does
 * nothing unless the control is loaded and visible with real bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using norlenex.Editor.ViewModels;
using norlenex.Util;

namespace norlenex.Editor.Controls;

public partial class PreviewControl : UserControl
{
    /// <summary>
    /// Null whenever DataContext is not a LabelViewModel, which makes UpdatePreviewBoxLayout return
    /// at once.
    /// </summary>
    private LabelViewModel _labelViewModel;
    
    public PreviewControl()
    {
        InitializeComponent();
        DataContextChanged += PreviewControl_DataContextChanged;
        LayoutUpdated += PreviewControl_LayoutUpdated;
        Loaded += PreviewControl_Loaded;
    }
    
    private void PreviewControl_Loaded(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        UpdatePreviewBoxLayout();
    }

    private void PreviewControl_LayoutUpdated(object sender, EventArgs e)
    {
        UpdatePreviewBoxLayout();
    }
    
    private void PreviewControl_DataContextChanged(object? sender, EventArgs e)
    {
        _labelViewModel = this.DataContext as LabelViewModel;
        if (_labelViewModel != null)
        {
            if (IsLoaded && IsVisible)
            {
                UpdatePreviewBoxLayout();
            }

            // Removing the handler before adding it keeps a single subscription when the same view
            // model is assigned again.
            _labelViewModel.PropertyChanged -= _labelViewModel_PropertyChanged;
            _labelViewModel.PropertyChanged += _labelViewModel_PropertyChanged;
        }
    }

    /// <summary>
    /// Only changes to these property names trigger a recalculation; any other property change is
    /// ignored.
    /// </summary>
    private List<string> _layoutPropertys = new List<string>()
    {
        nameof(LabelViewModel.Width),
        nameof(LabelViewModel.Height),
        nameof(LabelViewModel.RotateAngle),
        nameof(LabelViewModel.RowSpace),
        nameof(LabelViewModel.RowCount),
        nameof(LabelViewModel.ColumnCount),
        nameof(LabelViewModel.ColumnSpace),
        nameof(LabelViewModel.MarginLeft),
        nameof(LabelViewModel.MarginTop),
        nameof(LabelViewModel.MarginRight),
        nameof(LabelViewModel.MarginBottom)
    };
    
    private void _labelViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (_layoutPropertys.Contains(e.PropertyName))
        {
            UpdatePreviewBoxLayout();
        }
    }

    private void UpdatePreviewBoxLayout()
    {
        // Nothing can be sized before a view model is set.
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

                // NaN bounds mean there is no usable size yet, so the previous box size is kept.
                if (double.IsNaN(this.Bounds.Height))
                {
                    return;
                }
                
                if (double.IsNaN(this.Bounds.Width))
                {
                    return;
                }

                // Takes 40 off each dimension of the left grid before fitting, so the box never
                // fills it completely.
                double viewWidth = this.LeftGrid.Bounds.Width - 40;
                double viewHeight = this.LeftGrid.Bounds.Height - 40;
                
                double viewRatio = viewWidth / viewHeight;

                // Adds the cells, the gaps between them (one fewer than the cells) and both
                // margins, e.g. 3 columns of width 40 with spacing 2 and margins 1 and 1 give 120
                // + 4 + 2 = 126.
                double labelContentWidth = _labelViewModel.ColumnCount * _labelViewModel.Width + (_labelViewModel.ColumnCount - 1) * _labelViewModel.ColumnSpace +
                                           _labelViewModel.MarginLeft + _labelViewModel.MarginRight;
                double labelContentHeight = _labelViewModel.RowCount * _labelViewModel.Height + (_labelViewModel.RowCount - 1) * _labelViewModel.RowSpace +
                                            _labelViewModel.MarginTop + _labelViewModel.MarginBottom;
                
                double labelWidth = labelContentWidth;
                double labelHeight = labelContentHeight;
                
                // A quarter turn swaps the sheet's width and height on screen; any other angle
                // keeps them as they are.
                if (_labelViewModel.RotateAngle == 90 || _labelViewModel.RotateAngle == 270)
                {
                    labelWidth = labelContentHeight;
                    labelHeight = labelContentWidth;
                }
                
                double labelRatio = labelWidth / labelHeight;
                
                double boxWidth = 0;
                double boxHeight = 0;
                
                // The limiting side decides the fit: a 400 by 300 view (ratio 1.33) and a 126 by
                // 60 sheet (ratio 2.1) take the else branch, giving a box of 400 by about 190.5.
                if (viewRatio >= labelRatio)
                {
                    boxHeight = viewHeight;
                    boxWidth = viewHeight * labelRatio;
                }
                else
                {
                    boxWidth = viewWidth;
                    boxHeight = viewWidth / labelRatio;
                }

                // Pixels per label unit; in the example above this is 400 / 126, about 3.17. The
                // tip grids below use it.
                double ratio = boxWidth / labelWidth;
                
                PreviewViewBox.Width = boxWidth;
                PreviewViewBox.Height = boxHeight;

                ////设置边距
                LabelPreviewGrid.Margin = new Thickness(_labelViewModel.MarginLeft, _labelViewModel.MarginTop, _labelViewModel.MarginRight, _labelViewModel.MarginBottom);
                
                //设置尺寸箭头
                WidthTipGrid.Width = _labelViewModel.DisplayWidth * ratio;
                // Tip sizes use the Display values, and the right and top margins are scaled so
                // the arrows line up with the scaled sheet.
                WidthTipGrid.Margin = new Thickness(0, 0, _labelViewModel.MarginRight * ratio, 0);
                
                HeightTipGrid.Height = _labelViewModel.DisplayHeight * ratio;
                HeightTipGrid.Margin = new Thickness(0, _labelViewModel.MarginTop * ratio, 0, 0);
                
                ColumnSpaceTipGrid.Width = _labelViewModel.DisplayColumnSpace * ratio;
                RowSpaceTipGrid.Height = _labelViewModel.DisplayRowSpace * ratio;
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown, so a failed pass leaves the previous
                // sizes in place.
                Log.Error($"Error:{e}");
            }
        });
    }
}
