/*
 * Shows the print window for tube labels, wiring the view model's callback that renders each
 * paragraph into a control and closing the window when printing is cancelled. On close it notifies
 * the view model that printing completed, disposes it and drops the reference. The selected
 * paragraph's preview is fitted into LeftGrid: GetBasePreviewScale finds the ratio that fits the
 * paragraph, with width and height swapped when it is rotated, and SetScale multiplies that ratio
 * by the user zoom Scale to size the preview box and the width and height tip grids. SetScale
 * reruns on load, whenever LeftGrid's size changes, and on each accepted zoom change.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using norlenex.Editor.ViewModels;
using norlenex.Editor.ViewModels.Navigates;
using norlenex.Editor.Models;
using norlenex.Editor.Services;
using norlenex.Util;
using System;
using Avalonia.Media;
using Norlenex.Document.Views;
using norlenex.Editor.Controls;
using Avalonia;
using norlenex.Print;
using Avalonia.Controls.Documents;
using Avalonia.Threading;

namespace norlenex.Editor
{
    public partial class TubeLabelPrintView : SimpleWindow
    {
        /// <summary>
        /// Last measured LeftGrid size; null until the first layout pass, so the first
        /// LayoutUpdated always rescales.
        /// </summary>
        private Size? _lastLeftGridSize;
        /// <summary>
        /// User zoom applied on top of the fit ratio; 1 means the paragraph just fits, and the
        /// Scale setter keeps it within MinScale to MaxScale.
        /// </summary>
        private double _scale = 1;
        private const double MaxScale = 3;
        private const double MinScale = 0.3;
        TubeLabelPrintViewModel _viewModel;
        /// <summary>
        /// The print window of a tube-marking label: the view model draws each paragraph through
        /// this view's tube print UI.
        /// </summary>
        public TubeLabelPrintView(TubeLabelPrintViewModel viewModel) : this()
        {
            _viewModel = viewModel;
            DataContext = viewModel;
            // The view model calls this back to obtain a rendered control for a paragraph at a
            // given scale.
            viewModel.GetTubePrintUIHandler = GetTubePrintUIHandler;
            viewModel.PrintCanceled += _viewModel_PrintCanceled;
            Loaded += PrintLabelView_Loaded;
            Closed += PrintLabelView_Closed;
        }

        /// <summary>
        /// 根据配置动态创建试管打印UI
        /// </summary>
        private Control GetTubePrintUIHandler(ParagraphViewModel paragraphViewModel, double scale)
        {
            paragraphViewModel.LayoutScale = scale;
            paragraphViewModel.IsReadOnly = true;
            paragraphViewModel.IsPreview = false;
            paragraphViewModel.IsPrintView = true;
            paragraphViewModel.IsReadOnly = true;
            var documentViewer = new DocumentViewer() { Background = Brushes.White };
            documentViewer.DataContext = paragraphViewModel;
            documentViewer.Show690Line = _viewModel.Show690Line;
            // Arranging at the paragraph's edit size and updating layout gives the viewer a
            // laid-out size before it is returned.
            documentViewer.Arrange(new Rect(0, 0, paragraphViewModel.EditWidth, paragraphViewModel.EditHeight));
            documentViewer.UpdateLayout();
            return documentViewer;
        }

        private void _viewModel_PrintCanceled(object? sender, EventArgs e)
        {
            UIAction.Run(() =>
            {
                Close();
                return;
            });
        }

        private void PrintButton_Click(object? sender, RoutedEventArgs e)
        {
            // When login is required for printing and the user is not logged in, this opens the
            // login and stops.
            if (AppViewModel.Instance.RequireLoginWhenPrinting && !AppViewModel.Instance.User.IsLogined)
            {
                ViewModels.Navigates.Commands.Login();
                return;
            }
        }

        private void PrintLabelView_Closed(object? sender, EventArgs e)
        {
            // Completion is reported before Dispose; clearing the field afterwards makes
            // GetBasePreviewScale and SetScale return early if they still run.
            _viewModel.OnPrintCompleted();
            _viewModel.Dispose();
            _viewModel = null;
        }

        private void PrintLabelView_Loaded(object? sender, RoutedEventArgs e)
        {
            SetScale(Scale);
        }

        private void LeftGrid_LayoutUpdated(object? sender, EventArgs e)
        {
            var currentsize = new Size(LeftGrid.Bounds.Width, LeftGrid.Bounds.Height);
            // LayoutUpdated fires on every layout pass, including those SetScale itself causes, so
            // rescaling only on a real size change avoids repeated work.
            if (_lastLeftGridSize != null && currentsize == _lastLeftGridSize.Value) return;
            _lastLeftGridSize = currentsize;
            SetScale(Scale);
        }

        private void MainWindow_MouseWheel(object? sender, PointerWheelEventArgs e)
        {
            // Zoom only with Ctrl held; a positive Y delta zooms in, anything else, including
            // zero, zooms out.
            if ((e.KeyModifiers & KeyModifiers.Control) != 0)
            {
                if (e.Delta.Y > 0)
                {
                    ZoomIn();
                }
                else
                {
                    ZoomOut();
                }
            }
        }

        private double GetBasePreviewScale()
        {
            // Zero means no usable ratio, which SetScale treats as a reason to leave the preview
            // unchanged.
            if (_viewModel == null) return 0;

            var tubeGrid = LeftGrid;
            var paragraph = _viewModel.SelectedParagraph;
            if (paragraph == null) return 0;

            // Leaves 40 for padding on each axis; e.g. an 840x540 grid gives 800x500 of space.
            double availableWidth = tubeGrid.Bounds.Width - 40;
            double availableHeight = tubeGrid.Bounds.Height - 40;

            if (availableWidth <= 0 || availableHeight <= 0) return 0;

            double docWidth = paragraph.GridWidth;
            double docHeight = paragraph.GridHeight;

            // 如果需要旋转，则宽高对换
            if (paragraph.RotateAngle == 90 || paragraph.RotateAngle == 270)
            {
                docWidth = paragraph.GridHeight;
                docHeight = paragraph.GridWidth;
            }

            if (docWidth <= 0 || docHeight <= 0) return 0;

            // 计算让文档刚好装下的缩放比 (1.0 缩放显示)
            double docAspectRatio = docWidth / docHeight;
            double availableAspectRatio = availableWidth / availableHeight;

            double targetWidth = 0;
            double targetHeight = 0;

            // Space wider than the document in proportion means height limits; e.g. a 100x400
            // document in 800x500 gives targetHeight 500 and returns 1.25, while a 400x100
            // document is width-limited and returns 800/400 = 2.
            if (availableAspectRatio > docAspectRatio)
            {
                targetHeight = availableHeight;
                targetWidth = targetHeight * docAspectRatio;
            }
            else
            {
                targetWidth = availableWidth;
                targetHeight = targetWidth / docAspectRatio;
            }
            return targetWidth / docWidth;
        }
        public double Scale { 
            get => _scale; 
            set
            {
                // Out-of-range values are ignored rather than clamped, so zoom stops short of the
                // limits; e.g. 2.9 * 1.1 = 3.19 is rejected and Scale stays 2.9.
                if (value >= MinScale && value <= MaxScale)
                {
                    _scale = value;
                    SetScale(_scale);
                }
            }
        }

        public void SetScale(double scale)
        {
            try
            {
                // The fit ratio is recomputed on every call, so the zoom stays relative to the
                // current window size.
                double baseScale = GetBasePreviewScale();
                if (_viewModel == null) return;

                var paragraph = _viewModel.SelectedParagraph;
                if (paragraph == null) return;

                // A zero, NaN or infinite ratio leaves the previous sizes in place.
                if (baseScale <= 0 || double.IsNaN(baseScale) || double.IsInfinity(baseScale)) return;

                double currentWidth = paragraph.GridWidth;
                double currentHeight = paragraph.GridHeight;
                double currentRenderWidth = paragraph.RenderWidth;
                double currentRenderHeight = paragraph.RenderHeight;

                // Rotation by 90 or 270 swaps both the grid and render dimensions, matching the
                // swap in GetBasePreviewScale.
                if (paragraph.RotateAngle == 90 || paragraph.RotateAngle == 270)
                {
                    currentWidth = paragraph.GridHeight;
                    currentHeight = paragraph.GridWidth;
                    currentRenderWidth = paragraph.RenderHeight;
                    currentRenderHeight = paragraph.RenderWidth;
                }

                // ComputedScale 就是之前所说的 Scale
                double ComputedScale = baseScale * scale;

                // Tip grids use the render size and margins times LayoutScale, while the preview
                // box below uses the grid size alone.
                WidthTipGrid.Width = currentRenderWidth * paragraph.LayoutScale * ComputedScale;
                HeightTipGrid.Height = currentRenderHeight * paragraph.LayoutScale * ComputedScale;

                // Rounded to whole units so the preview box is not sized to fractions.
                PreviewViewBox.Width = Math.Round(currentWidth * ComputedScale);
                PreviewViewBox.Height = Math.Round(currentHeight * ComputedScale);

                // fix edit area cannot offset
                WidthTipGrid.Margin = new Thickness(0, 0, paragraph.MarginRight * ComputedScale * paragraph.LayoutScale, 0);
                HeightTipGrid.Margin = new Thickness(0, paragraph.MarginTop * ComputedScale * paragraph.LayoutScale, 0, 0);


                // The preview grid is revealed only after the first sizing that succeeds.
                if (!LabelPrivewGrid.IsVisible) LabelPrivewGrid.IsVisible = true;
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so a failed rescale does not break layout or
                // input handling.
                Log.Error($"Error:{ex}");
            }
        }

        private void RestoreButton_Click(object? sender, RoutedEventArgs e)
        {
            // Zoom 1 returns the preview to the plain fit ratio.
            Scale = 1;
        }

        private void ZoomOutButton_Click(object? sender, RoutedEventArgs e)
        {
            ZoomOut();
        }
        private void ZoomOut()
        {
            // The 0.9 and 1.1 steps are not inverses: zooming in then out from 1 gives 0.99.
            Scale *= 0.9;
        }

        private void ZoomInButton_Click(object? sender, RoutedEventArgs e)
        {
            ZoomIn();
        }
        private void ZoomIn()
        {
            Scale *= 1.1;
        }

        private void CancelButton_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        public void Dispose()
        {
            // Only the data context is cleared here; the view model is disposed in the Closed
            // handler.
            DataContext = null;
        }
    }
}
