/*
 * Shows the print window for a label: it picks settings panels for the selected printer, keeps a
 * zoomable, pannable preview of the page sized to the window, and frees its view model and print
 * UI when it closes. The view model takes this view's GetPrintUI as a callback and raises the
 * events that resize the preview or close the window. SetScale is the one place preview sizes are
 * computed: the fitted base scale from GetBasePreviewScale is multiplied by the user zoom held in
 * _scale. Load, print direction changes, LeftGrid size changes, the zoom buttons and Ctrl+wheel
 * all end in SetScale. _viewModel is set to null on close, and every handler checks it first.
 */
using System;
using System.ComponentModel;
using System.Formats.Tar;
using System.Runtime;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using norlenex.Editor.Controls;
using norlenex.Editor.Models;
using norlenex.Editor.Print;
using norlenex.Editor.ViewModels;
using norlenex.Editor.ViewModels.Navigates;
using norlenex.Print;
using norlenex.Print.Series;
using norlenex.Util;
using Norlenex.Document.Views.Controls;
using ReactiveUI;
using Exception = System.Exception;
namespace norlenex.Editor;

public partial class PrintLabelView : SimpleWindow
{
    /// <summary>
    /// Holds the viewer most recently made by GetPrintUI; each call replaces it, and the Closed
    /// handler disposes the one held then.
    /// </summary>
    private LabelPrintViewer _PrintUI;
    /// <summary>
    /// Set by the view-model constructor to the latest window built that way.
    /// </summary>
    public static PrintLabelView Current { get; private set; }

    /// <summary>
    /// The resources are stored before InitializeComponent so that the markup can find them by key
    /// or type while it loads.
    /// </summary>
    public PrintLabelView()
    {
        // The window's templates and themes (PrintLabelView.Resources), which its markup names.
        Resources["PrinterDisplayNameTemplateSelector"] = CreatePrinterTemplateSelector();
        Resources["LabelTemplateSelector"] = CreateLabelTemplateSelector();
        Resources[typeof(TextBlock)] = CreateLightDescTextTheme();
        Resources[typeof(NoClipTextBlock)] = CreateNoClipTextTheme();
        Resources[typeof(EasyColorComboBox)] = CreateColorComboBoxTheme();
        Resources[typeof(Norlenex.Document.Views.Controls.EasyColorButton)] = CreateColorButtonTheme();
        Resources["ColumnHeaderTextBlock"] = CreateHeaderTextTheme();
        InitializeComponent();
        PrintersComboBox.ItemTemplate = CreateDisplayNameTemplate();
        this.Loaded += PrintLabelView_Loaded;
        base.Closed += PrintLabelView_Closed;
        // The pointer handlers use tunnel routing on the window, so they see presses, moves and
        // releases before the preview's child controls can mark them handled. That lets dragging
        // work anywhere over the scroll viewer.
        AddHandler(Window.PointerPressedEvent, OnPointerPressedTunnel, RoutingStrategies.Tunnel);
        AddHandler(Window.PointerReleasedEvent, OnCanvasPointerReleased, RoutingStrategies.Tunnel);
        AddHandler(Window.PointerMovedEvent, OnCanvasPointerMoved, RoutingStrategies.Tunnel);
    }

    /// <summary>
    /// The print window of a label (MainWindow's print and multi-colour print): the view model
    /// draws each page through this view's print UI.
    /// </summary>
    public PrintLabelView(PrintLabelViewModel viewModel) : this()
    {
        _viewModel = viewModel;
        Current = this;
        DataContext = viewModel;
        // The view model calls this callback to get the viewer that draws each page.
        viewModel.GetPrintUIHandler = GetPrintUI;
        viewModel.PropertyChanged += ViewModel_PropertyChanged;
        viewModel.SelectedPrinterChanged += ViewModel_SelectedPrinterChanged;
        viewModel.PrintCanceled += _viewModel_PrintCanceled;
    }

