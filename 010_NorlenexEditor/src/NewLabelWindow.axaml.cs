/*
 * Runs a dialog that creates a new label or edits an existing one, using a label view model as its
 * DataContext. In create mode the constructor builds a fresh label and picks a printer series,
 * first from saved settings and then from the selected printer, and seeds size and margin defaults
 * from that series; in edit mode it uses the view model passed in. Loading the window refreshes
 * printers, turns on view-model flags and hooks property changes, and unloading turns those flags
 * off and unhooks. Changing the printer series saves the choice and swaps in a settings view for
 * that kind of series. On the template tab, OK is enabled only while a template is selected, and a
 * scroll-to-top panel shows whenever the template list is scrolled down.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System;
using System.Collections.Generic;
using norlenex.Print.Series;
using Norlenex.Templates;
using Norlenex.WebApi.Model;
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels;
using norlenex.Print;
using norlenex.Util;

namespace norlenex.Editor
{
    public partial class NewLabelWindow : SimpleWindow
    {
        /// <summary>
        /// Holds the controls whose layout affects the preview; InitializePreviewChangedEvent
        /// refills it on each load, so after loading it holds only SettingPanel.
        /// </summary>
        private List<Control> _layoutRelativeControls;

        /// <summary>
        /// DataContext of the window: a new CreateLabelViewModel in create mode, otherwise the
        /// caller's view model, which Loaded and Unloaded then change in place.
        /// </summary>
        private LabelViewModel _labelViewModel;
        private ScrollViewer _itemsScrollViewer;

        /// <summary>
        /// When isCreate is true, labelVM is ignored and a new label is built; when it is false,
        /// labelVM is used as given and no defaults are applied.
        /// </summary>
        public NewLabelWindow(bool isCreate = true, LabelViewModel labelVM = null)
        {
            _layoutRelativeControls = new List<Control>();
            InitializeComponent();
            // The width set in markup becomes the minimum, so the window can grow but never get
            // narrower than its first layout, while its height may shrink down to 300.
            MinWidth = this.Width;
            MinHeight = 300;

            IsCreate = isCreate;

            if (IsCreate)
            {
                Title = ResourceUtil.GetString("CreateLabelView.Title");
                LabelInfo label = new LabelInfo();
                label.ClientType = ClientType.app;

                label.PaperGapTye = norlenex.Print.PaperGapType.Gap;
                label.PrintDirection = norlenex.Print.PrintDirection.Horizontal;

                label.Name = AppViewModel.Instance.GetNewTitle();

                _labelViewModel = new CreateLabelViewModel(label);
                // Both create sizes start null, so the tube-marking branch below always finds no
                // chosen width yet.
                _labelViewModel.CreateWidth = null;
                _labelViewModel.CreateHeight = null;

                // The series name comes from saved settings first; only if that is blank does the
                // selected printer's series name fill in. For example, with an empty setting and a
                // selected printer whose series resolves to a name, that name is looked up below.
                // If no name is found, or the name is not in PrinterSeriesList, PrinterSeries
                // stays as the view model set it.
                var defaultPrinterSeriesName = AppViewModel.Instance.Settings.PrinterSeries;

                if (string.IsNullOrWhiteSpace(defaultPrinterSeriesName))
                {
                    var defaultPrinter = AppViewModel.Instance.SelectedPrinter;
                    if (defaultPrinter != null && defaultPrinter.SeriesType.HasValue)
                    {
                        var printerSeries = AppViewModel.Instance.PrinterManger.GetPrinterSeries(defaultPrinter.SeriesType.Value, defaultPrinter.Name);
                        if (printerSeries != null)
                        {
                            defaultPrinterSeriesName = printerSeries.Name;
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(defaultPrinterSeriesName))
                {
                    var ps = AppViewModel.PrinterSeriesList.FirstOrDefault(s => s.Name == defaultPrinterSeriesName);
                    if (ps != null)
                    {
                        _labelViewModel.PrinterSeries = ps;
                    }
                }

                // No size defaults are applied when no series was resolved.
                if (_labelViewModel.PrinterSeries != null)
                {
                    _labelViewModel.Width = _labelViewModel.PrinterSeries.DefaultWidth;
                    _labelViewModel.Height = _labelViewModel.PrinterSeries.DefaultHeight;
                    // Because CreateWidth was nulled above, the inner branch always runs for
                    // tube-marking and TF980 series. It turns on auto width if the series allows
                    // it, and otherwise fixes CreateWidth to the series default width.
                    if (_labelViewModel.IsTubeMarkingSeries || _labelViewModel.IsUsbNetTF980Series)
                    {
                        if (_labelViewModel.CreateWidth == null)
                        {
                            _labelViewModel.Width = _labelViewModel.PrinterSeries.DefaultWidth;

                            if (_labelViewModel.IsAutoWidthEnabled)
                            {
                                _labelViewModel.IsAutoWidth = true;
                            }
                            else
                            {
                                _labelViewModel.CreateWidth = _labelViewModel.PrinterSeries.DefaultWidth;
                            }
                        }
                        if (_labelViewModel.IsContentMarginEnabled)
                        {
                            _labelViewModel.PageMargin = _labelViewModel.PrinterSeries.DefaultMargin;
                        }
                    }
                }
            }
            else
            {
                // Edit mode keeps the caller's values; nothing is reset here.
                Title = ResourceUtil.GetString("ModifyLabelView.Title");
                _labelViewModel = labelVM;
            }

            OKButton.Click += OKButton_Click;
            CancelButton.Click += CancelButton_Click;

            PrinterSeriesComboBox.SelectionChanged += PrinterSeriesComboBox_SelectionChanged;
            DataContext = _labelViewModel;
            Loaded += NewLabelWindow_Loaded;
            Unloaded += NewLabelWindow_Unloaded;

            // Keeps the window inside its screen: if the height reaches the working-area height,
            // it is set 30 lower. For example, a working area of 1040 and a Height of 1100 give
            // 1010.
            var thisScreen = Screens.ScreenFromWindow(this);
            if (Height >= thisScreen.WorkingArea.Height)
            {
                Height = thisScreen.WorkingArea.Height - 30;
            }                  

            // Removing each handler before adding it keeps exactly one subscription if this code
            // runs again.
            itemsContainer.Loaded -= ItemsContainer_Loaded;
            itemsContainer.Loaded += ItemsContainer_Loaded;
            itemsContainer.SelectionChanged -= ItemsContainer_SelectionChanged;
            itemsContainer.SelectionChanged += ItemsContainer_SelectionChanged;
        }
        private void ItemsContainer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateOKButtonState();
        }

        /// <summary>
        /// Acts only while the tab named TabItemTemplate is selected; on any other tab the OK
        /// button keeps its current state.
        /// </summary>
        private void UpdateOKButtonState()
        {
            var item = NewLabelTab.SelectedItem as TabItem;
            if (item != null)
            {
                if (item.Name == "TabItemTemplate")
                {
                    OKButton.IsEnabled = itemsContainer.SelectedItem != null;
                }
            }
        }
        
        /// <summary>
        /// Selecting the button's TemplateViewModel in itemsContainer raises SelectionChanged,
        /// which then updates OK. Senders that are not EasyColorButton, or whose DataContext is not
        /// a TemplateViewModel, are ignored.
        /// </summary>
        private void TemplateItem_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Norlenex.Document.Views.Controls.EasyColorButton;
            if (btn != null)
            {
                var vm = btn.DataContext as TemplateViewModel;
                if (vm != null)
                {
                    itemsContainer.SelectedItem = vm;
                }
            }
        }

        /// <summary>
        /// Scroll hooks are attached only once the container has loaded. The -=/+= pairs stop
        /// duplicates when Loaded fires again. If ItemsScrollViewer is null, nothing is hooked and
        /// the panel visibility is never updated.
        /// </summary>
        private void ItemsContainer_Loaded(object sender, RoutedEventArgs e)
        {
            if (ItemsScrollViewer != null)
            {
                ItemsScrollViewer.ScrollChanged -= itemsContainerScrollViewer_ScrollChanged;
                ItemsScrollViewer.ScrollChanged += itemsContainerScrollViewer_ScrollChanged;
                ItemsScrollViewer.Loaded -= itemsContainerScrollViewer_Loaded;
                ItemsScrollViewer.Loaded += itemsContainerScrollViewer_Loaded;
            }
        }
        private void itemsContainerScrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateItemsScrollToTopPanelVisibility(sender as ScrollViewer);
        }
        private void itemsContainerScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            UpdateItemsScrollToTopPanelVisibility(sender as ScrollViewer);
        }

        /// <summary>
        /// The panel is hidden only at the very top (Y == 0) and shown at any other offset. A null
        /// scroll viewer leaves the panel as it is, and exceptions are logged, not rethrown.
        /// </summary>
        private void UpdateItemsScrollToTopPanelVisibility(ScrollViewer targetScrollViewer)
        {
            try
            {
                if (targetScrollViewer != null)
                {
                    if (targetScrollViewer.Offset.Y == 0)
                    {
                        this.itemsScrollToTopPanel.IsVisible = false;
                    }
                    else
                    {
                        this.itemsScrollToTopPanel.IsVisible = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }
        /// <summary>
        /// Runs on every load, so printers are refreshed and the preview control list is rebuilt
        /// each time the window is shown.
        /// </summary>
        private void NewLabelWindow_Loaded(object sender, RoutedEventArgs e)
        {
            AppViewModel.Instance.RefreshPrinters();
            InitializePreviewChangedEvent();
            if (IsCreate)
            {
                _labelViewModel.IsFollewMachineTubeConsumablesSpecEnable = true;
            }
            if (_labelViewModel.IsTubeMarkingSeries || _labelViewModel.IsUsbNetTF980Series)
            {
                // The title equals the create title only in create mode, so the consumables-spec
                // call runs only for new tube-marking or TF980 labels.
                if (Title.ToString() == ResourceUtil.GetString("CreateLabelView.Title"))
                {
                    _labelViewModel.FollewMachineTubeConsumablesSpec(false);
                }
            }
            _labelViewModel.IsInModifyTemplateView = true;

            // Only create-mode view models are subscribed. The matching unsubscribe is in
            // Unloaded, and removing first avoids a double subscription on reload.
            CreateLabelViewModel createLabelVM = _labelViewModel as CreateLabelViewModel;
            if (createLabelVM != null)
            {
                createLabelVM.PropertyChanged -= CreateLabelViewModel_PropertyChanged;
                createLabelVM.PropertyChanged += CreateLabelViewModel_PropertyChanged;
            }

            // Selecting tab 1 before attaching the handler and then tab 0 after it makes sure a
            // real selection change happens. TabControl_SelectionChanged therefore runs once for
            // the first tab, even if tab 0 was already selected.
            NewLabelTab.SelectedIndex = 1; // From Template
            NewLabelTab.SelectionChanged += TabControl_SelectionChanged;
            NewLabelTab.SelectedIndex = 0;
        }

        /// <summary>
        /// Clears the flags set in Loaded, so a view model owned by the caller does not stay in
        /// template-view state after the window closes.
        /// </summary>
        private void NewLabelWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            _labelViewModel.IsFollewMachineTubeConsumablesSpecEnable = false;
            _labelViewModel.IsInModifyTemplateView = false;

            CreateLabelViewModel createLabelVM = _labelViewModel as CreateLabelViewModel;
            if (createLabelVM != null)
            {
                createLabelVM.PropertyChanged -= CreateLabelViewModel_PropertyChanged;
            }
        }

        /// <summary>
        /// A change of CurrentPage in the create view model scrolls the template list back to its
        /// top.
        /// </summary>
        private void CreateLabelViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentPage")
            {
                ScrollItemsThumbToTop(ItemsScrollViewer);
            }
        }

        /// <summary>
        /// Clearing first stops repeated loads from adding SettingPanel more than once.
        /// </summary>
        private void InitializePreviewChangedEvent()
        {
            _layoutRelativeControls.Clear();
            _layoutRelativeControls.Add(SettingPanel);
        }

        /// <summary>
        /// Stores the series ID in app state and its name in settings, and that name is what the
        /// constructor reads next time to preselect a series. A null PrinterSeries throws inside
        /// the try, so the error is logged and UpdateUI is skipped.
        /// </summary>
        private void PrinterSeriesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                AppViewModel.Instance.CurrentPrinterSeries = _labelViewModel.PrinterSeries.ID;
                AppViewModel.Instance.Settings.PrinterSeries = _labelViewModel.PrinterSeries.Name;
                UpdateUI();
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// Checks are made in order: NORLENEX, TN30, tube marking, and then all others. The default
        /// create heights set here are 12 for TN30, 7 for tube marking (create mode only) and 9 for
        /// PUTYC7.
        /// </summary>
        private void UpdateUI()
        {
            // Norlenex and TN30 settings go into SettingPanel. All other series go through
            // CurrentView.
            if (_labelViewModel.PrinterSeries.PrinterSeriesType == PrinterSeriesType.NORLENEX_Series)
            {
                SettingPanel.Content = new CommonLabelSettingView() { DataContext = DataContext };
            }
            else if (_labelViewModel.PrinterSeries.PrinterSeriesType == PrinterSeriesType.TN30_Series)
            {
                SettingPanel.Content = new AutoWidthLabelSettingView() { DataContext = DataContext };
                _labelViewModel.CreateHeight = 12;
            }
            else if (_labelViewModel.IsTubeMarkingSeries)
            {
                _labelViewModel.CurrentView = new TubeMarkingLabelSettingView() { DataContext = DataContext };
                if (IsCreate)
                {
                    _labelViewModel.CreateHeight = 7;
                }
            }
            else
            {
                if (_labelViewModel.PrinterSeries.PrinterSeriesType == PrinterSeriesType.USBNET_TF980Series)
                {
                    // The TF980 view is bound straight to the label view model instead of the
                    // window DataContext. The return skips the PUTYC7 height and the generic view
                    // below.
                    var commonLabelSettingView = new CommonLabelSettingView() { DataContext = _labelViewModel };
                    commonLabelSettingView.UpdateLayout();
                    commonLabelSettingView.InvalidateVisual();
                    commonLabelSettingView.Bind(StyledElement.DataContextProperty, new Avalonia.Data.Binding() { Source = _labelViewModel });
                    _labelViewModel.CurrentView = commonLabelSettingView;
                    return;
                }
                if (_labelViewModel.PrinterSeries.PrinterSeriesType == PrinterSeriesType.PUTYC7_Series)
                {
                    _labelViewModel.CreateHeight = 9;
                }
                _labelViewModel.CurrentView = new NorlenexLabelSettingView() { DataContext = DataContext };
            }
        }

        /// <summary>
        /// Returns true only when the selected series is a Norlenex driver-series printer and no
        /// installed printer of that kind matches it. A null series or any other kind of series
        /// never asks for a driver.
        /// </summary>
        private bool IsNeedInstallPrinterSeriesDriver(PrinterSeries printerSeries)
        {
            Log.Debug($"IsNeedInstall?>printerSeries：Name：{printerSeries?.Name}，PrinterSeriesType：{printerSeries?.PrinterSeriesType}，IsNorlenexPrinter：{printerSeries?.IsNorlenexPrinter}");
            if (printerSeries == null)
            {
                return false;
            }
            // All three must hold: NORLENEX type, a PrinterDriverSeries instance, and the
            // IsNorlenexPrinter flag; if any fails, no driver is needed.
            if (printerSeries.PrinterSeriesType != PrinterSeriesType.NORLENEX_Series || !(printerSeries is PrinterDriverSeries) || !printerSeries.IsNorlenexPrinter)
            {
                return false;
            }

            // Installed printers are queried on each call. Printers with no SeriesType, or whose
            // series cannot be resolved, are skipped, and only series that pass the same
            // three-part test as the selected one are kept.
            var printerManager = new PrinterDriverManager();
            var printers = printerManager.GetPrinters();
            var installedPrinterSeries = new List<PrinterSeries>();
            foreach (var curPrinter in printers)
            {
                if (!curPrinter.SeriesType.HasValue)
                {
                    continue;
                }
                var curPrinterSeries = printerManager.GetPrinterSeries(curPrinter.SeriesType.Value, curPrinter.Name);
                if (curPrinterSeries == null)
                {
                    continue;
                }
                // The printer's IsNorlenexPrinter flag is copied onto its series because the
                // filter below reads it from the series.
                curPrinterSeries.IsNorlenexPrinter = curPrinter.IsNorlenexPrinter;
                if (curPrinterSeries.PrinterSeriesType == PrinterSeriesType.NORLENEX_Series
                    && (curPrinterSeries is PrinterDriverSeries)
                    && curPrinterSeries.IsNorlenexPrinter)
                {
                    installedPrinterSeries.Add(curPrinterSeries);
                }
            }

            Log.Debug($"IsNeedInstall?>installedPrinters：{string.Join(",", printers.Select(p => p.Name))}；{Environment.NewLine}installedPrinterSeries：{string.Join(",", installedPrinterSeries.Select(ps => ps.Name))}；");
            // An installed series counts as a match if either name is null, if its lowercased name
            // starts with the selected name lowercased, or if both names belong to the same model
            // family by one of the PrinterDriverManager checks. For example, a selected series
            // "ABC" matches an installed series "abc-200", so the method returns false. Any single
            // match means no driver is needed; an empty installed list returns true.
            if (installedPrinterSeries.Any(ps =>
            {
                if (ps.Name == null || printerSeries.Name == null)
                {
                    return true;
                }

                if (ps.Name.ToLower().StartsWith(printerSeries.Name.ToLower()))
                {
                    return true;
                }
                if (PrinterDriverManager.IsDP808(ps.Name) && PrinterDriverManager.IsDP808(printerSeries.Name))
                {
                    return true;
                }
                if (PrinterDriverManager.IsTR600C(ps.Name) && PrinterDriverManager.IsTR600C(printerSeries.Name))
                {
                    return true;
                }
                if (PrinterDriverManager.IsT168(ps.Name) && PrinterDriverManager.IsT168(printerSeries.Name))
                {
                    return true;
                }
                if (PrinterDriverManager.IsPT20DC(ps.Name) && PrinterDriverManager.IsPT20DC(printerSeries.Name))
                {
                    return true;
                }
                if (PrinterDriverManager.IsT3280(ps.Name) && PrinterDriverManager.IsT3280(printerSeries.Name))
                {
                    return true;
                }
                if (PrinterDriverManager.IsPT_3100P(ps.Name) && PrinterDriverManager.IsPT_3100P(printerSeries.Name))
                {
                    return true;
                }
                if (PrinterDriverManager.IsPT_66DC(ps.Name) && PrinterDriverManager.IsPT_66DC(printerSeries.Name))
                {
                    return true;
                }
                if (PrinterDriverManager.IsPT801(ps.Name) && PrinterDriverManager.IsPT801(printerSeries.Name))
                {
                    return true;
                }
                if (PrinterDriverManager.IsC51DC(ps.Name) && PrinterDriverManager.IsC51DC(printerSeries.Name))
                {
                    return true;
                }
                if (PrinterDriverManager.IsC52DC(ps.Name) && PrinterDriverManager.IsC52DC(printerSeries.Name))
                {
                    return true;
                }
                if (PrinterDriverManager.IsC56DC(ps.Name) && PrinterDriverManager.IsC56DC(printerSeries.Name))
                {
                    return true;
                }
                if (PrinterDriverManager.IsPT_50DC(ps.Name) && PrinterDriverManager.IsPT_50DC(printerSeries.Name))
                {
                    return true;
                }
                if (PrinterDriverManager.IsPT_51DC(ps.Name) && PrinterDriverManager.IsPT_51DC(printerSeries.Name))
                {
                    return true;
                }
                if (PrinterDriverManager.IsPT_68DC(ps.Name) && PrinterDriverManager.IsPT_68DC(printerSeries.Name))
                {
                    return true;
                }
                if (PrinterDriverManager.IsPT_82DC(ps.Name) && PrinterDriverManager.IsPT_82DC(printerSeries.Name))
                {
                    return true;
                }
                if (PrinterDriverManager.IsPT_112DC(ps.Name) && PrinterDriverManager.IsPT_112DC(printerSeries.Name))
                {
                    return true;
                }
                if (PrinterDriverManager.IsPT26DC(ps.Name) && PrinterDriverManager.IsPT26DC(printerSeries.Name))
                {
                    return true;
                }
                if (PrinterDriverManager.IsPT_80DC(ps.Name) && PrinterDriverManager.IsPT_80DC(printerSeries.Name))
                {
                    return true;
                }

                return false;
            }))
            {
                Log.Debug($"IsNeedInstall?>IsNeed：{false}");
                return false;
            }

            Log.Debug($"IsNeedInstall?>IsNeed：{true}");
            return true;
        }

        /// <summary>
        /// Shows the driver download dialog from this window; any exception while creating or
        /// showing it is logged and not rethrown.
        /// </summary>
        private void ShowPrinterDriverDownloadView()
        {
            try
            {
                var printerDriverDownloadView = new PrinterDriverDownloadView();
                printerDriverDownloadView.ShowDialog(null, this);
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        private async void ShowPrintSpoolerNoRunningView()
        {

        }

        /// <summary>
        /// Closes the window without any further step; changes already pushed into the view model
        /// through bindings are not undone here.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }      
    }
}
