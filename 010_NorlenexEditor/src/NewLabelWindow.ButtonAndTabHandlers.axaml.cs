/*
 * Handles the confirm button, the tab switch and the scroll-to-top button of a label dialog. On
 * confirm, the Template tab only opens the selected template. Otherwise the handler fills any
 * unset size, margin, series ID and direction on `_labelViewModel` from its `PrinterSeries`, may
 * offer a driver download, and copies sizes into tube-marking paragraphs. It then adds the label
 * when `IsCreate` is true and closes the window. Switching tabs toggles the search box and the OK
 * button.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Norlenex.Document.Views.Documents;
using norlenex.Editor.Common;
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels;
using norlenex.Print;
using norlenex.Print.Printers;
using norlenex.Print.Series;
using norlenex.Util;
using System;
using System.Linq;
using Avalonia.Controls.Primitives;

namespace norlenex.Editor;

public partial class NewLabelWindow : SimpleWindow
{
    /// <summary>
    /// Defaults to true. When false, confirming skips writing series default sizes, saving the
    /// series setting, the driver check and `AddLabel`; the window just closes.
    /// </summary>
    public static readonly StyledProperty<bool> IsCreateProperty = AvaloniaProperty.Register<NewLabelWindow, bool>(
        nameof(IsCreate), true);

    public bool IsCreate
    {
        get => GetValue(IsCreateProperty);
        set => SetValue(IsCreateProperty, value);
    }

    /// <summary>
    /// Finds the first `ScrollViewer` in `itemsContainer`'s visual tree on first use and caches it.
    /// If none exists yet, the null result is not cached, so the next access searches again. A
    /// failed search is logged and returns null.
    /// </summary>
    public ScrollViewer ItemsScrollViewer
    {
        get
        {
            try
            {
                if (_itemsScrollViewer is null)
                    _itemsScrollViewer = itemsContainer.GetVisualDescendants().OfType<ScrollViewer>().FirstOrDefault();
                return _itemsScrollViewer;
            }
            catch (Exception e)
            {
                Log.Error($"Error:{e}");
                return null;
            }
        }
    }

    private void OKButton_Click(object sender, RoutedEventArgs e)
    {
        // The Template tab takes a separate path: none of the sizing steps below run, and the
        // window is not closed here. Nothing happens if no template is selected.
        if (NewLabelTab.SelectedItem is TabItem { Name: "TabItemTemplate" })
        {
            if (itemsContainer.SelectedItem is TemplateViewModel templateVm)
                templateVm.OpenWithPara(this);
            return; // Exit early, don't execute normal create logic
        }

        // With no explicit width, auto-width is used if the label allows it; otherwise the series
        // default becomes the fixed width.
        if (!_labelViewModel.CreateWidth.HasValue)
        {
            if (IsCreate) _labelViewModel.Width = _labelViewModel.PrinterSeries.DefaultWidth;
            if (_labelViewModel.IsAutoWidthEnabled)
                _labelViewModel.IsAutoWidth = true;
            else
                _labelViewModel.CreateWidth = _labelViewModel.PrinterSeries.DefaultWidth;
        }

        if (!_labelViewModel.CreateHeight.HasValue)
        {
            if (IsCreate) _labelViewModel.Height = _labelViewModel.PrinterSeries.DefaultHeight;
            if (_labelViewModel.IsAutoHeightEnabled)
                _labelViewModel.IsAutoHeight = true;
            else
                _labelViewModel.CreateHeight = _labelViewModel.PrinterSeries.DefaultHeight;
        }

        // Tube-marking and TF980 labels keep their margin only while it is inside the series
        // range. For example, with a minimum of 0 and a maximum of 20, a margin of 25 is reset to
        // `DefaultMargin`. Other series always take the view model's `MinPageMargin`.
        if (_labelViewModel.IsContentMarginEnabled)
        {
            if (_labelViewModel.IsTubeMarkingSeries || _labelViewModel.IsUsbNetTF980Series)
            {
                if (_labelViewModel.PageMargin > _labelViewModel.PrinterSeries.MaxPageMargin
                    || _labelViewModel.PageMargin < _labelViewModel.PrinterSeries.MinPageMargin)
                    _labelViewModel.PageMargin = _labelViewModel.PrinterSeries.DefaultMargin;
            }
            else
            {
                _labelViewModel.PageMargin = _labelViewModel.MinPageMargin;
            }
        }

        // A blank series ID or "-1" falls back to "1".
        if (string.IsNullOrWhiteSpace(_labelViewModel.Model.SeriesID) ||
            _labelViewModel.Model.SeriesID == (-1).ToString())
            _labelViewModel.Model.SeriesID = 1.ToString();

        // These fixed margins run after the range check above, so for U101 (10) and P50 (5) they
        // win over it.
        if (_labelViewModel.PrinterSeries != null &&
            _labelViewModel.PrinterSeries.PrinterSeriesType == PrinterSeriesType.U101)
            _labelViewModel.PageMargin = 10;

        if (_labelViewModel.PrinterSeries != null &&
            _labelViewModel.PrinterSeries.PrinterSeriesType == PrinterSeriesType.P50)
            _labelViewModel.PageMargin = 5;

        // A new label of a series whose paper runs horizontally (the PT3100's tape, printed along
        // the image's width) lies as the window shows it, not upright.
        if (_labelViewModel.PrinterSeries != null && (_labelViewModel.PrinterSeries.IsDocumentDirectionEnabled == false
            || IsCreate && _labelViewModel.PrinterSeries.PaperDirection == PaperDirection.Horizontal))
            _labelViewModel.DocumentDirection = Norlenex.Documents.DocumentDirection.Horizontal;

        // Storing the series name in settings happens only when creating, so editing a label
        // leaves the saved choice alone.
        if (IsCreate)
            AppViewModel.Instance.Settings.PrinterSeries = _labelViewModel.PrinterSeries.Name;

        Log.Debug($"CreateLabel>PrintMode：{AppViewModel.Instance.PrintMode}");

        // 检查打印机驱动程序是否已安装
        if (IsCreate && (AppViewModel.Instance.PrintMode == PrintMode.UsbTspl ||
                         AppViewModel.Instance.PrintMode == PrintMode.Tspl))
        {
            // Showing the driver download view does not stop creation; the handler carries on
            // below.
            if (IsNeedInstallPrinterSeriesDriver(_labelViewModel.PrinterSeries))
            {
                ShowPrinterDriverDownloadView();
            }
        }

        if (_labelViewModel.IsTubeMarkingSeries || _labelViewModel.IsUsbNetTF980Series)
        {
            if (!IsCreate) _labelViewModel.IsFollewMachineTubeConsumablesSpecEnable = true;
            // If the consumables-spec prompt returns false, the handler returns early and the
            // window stays open with nothing added.
            if (!_labelViewModel.ShowFollewMachineTubeConsumablesSpecMessageBox(true))
                return;

            _labelViewModel.TubeMarkingInitialize(IsCreate);
            _labelViewModel.IsFollewMachineTubeConsumablesSpecEnable = false;
            // Both branches copy the same seven sizing values, so each paragraph ends up matching
            // the label; only the assignment order differs.
            if (IsCreate)
                foreach (var p in _labelViewModel.Paragraphs)
                {
                    p.IsAutoWidth = _labelViewModel.IsAutoWidth;
                    p.CreateWidth = _labelViewModel.CreateWidth;
                    p.Width = _labelViewModel.Width;
                    p.IsAutoHeight = _labelViewModel.IsAutoHeight;
                    p.CreateHeight = _labelViewModel.CreateHeight;
                    p.Height = _labelViewModel.Height;
                    p.PageMargin = _labelViewModel.PageMargin;
                }
            else
                foreach (var p in _labelViewModel.Paragraphs)
                {
                    p.IsAutoHeight = _labelViewModel.IsAutoHeight;
                    p.CreateHeight = _labelViewModel.CreateHeight;
                    p.CreateWidth = _labelViewModel.CreateWidth;
                    p.Width = _labelViewModel.Width;
                    p.Height = _labelViewModel.Height;
                    p.IsAutoWidth = _labelViewModel.IsAutoWidth;
                    p.PageMargin = _labelViewModel.PageMargin;
                }

            // Re-lays out the selected paragraph so its new size shows at once.
            _labelViewModel.SelectedParagraph?.UpdateLayout();
        }

        if (IsCreate)
        {
            AppViewModel.Instance.AddLabel(_labelViewModel, false);
            Close();
        }
        else
        {
            Close();
        }
    }

    private void itemsScrollToTopButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            ScrollItemsThumbToTop(ItemsScrollViewer);
        }
        catch (Exception ex)
        {
            Log.Error($"Error:{ex}");
        }
    }

    /// <summary>
    /// `ScrollToHome` moves to the top-left; a null viewer is skipped.
    /// </summary>
    private void ScrollItemsThumbToTop(ScrollViewer targetScrollViewer)
    {
        try
        {
            targetScrollViewer?.ScrollToHome();
        }
        catch (Exception ex)
        {
            Log.Error($"Error:{ex}");
        }
    }

    private void TabControl_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // SelectionChanged bubbles up from inner selectors such as the item list, so only events
        // raised by a `TabControl` are handled.
        var tab = e.Source as TabControl;
        if (tab is not null)
        {
            var selectedTabItem = tab.SelectedItem as TabItem;
            // The New tab always enables OK and hides search. The Template tab shows search and
            // leaves OK to `UpdateOKButtonState`.
            if (selectedTabItem is not null && selectedTabItem.Name == "TabItemNew")
            {
                OKButton.IsEnabled = true;
                txtSearch.IsVisible = false;
            }

            if (selectedTabItem is not null && selectedTabItem.Name == "TabItemTemplate")
            {
                txtSearch.IsVisible = true;
                UpdateOKButtonState();
            }
        }
    }
}