    /// <summary>
    /// The LeftGrid size seen at the last layout pass; starts null so the first pass always
    /// rescales.
    /// </summary>
    private Size? _lastLeftGridSize;
    private double _scale; // 当前缩放比例
    private const double TipBarSize = 40; // 边距



    void ViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // A new print direction can swap the preview's sides, so the zoom is reset to 1 and the
        // preview refitted.
        if (e.PropertyName == "PrintDirection")
        {
            FitPreviewToWindow();
        }
    }



    private LabelPrintViewer GetPrintUI(LabelViewModel vm, int pageNumber, double scale)
    {
        _PrintUI = new LabelPrintViewer(vm, pageNumber, scale);
        return _PrintUI;
    }

    PrintLabelViewModel? _viewModel;

    private void ViewModel_SelectedPrinterChanged(object? sender, EventArgs e)
    {
        if (_viewModel == null)
        {
            return;
        }

        if (_viewModel.SelectedPrinter != null)
        {
            // The printer's pixels per millimetre are passed on to LabelGrid through
            // SetLayoutScale.
            LabelGrid.SetLayoutScale(_viewModel.SelectedPrinter.PixelCountPerMM);
        }
    }
    private void _viewModel_PrintCanceled(object? sender, EventArgs e)
    {
        UIAction.Run(() =>
        {
            this.Close();
        });
    }
    private void PrintersComboBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        UpdateUI();
    }

    private void UpdateUI()
    {
        if (_viewModel == null)
        {
            return;
        }
        // Both branches hide the driver settings button.
        if (_viewModel.SelectedPrinter != null && _viewModel.SelectedPrinter.PrintMode == PrintMode.Print)
        {
            DriverSettingButton.IsVisible = false;
        }
        else
        {
            DriverSettingButton.IsVisible = false;
        }

        // The settings panel is rebuilt for each printer change. For ZipperMarking the panel keeps
        // whatever content it already had, and a null printer falls through to the Norlenex panel.
        if (_viewModel.SelectedPrinter != null && _viewModel.SelectedPrinter.SeriesType == PrinterSeriesType.Paper)
        {
            var view = new CommonPrintSettingView();
            OtherSettingPanel.Content = view;
        }
        else if (_viewModel.SelectedPrinter != null && _viewModel.SelectedPrinter.SeriesType == PrinterSeriesType.AutoWidthZipper)
        {
            var view = new AutoWidthPrintSettingView();
            OtherSettingPanel.Content = view;
        }
        else if (_viewModel.SelectedPrinter != null && _viewModel.SelectedPrinter.SeriesType == PrinterSeriesType.ZipperMarking)
        {
        }
        else if (_viewModel.SelectedPrinter != null && _viewModel.SelectedPrinter.SeriesType == PrinterSeriesType.TubeMarking)
        {
            var view = new TubeMarkingPrintSettingView();
            OtherSettingPanel.Content = view;
        }
        else
        {
            var view = new NorlenexPrintSettingView();
            OtherSettingPanel.Content = view;
        }
    }

    private void PrintButton_Click(object? sender, RoutedEventArgs e)
    {
        //如果打印之前需要登录的话，就弹出登录对话框
        if (AppViewModel.Instance.RequireLoginWhenPrinting && !AppViewModel.Instance.User.IsLogined)
        {
            ViewModels.Navigates.Commands.Login();
        }
    }

    private void PrintLabelView_Closed(object? sender, EventArgs e)
    {
        if (_viewModel != null)
        {
            // The view model is told that printing is complete and disposed before the field is
            // cleared. Clearing it makes a FitPreviewToWindow callback still queued, or any later
            // handler, return early.
            _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            _viewModel.OnPrintCompleted();

            _viewModel.Dispose();
            _viewModel = null;
        }

        _PrintUI?.Dispose();
        RequestGarbageCollection();
    }

    /// <summary>
    /// 请求垃圾回收
    /// </summary>
    private static void RequestGarbageCollection()
    {
        // GC.GetTotalMemory(false) reports the bytes now allocated without forcing a collection. A
        // forced collection runs only when that figure exceeds this constant.
        const long PressureThreshold = 214748364;
        if (MemoryPressureDetected())
        {
            // The first pass queues finalizers of unreachable objects. Waiting for them and
            // collecting again reclaims what those finalizers released.
            GC.Collect(generation: 2, GCCollectionMode.Forced);
            GC.WaitForPendingFinalizers();
            GC.Collect(2, GCCollectionMode.Forced); //需要执行两次回收
        }

        static bool MemoryPressureDetected() => GC.GetTotalMemory(false) > PressureThreshold;
    }


    private void PrintLabelView_Loaded(object? sender, RoutedEventArgs e)
    {
        FitPreviewToWindow();
    }




    private void FitPreviewToWindow()
    {
        // Fitting resets the user zoom to 1 and applies it at once. It applies it again in a
        // posted callback at Loaded priority, so it also runs with the sizes the layout settles
        // on.
        _scale = 1;
        SetScale(_scale);
        Dispatcher.UIThread.Post(() =>
        {
            if (_viewModel == null)
            {
                return;
            }

            SetScale(_scale);
        }, DispatcherPriority.Loaded);
    }

    private void LeftGrid_LayoutUpdated(object? sender, EventArgs? e)
    {
        var currentSize = new Size(LeftGrid.Bounds.Width, LeftGrid.Bounds.Height);

        // SetScale changes sizes inside LeftGrid, which starts more layout passes. This check
        // keeps those passes from rescaling when LeftGrid itself kept its size; on a real change
        // the current zoom is kept and refitted.
        if (_lastLeftGridSize == currentSize)
        {
            return;
        }

        _lastLeftGridSize = currentSize;

        SetScale(Scale);
    }

    private void MainWindow_MouseWheel(object? sender, PointerWheelEventArgs e)
    {
        // Ctrl+wheel up zooms in, and any other Ctrl+wheel delta, zero included, zooms out.
        // Without Ctrl the handler does nothing.
        if (e.KeyModifiers.HasFlag(KeyModifiers.Control))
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

    /// <summary>
    /// 智能计算缩放比例（不影响旋转）
    /// </summary>
    private double GetBasePreviewScale()
    {
        // A result of 0 means "cannot fit now" (no view model, no room yet, or an empty label),
        // and SetScale returns early on it.
        if (_viewModel == null)
        {
            return 0;
        }

        var previewArea = LeftGrid;

        // 获取预览可视区域（考虑标尺和边距）
        double rulerBar = TipBarSize;
        double reservedSpace = TipBarSize;
        // TipBarSize is taken from each side of the area to leave room for the size guides.
        double availableWidth = previewArea.Bounds.Width - rulerBar;
        double availableHeight = previewArea.Bounds.Height - reservedSpace;

        if (availableWidth <= 0 || availableHeight <= 0)
        {
            return 0;
        }

        double labelWidth = _viewModel.GridWidth;
        double labelHeight = _viewModel.GridHeight;

        // 处理标签旋转（90/270度需要交换宽高）
        if (_viewModel.RotateAngle == 90 || _viewModel.RotateAngle == 270)
        {
            labelWidth = _viewModel.GridHeight;
            labelHeight = _viewModel.GridWidth;
        }

        // 检查除零情况
        if (labelWidth <= 0 || labelHeight <= 0)
        {
            return 0;
        }

        // 计算最佳缩放比例（取宽高较小值实现等比缩放）
        double labelAspect = labelWidth / labelHeight;
        double areaAspect = availableWidth / availableHeight;

        double targetWidth;

        // The side that runs out first decides the scale. With LeftGrid at 800×600 the area is
        // 760×560, aspect about 1.36. A 100×50 label (aspect 2) is wider, so it fills the 760
        // width and the scale is 7.6. A 50×100 label (aspect 0.5) fills the height: 560×0.5=280
        // wide, and the scale is 280/50=5.6.
        if (areaAspect <= labelAspect)
        {
            targetWidth = availableWidth;
        }
        else
        {
            targetWidth = availableHeight * labelAspect;
        }

        return targetWidth / labelWidth;
    }

    /// <summary>
    /// UI显示缩放比例
    /// </summary>
    public double Scale
    {
        get { return _scale; }
        set
        {
            // Values outside MinScale..MaxScale are ignored, not clamped. At 2.8 a zoom-in to 3.08
            // leaves the scale at 2.8, and at 0.32 a zoom-out to 0.288 leaves it at 0.32.
            if (value >= MinScale && value <= MaxScale)
            {
                this._scale = value;
                SetScale(_scale);
            }
        }
    }

    const double MaxScale = 3;
    const double MinScale = 0.3;

    public void SetScale(double scale)
    {
        try
        {
            double resultScale = GetBasePreviewScale();
            if (_viewModel == null)
            {
                return;
            }

            if (resultScale <= 0 || double.IsNaN(resultScale) || double.IsInfinity(resultScale))
            {
                return;
            }

            double labelWidth = _viewModel.GridWidth;
            double labelHeight = _viewModel.GridHeight;
            double renderWidth = _viewModel.RenderWidth;
            double renderHeight = _viewModel.RenderHeight;
            // 处理标签旋转（90/270度需要交换宽高）
            if (_viewModel.RotateAngle == 90 || _viewModel.RotateAngle == 270)
            {
                labelWidth = _viewModel.GridHeight;
                labelHeight = _viewModel.GridWidth;
                renderWidth = _viewModel.RenderHeight;
                renderHeight = _viewModel.RenderWidth;
            }


            // The final factor is the fitted base scale times the user zoom, so zoom 1 always
            // means "fits the window".
            double currentZoomScale = resultScale * scale; // 最终缩放值

            //打印纸实际显示在UI上的物理尺寸
            var printWidth = renderWidth * _viewModel.LayoutScale * currentZoomScale;
            var printHeight = renderHeight * _viewModel.LayoutScale * currentZoomScale;


            var actualWidth = Math.Round(labelWidth * currentZoomScale); //PreviewViewBox显示的宽度
            var actualHeight = Math.Round(labelHeight * currentZoomScale); //PreviewViewBox显示的高度
            

            //保证显示在中间 白板的宽度是固定的
            PreviewViewBox.Width = actualWidth;
            //保证显示在中间 白板的高度是固定的
            PreviewViewBox.Height = actualHeight;

            // The guides may be no larger than the visible area. This falls back to LeftGrid minus
            // the guide bar until the scroll viewer has been measured.
            var maxWidth = Math.Max(0, LeftGrid.Bounds.Width - TipBarSize);
            var maxHeight = Math.Max(0, LeftGrid.Bounds.Height - TipBarSize);

            if (PreviewScrollViewer.Bounds.Width > 0)
            {
                maxWidth = PreviewScrollViewer.Bounds.Width;
            }

            if (PreviewScrollViewer.Bounds.Height > 0)
            {
                maxHeight = PreviewScrollViewer.Bounds.Height;
            }


            var rightOffset = _viewModel.MarginRight * currentZoomScale * _viewModel.LayoutScale; //右边距

            var topOffset = _viewModel.MarginTop * currentZoomScale * _viewModel.LayoutScale; //上边距


            var printWidthSpace = Math.Min(printWidth, maxWidth);
            var printHeightSpace = Math.Min(printHeight, maxHeight);
            WidthTipGrid.Width = printWidthSpace;
            HeightTipGrid.Height = printHeightSpace;
            // The guides' texts are the sizes they measure: the label as the preview shows it
            // (turned for a vertical label and for a print direction of 90 or 270).
            WidthTipText.Text = $"{Math.Round(renderWidth, 2)} mm";
            HeightTipText.Text = $"{Math.Round(renderHeight, 2)} mm";


            //如果打印实际长度和右边距加起来大于最大宽度那么 padding右边距为0、
            WidthTipGrid.Margin = printWidth + rightOffset > maxWidth ? new Thickness(0, 0, 0, 0) : new Thickness(0, 0, rightOffset, 0);
            HeightTipGrid.Margin = printHeight + topOffset > maxHeight ? new Thickness(0, 0, 0, 0) : new Thickness(0, topOffset, 0, 0);

            //稍微多给一点点  否则会导致列距计算显示不一致
            ColumnSpaceTipGrid.Width = Math.Min((_viewModel.DisplayHalfColumnSpace + 0.05) * _viewModel.LayoutScale * currentZoomScale, maxWidth);
            RowSpaceTipGrid.Height = Math.Min(_viewModel.DisplayHalfRowSpace * _viewModel.LayoutScale * currentZoomScale, maxHeight);


            // LabelGrid's margins use LayoutScale only, without the zoom factor.
            LabelGrid.Margin = new Thickness(_viewModel.MarginLeft * _viewModel.LayoutScale, _viewModel.MarginTop * _viewModel.LayoutScale, _viewModel.MarginRight * _viewModel.LayoutScale, _viewModel.MarginBottom * _viewModel.LayoutScale);

            if (!LabelPrivewGrid.IsVisible)
            {
                LabelPrivewGrid.IsVisible = true;
            }

        }
        catch (Exception e)
        {
             // Any failure while sizing is logged and swallowed, leaving the preview at its
             // previous sizes.
             Log.Error($"Error:{e}");
        }
    }


    private void RestoreButton_Click(object? sender, RoutedEventArgs e)
    {
        FitPreviewToWindow();
    }

    private void ZoomOutButton_Click(object? sender, RoutedEventArgs e)
    {
        ZoomOut();
    }

    private void ZoomOut()
    {
        // Each step multiplies the zoom. From 1, a zoom-out gives 0.9 and a zoom-in gives 1.1; a
        // step that would leave the 0.3–3 range is ignored by the Scale setter.
        Scale *= 0.9; // 每次缩小10%
    }

    private void ZoomInButton_Click(object? sender, RoutedEventArgs e)
    {
        ZoomIn();
    }

    private void ZoomIn()
    {
        // 每次放大10%
        Scale *= 1.1;
    }


    /// <summary>
    /// 取消
    /// </summary>
    void CancelButton_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            // Close runs first, then Dispose clears the DataContext and disposes LabelGrid; an
            // error in either is only logged.
            this.Close();
            Dispose();
        }
        catch (Exception exception)
        {
             Log.Error($"Error:{exception}");
        }
    }


    public void Dispose()
    {
        DataContext = null;
        LabelGrid.Dispose();
    }

    private Point? _panStart;
    private Vector _panStartOffset;

    /// <summary>
    /// A left press on the preview starts panning it: the preview's scroll viewer follows the
    /// pointer until the button is released.
    /// </summary>
    private void OnPointerPressedTunnel(object? sender, PointerPressedEventArgs e)
    {
        // Panning starts only for a left press while the pointer is over the scroll viewer. The
        // pointer position and scroll offset at that moment are the reference for the drag.
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed && PreviewScrollViewer.IsPointerOver)
        {
            _panStart = e.GetPosition(this);
            _panStartOffset = PreviewScrollViewer.Offset;
        }
    }

    private void OnCanvasPointerMoved(object? sender, PointerEventArgs e)
    {
        if (_panStart is Point start)
        {
            // The offset moves opposite to the pointer's travel, so the content follows the
            // pointer. Starting at offset (100,0), a drag 30 to the right gives (70,0).
            PreviewScrollViewer.Offset = _panStartOffset - (e.GetPosition(this) - start);
        }
    }

    private void OnCanvasPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        // Any release ends the pan, whichever button it is.
        _panStart = null;
    }

    void ShowPrintSpoolerNoRunningView()
    {
    }
}
