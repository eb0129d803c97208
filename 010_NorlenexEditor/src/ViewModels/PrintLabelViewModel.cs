/*
 * A print-preview view model that wraps the label being edited, picks a printer, and turns the
 * label's settings into a PrintItem. It then runs a PrintTask on that printer and reacts to its
 * events. Print checks the printer and paper, builds the item, and wires the task's callbacks; the
 * printer then asks for a rendered image, RFID bytes and carving paths for each page, and each
 * request first moves PageNumber to that page. When the task completes, OnPrintCompleted advances
 * auto-increase table cells and refreshes the editing label. Some property changes in the preview
 * are passed on to that label so views bound to it re-read them.
 */
using CommunityToolkit.Mvvm.Input;
using Norlenex.Document.Views;
using Norlenex.Document.Views.DataBindings;
using Norlenex.Document.Views.Documents;
using Norlenex.Documents;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.ViewModels;
using Norlenex.Document.Views.ViewModels.Tables;
using norlenex.Editor.ViewModels.Navigates;
using norlenex.Print;
using global::Svg;
using norlenex.Util;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;

namespace norlenex.Editor.ViewModels
{
    public class PrintLabelViewModel : LabelViewModel
    {
        /// <summary>
        /// The base is built from the editing label's own Model and DataInfo, so the preview and
        /// the editor work on the same model object. The initial page-range assignments are made
        /// before the PropertyChanged handler is attached, so they are not routed through it.
        /// </summary>
        public PrintLabelViewModel(LabelViewModel label)
            : base(label.Model,label.DataInfo,true,label)
        {
            IsGridView = true;
            EditingLabel = label;
            IsPrintView = true;
            Initialize();
            // The print range starts as the whole document: pages 1 through PageCount.
            this.PrintEndPageNumber = PageCount;
            PageNumber = 1;

            // Attached last, so only later PageCount, DocumentShape, MirrorType and PrintDirection
            // changes keep the end page and the editing label in step.
            this.PropertyChanged += PrintLabelViewModel_PropertyChanged;

            // With an auto-increase binding, AutoIncreaseCount starts at 1.
            if(this.HasAutoCreaseDataBinding)
            {
                this.AutoIncreaseCount = 1;
            }
        }

        /// <summary>
        /// The label the user is editing; notifications are forwarded to it and its page and
        /// bindings are reset after a print.
        /// </summary>
        public LabelViewModel EditingLabel { get; protected set; }
        public event EventHandler PrintCompleted;

        public void RaisePrintCompleted()
        {
            PrintCompleted?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Keeps PrintEndPageNumber equal to PageCount and passes some property changes on to
        /// EditingLabel.
        /// </summary>
        private void PrintLabelViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PageCount")
            {
                // When the page count grows past the end page, the update is posted from a
                // background thread that waits 10 ms and then sets the value on the UI thread,
                // after this notification has finished. When the count stays the same or shrinks,
                // it is set at once. For example, end 3 and count 5 gives end 5 shortly after; end
                // 5 and count 2 gives end 2 immediately.
                if (this.PrintEndPageNumber < this.PageCount)
                {
                    var thread = new Thread(new ThreadStart(() =>
                    {
                        Thread.Sleep(10);
                        Avalonia.Threading.Dispatcher.UIThread.Invoke(() =>
                        {
                            try
                            {
                                this.PrintEndPageNumber = this.PageCount;
                            }
                            catch (Exception ex)
                            {
                                // Errors here are only logged, because they occur on the
                                // dispatcher outside any caller.
                                Log.Error($"Error:{ex}");
                            }
                        });
                    }))
                    {
                        IsBackground = true
                    };
                    thread.Start();
                }
                else
                {
                    this.PrintEndPageNumber = this.PageCount;
                }
                return;
            }
            else if (e.PropertyName == "DocumentShape")
            {
                // The label's shape geometry depends on the shape, so both names are raised on the
                // editing label.
                EditingLabel.OnPropertyChanged(e.PropertyName);
                EditingLabel.OnPropertyChanged("ShapeGeometry");
                return;
            }
            else if (e.PropertyName == "MirrorType")
            {
                EditingLabel.OnPropertyChanged("IsElementMirrorEnabled");
                EditingLabel.OnPropertyChanged(e.PropertyName);
                return;
            }
            else if (e.PropertyName == "PrintDirection")
            {
                // A change in print direction also changes rotation and the displayed size and
                // spacing, so the editing label is told to re-read all of them.
                EditingLabel.OnPropertyChanged(e.PropertyName);
                EditingLabel.OnPropertyChanged("RotateAngle");
                EditingLabel.OnPropertyChanged("DisplayWidth");
                EditingLabel.OnPropertyChanged("DisplayHeight");
                EditingLabel.OnPropertyChanged("DisplayColumnSpace");
                EditingLabel.OnPropertyChanged("DisplayRowSpace");
                return;
            }
        }

        /// <summary>
        /// The printable area's origin is the selected printer's default left and top margins, or 0
        /// when no printer is selected.
        /// </summary>
        public double PrintAreaX
        {
            get { return SelectedPrinter == null ? 0 : SelectedPrinter.DefaultMarginLeft; }
        }

        public double PrintAreaY
        {
            get { return SelectedPrinter == null ? 0 : SelectedPrinter.DefaultMarginTop; }
        }

		private bool _isShowCutDepth = true;
		/// <summary>
		/// The getter ignores the stored field and returns true unless IsUsbNetTF980Series holds.
		/// The SelectedPrinter setter raises this property's notification whenever the printer
		/// changes.
		/// </summary>
		public bool IsShowCutDepth
        {
			get { return !IsUsbNetTF980Series; }
			set
			{
				if (_isShowCutDepth != value)
				{
					_isShowCutDepth = value;
					OnPropertyChanged(nameof(_isShowCutDepth));
				}
			}
		}

		private bool _isShowParagraphs = true;
		/// <summary>
		/// Paragraph controls are shown only when there is more than one paragraph; the setter's
		/// field does not affect the getter.
		/// </summary>
		public bool IsShowParagraphs
        {
			get { return ParagraphsCount > 1; }
			set
			{
				if (_isShowParagraphs != value)
				{
					_isShowParagraphs = value;
					OnPropertyChanged(nameof(IsShowParagraphs));
				}
			}
		}

		public double PrintAreaWidth
        {
            get { return SelectedPrinter == null ? 0 : SelectedPrinter.MaxPrintWidth; }
        }
        public double PrintAreaHeight
        {
            // The height is the label's Height minus the printer's top margin, and 0 without a
            // printer.
            get { return SelectedPrinter == null ? 0 : Height - SelectedPrinter.DefaultMarginTop; }
        }

        private IPrinter _selectedPrinter;
        /// <summary>
        /// The VPath of the last non-null printer. It is kept when the selection becomes null, so a
        /// printer that reappears with the same VPath can be selected again and treated as a
        /// reconnect.
        /// </summary>
        private string _lastPrinterVPath;

        /// <summary>
        /// Virtual so subclasses can choose where the starting printer comes from.
        /// </summary>
        protected virtual IPrinter GetAppSelectedPrinter()
        {
            return AppViewModel.Instance.SelectedPrinter;
        }

        protected virtual void Initialize()
        {
            // The application-wide printer is preferred; otherwise the first listed printer is
            // used, or null when the list is empty. Selecting a printer runs
            // OnSelectedPrinterChanged, which writes it back to AppViewModel.
            SelectedPrinter = GetAppSelectedPrinter();
            if (SelectedPrinter == null)
            {
                SelectedPrinter = Printers.FirstOrDefault();
            }
            // Removing the handler before adding it means calling Initialize again does not attach
            // it twice.
            Printers.CollectionChanged -= Printers_CollectionChanged;
            Printers.CollectionChanged += Printers_CollectionChanged;
            UpdateSelectablePrintDensitys();
            UpdateSelectablePrintSpeeds();
            InitializeSelectablePrintDirections();
        }

        /// <summary>
        /// Only added items are checked. The first one whose VPath matches the remembered path is
        /// selected, and because the path matches, the setter treats it as a reconnect.
        /// </summary>
        private void Printers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                if (!string.IsNullOrWhiteSpace(_lastPrinterVPath))
                {
                    foreach (IPrinter printer in e.NewItems)
                    {
                        if (printer.VPath == _lastPrinterVPath)
                        {
                            SelectedPrinter = printer;
                            return;
                        }
                    }
                }
            }
        }

        public IPrinter SelectedPrinter
        {
            get
            {
                return _selectedPrinter;
            }
            set
            {
                // The value is compared by reference; assigning the same printer does nothing.
                if (_selectedPrinter != value)
                {
                    _selectedPrinter = value;
                    bool isReconnect = false;
                    if (_selectedPrinter != null)
                    {
                        // isReconnect is true when the new printer has the same VPath as the
                        // previous one. In that case the speed, density and paper lists are not
                        // rebuilt and the current values are kept.
                        isReconnect = _selectedPrinter.VPath == _lastPrinterVPath;
                        _lastPrinterVPath = _selectedPrinter.VPath;
                    }
                    OnSelectedPrinterChanged(isReconnect);
                    OnPropertyChanged("SelectedPrinter");
                    OnPropertyChanged("Icon");
                    OnPropertyChanged("OutPutAngle");
					OnPropertyChanged("IsShowCutDepth");
					if (SelectedPrinterChanged != null)
                    {
                        SelectedPrinterChanged(this, new EventArgs());
                    }
                }
            }
        }
        public event EventHandler SelectedPrinterChanged;

        private ObservableCollection<int> _selectablePrintSpeeds = new ObservableCollection<int>();
        public ObservableCollection<int> SelectablePrintSpeeds
        {
            get
            {
                return _selectablePrintSpeeds;
            }
        }

        private ObservableCollection<int> _selectablePrintDensitys = new ObservableCollection<int>();
        public ObservableCollection<int> SelectablePrintDensitys
        {
            get
            {
                return _selectablePrintDensitys;
            }
        }

        private ObservableCollection<PaperGapType> _selectablePaperTypes = new ObservableCollection<PaperGapType>();

        public ObservableCollection<PaperGapType> SelectablePaperTypes
        {
            get
            {
                return _selectablePaperTypes;
            }
        }

        private void InitializeSelectablePrintDirections()
        {
            this.SelectablePrintDirections.Clear();
            this.SelectablePrintDirections.Add(PrintDirection.Normal);
            this.SelectablePrintDirections.Add(PrintDirection.Rotate90);
            this.SelectablePrintDirections.Add(PrintDirection.Rotate180);
            this.SelectablePrintDirections.Add(PrintDirection.Rotate270);
        }

        /// <summary>
        /// On a new printer (not a reconnect), the selectable lists are rebuilt, and speed and
        /// density get the printer's defaults only where they are still 0, which means unset. Any
        /// non-null printer gets a fresh PrinterViewModel and becomes the application-wide
        /// selection. The printer-dependent properties are then re-raised in every case, including
        /// after a change to null.
        /// </summary>
        protected void OnSelectedPrinterChanged(bool isReconnect = false)
        {
            if (!isReconnect)
            {
                if (SelectedPrinter != null)
                {
                    this.UpdateSelectablePrintSpeeds();
                    this.UpdateSelectablePrintDensitys();
                    this.UpdateSelectablePaperTypes();
                }
            }
            if (SelectedPrinter != null)
            {
                if (!isReconnect)
                {
                    if (PrintSpeed == 0)
                    {
                        PrintSpeed = SelectedPrinter.DefaultSpeed;
                    }

                    if (PrintDensity == 0)
                    {
                        PrintDensity = SelectedPrinter.DefaultDensity;
                    }
                }
                SelectedPrinterVM = new PrinterViewModel(SelectedPrinter);
                OnPropertyChanged("PrintSpeed");
                OnPropertyChanged("PrintDensity");
                OnPropertyChanged("PaperGapType");
                AppViewModel.Instance.SelectedPrinter = SelectedPrinter;
            }
            else
            {
                SelectedPrinterVM = null;
            }
            OnPropertyChanged("PrintAreaX");
            OnPropertyChanged("PrintAreaY");
            OnPropertyChanged("PrintAreaWidth");
            OnPropertyChanged("PrintAreaHeight");
            OnPropertyChanged("CanSetSpeed");
            OnPropertyChanged("OffsetEnabled");
            OnPropertyChanged("IsInvertColor");
			OnPropertyChanged("OutPutAngle");
		}


        private PrinterViewModel _selectedPrinterVM;
        public PrinterViewModel SelectedPrinterVM
        {
            get
            {
                return _selectedPrinterVM;
            }
            set
            {
                if (_selectedPrinterVM != value)
                {
                    _selectedPrinterVM = value;
                    OnPropertyChanged("SelectedPrinterVM");
                }
            }
        }

        /// <summary>
        /// The speed list comes from the selected printer or, without one, from PrinterSeries. When
        /// neither is available the list stays empty. A speed of 0 is replaced by the source's
        /// default.
        /// </summary>
        private void UpdateSelectablePrintSpeeds()
        {
            SelectablePrintSpeeds.Clear();
            if (SelectedPrinter != null)
            {
                SelectedPrinter.GetSelectableSpeeds().ForEach(s => SelectablePrintSpeeds.Add(s));

                if (PrintSpeed == 0)
                {
                    PrintSpeed = SelectedPrinter.DefaultSpeed;
                }
            }
            else if (PrinterSeries != null)
            {
                PrinterSeries.GetSelectableSpeeds().ForEach(s => SelectablePrintSpeeds.Add(s));
                if (PrintSpeed == 0)
                {
                    PrintSpeed = PrinterSeries.DefaultSpeed;
                }
            }
            OnPropertyChanged("PrintSpeed");
        }

        /// <summary>
        /// Same as the speed list but for density. In the PrinterSeries branch, the series default
        /// is assigned even when a density is already set.
        /// </summary>
        private void UpdateSelectablePrintDensitys()
        {
            SelectablePrintDensitys.Clear();
            if (SelectedPrinter != null)
            {
                SelectedPrinter.GetSelectableDensitys().ForEach(d => SelectablePrintDensitys.Add(d));
                if (PrintDensity == 0)
                {
                    PrintDensity = SelectedPrinter.DefaultDensity;
                }
            }
            else if (PrinterSeries != null)
            {
                PrinterSeries.GetSelectableDensity().ForEach(d => SelectablePrintDensitys.Add(d));
                PrintDensity = PrinterSeries.DefaultDensity;
                if (PrintDensity == 0)
                {
                    PrintDensity = PrinterSeries.DefaultDensity;
                }
            }
            OnPropertyChanged("PrintDensity");
        }

        /// <summary>
        /// Fills the base class's SelectablePaperGapTypes, not SelectablePaperTypes declared above.
        /// The BSE40 series switches to gap paper. If the current type is not offered, the first
        /// entry is taken; an empty list gives the enum's default value.
        /// </summary>
        protected override void UpdateSelectablePaperTypes()
        {
            SelectablePaperGapTypes.Clear();
            if (SelectedPrinter != null)
            {
                SelectedPrinter.PaperTypes.ForEach(d => SelectablePaperGapTypes.Add(d));
            }
            else if (PrinterSeries != null)
            {
                PrinterSeries.PaperTypes.ForEach(d => SelectablePaperGapTypes.Add(d));

                if (PrinterSeries.PrinterSeriesType == norlenex.Print.Series.PrinterSeriesType.BSE40)
                {
                    PaperGapType = PaperGapType.GapPaper;
                }
            }

            if (!SelectablePaperGapTypes.Contains(this.PaperGapType))
            {
                PaperGapType = SelectablePaperGapTypes.FirstOrDefault();
            }
            OnPropertyChanged("PaperGapType");
        }

        private bool _printCurrentPage;
        public bool PrintCurrentPage
        {
            get
            {
                return _printCurrentPage;
            }
            set
            {
                if (_printCurrentPage != value)
                {
                    _printCurrentPage = value;
                    OnPropertyChanged("PrintCurrentPage");
                }
            }
        }

        private int _printCount = 1;
        /// <summary>
        /// The number of copies; it is passed to CreatePrintTask when a print starts.
        /// </summary>
        public int PrintCount
        {
            get
            {
                return _printCount;
            }
            set
            {
                if (_printCount != value)
                {
                    _printCount = value;
                    OnPropertyChanged("PrintCount");
                }
            }
        }
        private int _printPageCount = 1;
        public int PrintPageCount
        {
            get
            {
                return _printPageCount;
            }
            set
            {
                if (_printPageCount != value)
                {
                    _printPageCount = value;
                    OnPropertyChanged("PrintPageCount");
                }
            }
        }

        /// <summary>
        /// Speed can be set only for USBPrinter instances.
        /// </summary>
        public bool CanSetSpeed
        {
            get
            {
                if (SelectedPrinter != null && SelectedPrinter is USBPrinter)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Offsets apply to USB printers and to any other printer whose series is not Kts10;
        /// without a printer they are off. GetPrintItem copies OffsetX and OffsetY only when this
        /// is true.
        /// </summary>
        public bool OffsetEnabled
        {
            get
            {
                if (SelectedPrinter != null)
                {
                    if (SelectedPrinter is USBPrinter)
                    {
                        return true;
                    }
                    if (SelectedPrinter.SeriesType != norlenex.Print.Series.PrinterSeriesType.Kts10)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Takes a snapshot of the current settings for one print job. Width and height are
        /// floored, so 50.7 becomes 50. With document direction enabled, only Horizontal sets a
        /// direction (Rotate90); otherwise Direction keeps PrintItem's own initial value.
        /// </summary>
        public virtual PrintItem GetPrintItem()
        {
            PrintItem printItem = new PrintItem();
            printItem.CarvingInfo = GetCarvingInfo();
            printItem.Width = Math.Floor(this.ActualWidth);
            printItem.Height = Math.Floor(this.ActualHeight);
            printItem.IsAutoCut = this.IsAutoCut;
            printItem.IsMirrorPrint = this.IsMirrorPrint;
            printItem.Margin = this.PageMargin;
            printItem.Material = this.SelectedTubeConsumablesSpec;
            if (this.IsDocumentDirectionEnabled)
            {
                if (this.DocumentDirection == DocumentDirection.Horizontal)
                {
                    printItem.Direction = PrintDirection.Rotate90;
                }
            }
            else
            {
                printItem.Direction = this.PrintDirection;
            }
            printItem.Density = this.PrintDensity;
            printItem.Speed = this.PrintSpeed;
            printItem.PagerGapType = this.PaperGapType;
            if (OffsetEnabled)
            {
                printItem.OffsetX = OffsetX;
                printItem.OffsetY = OffsetY;
            }
            // Multi-page documents print the chosen range, or only the shown page when
            // PrintCurrentPage is set. A single page with an auto-increase binding still passes
            // the range. Any other label leaves the page numbers unset.
            if (this.HasMutilPage)
            {
                printItem.StartPageNumber = PrintStartPageNumber;
                printItem.EndPageNumber = PrintEndPageNumber;
                if (PrintCurrentPage)
                {
                    printItem.StartPageNumber = PageNumber;
                    printItem.EndPageNumber = PageNumber;
                }
            }
            else if (this.HasAutoCreaseDataBinding)
            {
                printItem.StartPageNumber = PrintStartPageNumber;
                printItem.EndPageNumber = PrintEndPageNumber;
            }
            // The RFID bytes here come from the model's text at build time. The per-page callback
            // OnGetRFIDData reads RFID.Text after moving to each page.
            if (this.RFID != null)
            {
                printItem.WriteRFID = true;
                printItem.RFIDType = RFID.Model.RFIDType;
                printItem.RFIDPosition = RFID.Model.RFIDPosition;
                printItem.RFIDData = GetRFIDData(this.RFID.Model.Text);
            }
            return printItem;
        }

        /// <summary>
        /// Parses the text as hex byte pairs after trimming it. An odd-length string gets a '0'
        /// appended, so "ABC" becomes "ABC0" and gives { 0xAB, 0xC0 }. Blank input returns null,
        /// and a non-hex pair makes Convert.ToInt32 throw a FormatException.
        /// </summary>
        public byte[] GetRFIDData(string rfidContent)
        {
            if (string.IsNullOrWhiteSpace(rfidContent))
            {
                return null;
            }
            rfidContent = rfidContent.Trim();
            if (rfidContent.Length % 2 != 0)
            {
                rfidContent = rfidContent.Insert(rfidContent.Length, "0");
            }
            byte[] datas = new byte[rfidContent.Length / 2];
            for (int i = 0; i < datas.Length; i++)
            {
                string s = rfidContent.Substring(i * 2, 2);
                datas[i] = (byte)Convert.ToInt32(s, 16);
            }
            return datas;
        }

        private double _scale = 1;
        private double _maxScale = 10;
        private double _minScale = 0.1;
        public double Scale
        {
            get
            {
                return _scale;
            }
            // The value is clamped to 0.1–10 after the inequality check. Zooming in from 9 gives
            // 10.8, which is stored as 10.
            set
            {
                if (_scale != value)
                {
                    _scale = value;
                    if (_scale > _maxScale)
                    {
                        _scale = _maxScale;
                    }
                    else if (_scale < _minScale)
                    {
                        _scale = _minScale;
                    }
                    OnPropertyChanged("Scale");
                }
            }
        }
        /// <summary>
        /// Each zoom step multiplies or divides by 1.2, so two steps in from 1 give 1.44.
        /// </summary>
        private const double ScaleBase = 1.2;
        public ICommand ZoomInCommand
        {
            get
            {
                return new RelayCommand(ZoomIn);
            }
        }

        public void ZoomIn()
        {
            this.Scale *= ScaleBase;
        }

        public ICommand ZoomOutCommand
        {
            get
            {
                return new RelayCommand(ZoomOut);
            }
        }

        public void ZoomOut()
        {
            Scale /= ScaleBase;
        }

        public ICommand NoZoomCommand
        {
            get
            {
                return new RelayCommand(NoZoom);
            }
        }

        public void NoZoom()
        {
            this.Scale = 1;
        }

        private bool _isMirrorPrint;
        public bool IsMirrorPrint
        {
            get
            {
                return _isMirrorPrint;
            }
            set
            {
                if (_isMirrorPrint != value)
                {
                    _isMirrorPrint = value;
                    OnPropertyChanged("IsMirrorPrint");
                }
            }
        }

        /// <summary>
        /// The print range is inclusive and 1-based; GetPrintItem copies it into the PrintItem for
        /// multi-page or auto-increase labels.
        /// </summary>
        private int _printStartPageNumber = 1; //起始页码
        public int PrintStartPageNumber
        {
            get
            {
                return _printStartPageNumber;
            }
            set
            {
                if (_printStartPageNumber != value)
                {
                    _printStartPageNumber = value;
                    OnPropertyChanged("PrintStartPageNumber");
                }
            }
        }

        private int _printEndPageNumber = 1; //终止页码
        public int PrintEndPageNumber
        {
            get
            {
                return _printEndPageNumber;
            }
            set
            {
                if (_printEndPageNumber != value)
                {
                    _printEndPageNumber = value;
                    OnPropertyChanged("PrintEndPageNumber");
                }
            }
        }

        private RelayCommand<Control> _printCommand;
        /// <summary>
        /// Created once so that NotifyCanExecuteChanged reaches the same instance that views are
        /// bound to.
        /// </summary>
        public RelayCommand<Control> PrintCommand
        {
            get
            {
                if (_printCommand == null)
                {
                    _printCommand = new RelayCommand<Control>(Print, CanPrint);
                }
                return _printCommand;
            }
        }

        /// <summary>
        /// Printing is blocked only while the current task is in the Printing state; with no task
        /// it is allowed.
        /// </summary>
        private bool CanPrint(object args)
        {
            return _printTask == null || _printTask.State != PrintTaskState.Printing;
        }

        public ICommand CancelPrintCommand
        {
            get
            {
                return new RelayCommand(CancelPrint);
            }
        }

        /// <summary>
        /// The cancel flag is set before the task is cancelled, so a later OnPrintCompleted
        /// advances auto-increase values by zero items.
        /// </summary>
        public void CancelPrint()
        {
            _isCanceled = true;
            if (_printTask != null)
            {
                _printTask.Cancel();
            }
            if (PrintCanceled != null)
            {
                PrintCanceled(this, new EventArgs());
            }
        }

        public event EventHandler PrintCanceled;

        protected PrintTask _printTask;
        protected Window _printWindow;
        protected Control _canvas;
        protected bool _isCanceled;
        /// <summary>
        /// Resolves the window first, because the paper and bounds checks change its cursor. With
        /// no printer or an offline one, the method returns without any message.
        /// </summary>
        public virtual void Print(Control canvas)
        {
            _printWindow = TopLevel.GetTopLevel(canvas) as Window;
            if (SelectedPrinter == null)
            {
                return;
            }
            if (!SelectedPrinter.IsOnline)
            {
                return;
            }

            // A printer in Glue mode is swapped for the first listed printer of the type named in
            // its PrinterTypeAttribute (that type or a subclass) that is not in Glue mode. If none
            // is found, the glue printer stays selected.
            if (SelectedPrinter.PrintMode == PrintMode.Glue)
            {
                PrinterTypeAttribute firstPrinterAttr = SelectedPrinter.GetType().GetCustomAttribute<PrinterTypeAttribute>();
                if (firstPrinterAttr != null)
                {
                    IPrinter printer = this.Printers.FirstOrDefault((t) =>
                    {
                        Type type = t.GetType();
                        return type == firstPrinterAttr.PrinterType || type.IsSubclassOf(firstPrinterAttr.PrinterType);
                    });
                    if (printer != null)
                    {
                        if(printer.PrintMode != PrintMode.Glue)
                        {
                            SelectedPrinter = printer;
                        }
                    }
                }
            }

            if (!CheckPaperSize())
            {
                return;
            }
            if(CheckElementsOutContentBounds())
            {
                return;
            }
            // The flag is reset for each job so that a cancel from an earlier job does not zero
            // this job's auto-increase step.
            _isCanceled = false;

            //执行打印任务
            PrintItem printItem = GetPrintItem();
            _printTask = CreatePrintTask(printItem, PrintCount);
            // The handlers and callbacks are attached before Do hands the task to the printer. The
            // printer calls them for each page's image, RFID data, carving paths and print UI.
            _printTask.ProgressChanged += _printTask_ProgressChanged;
            _printTask.StateChanged += _lastPrintTask_StateChanged;
            _printTask.GetPrintImageHandler = GetImage;
            _printTask.GetRFIDDataHandler = OnGetRFIDData;
            _printTask.PageNumberChanged += _printTask_PageNumberChanged;
            _printTask.GetCarvingPathsHandler = GetCarvingInfo;
            _printTask.GetPrintUIHandler = GetPrintUI;
            SelectedPrinter.Do(_printTask);

            // Disables the Print command now that a task exists; the command is enabled again when
            // the task's state changes.
            PrintCommand.NotifyCanExecuteChanged();

            ShowProgressView();
        }

        /// <summary>
        /// Only printers that can report paper size are checked. They get one query and up to three
        /// retries, four in all. The print goes ahead only when the reported size exactly equals
        /// Height; no answer or a different size stops it. The cursor is reset even if a query
        /// throws.
        /// </summary>
        protected virtual bool CheckPaperSize()
        {
            try
            {
                if (SelectedPrinter is IGetPaperSizeEnabledPrinter)
                {
                    this._printWindow.Cursor = new global::Avalonia.Input.Cursor(global::Avalonia.Input.StandardCursorType.Wait);
                    var device = SelectedPrinter as IGetPaperSizeEnabledPrinter;
                    double? paperSize = device.GetPaperSize();
                    int tryCount = 3, currentCount = 0;
                    while (!paperSize.HasValue && currentCount < tryCount)
                    {
                        paperSize = device.GetPaperSize();
                        currentCount++;
                    }
                    if (paperSize.HasValue)
                    {
                        if (paperSize.Value == this.Height)
                        {
                            return true;
                        }
                    }
                    return false;
                }
                return true;
            }
            finally
            {
                this._printWindow.Cursor = new global::Avalonia.Input.Cursor(global::Avalonia.Input.StandardCursorType.Arrow);
            }
        }

        /// <summary>
        /// Shows a wait cursor and reports no elements out of bounds; subclasses can override this
        /// to block the print by returning true.
        /// </summary>
        protected virtual bool CheckElementsOutContentBounds()
        {
            try
            {
                this._printWindow.Cursor = new global::Avalonia.Input.Cursor(global::Avalonia.Input.StandardCursorType.Wait);
                return false;
            }finally
            {
                this._printWindow.Cursor = new global::Avalonia.Input.Cursor(global::Avalonia.Input.StandardCursorType.Arrow);
            }
        }

        /// <summary>
        /// Records that at least one page made progress, so OnPrintCompleted will advance
        /// auto-increase values.
        /// </summary>
        protected void _printTask_ProgressChanged(PrintTask sender, int printedPageCount)
        {
            this._hasChange = true;
        }

        protected virtual PrintTask CreatePrintTask(PrintItem printItem, int printCount)
        {
            // Uses the PrintCount property rather than the printCount argument.
            return SelectedPrinter.CreatePrintTask(printItem, PrintCount);
        }

        /// <summary>
        /// A USB printer also gets the progress view model as its DataContext. The view itself is
        /// opened through ActionManager.
        /// </summary>
        protected virtual void ShowProgressView()
        {
            PrintProgressViewModel printProgressViewModel = new PrintProgressViewModel(_printTask,this);
            if (SelectedPrinter is USBPrinter device1)
            {
                device1.DataContext = printProgressViewModel;
            }
            ActionManager.Do(this, Actions.ShowPrintProgressView, printProgressViewModel);
        }

        private void _printTask_PageNumberChanged(PrintTask sender, int pageNumber)
        {
        }

        protected bool _hasChange;
        /// <summary>
        /// Runs once per job that made progress; clearing _hasChange stops a repeated completion
        /// from adding the step twice. The step is rows × columns, with a minimum of 1, or 0 after
        /// a cancel. For example, 2 × 3 items at ActualPageIndex 4 set each auto-increase table
        /// cell to GetValue(10).
        /// </summary>
        public virtual void OnPrintCompleted()
        {
            if (!this._hasChange)
            {
                return;
            }
            this._hasChange = false;
            //处理自动递增序号
            bool isIncreased = false;
            int itemCount = ActualRowCount * ActualColumnCount;
            if(itemCount < 1)
            {
                itemCount = 1;
            }
            if(_isCanceled)
            {
                itemCount = 0;
            }
            foreach(var element in Elements)
            {
                // Top-level auto-increase bindings only mark the label as changed; only table
                // cells get a new value in this loop.
                if(element.DataBinding is AutoIncreaseDataBindingViewModel autoIncreasedDataBinding)
                {
                    isIncreased = true;
                }
                if(element is TableViewModel table)
                {
                    foreach(TableCellViewModel cell in table.Cells)
                    {
                        if(cell.DataBinding is AutoIncreaseDataBindingViewModel autoIncreasedDataBinding1)
                        {
                            object newValue = autoIncreasedDataBinding1.GetValue(this.ActualPageIndex + itemCount);
                            cell.SetCurrentValue(newValue);
                            cell.OnBindingValueChanged();
                            isIncreased = true;
                        }
                    }
                }
            }
            // The preview goes back to the range's first page unless a single page was printed or
            // the task reports IsChangePrint.
            if (!PrintCurrentPage && !this._printTask.IsChangePrint)
            {
                PageNumber = PrintStartPageNumber;
            }

            // The editing label is returned to page 1 and every binding is re-read, so it shows
            // the advanced values.
            EditingLabel.PageNumber = 1;
            foreach (var element in EditingLabel.Elements)
            {
                element.OnBindingValueChanged();
                if (element is TableViewModel table)
                {
                    foreach (TableCellViewModel cell in table.Cells)
                    {
                        cell.OnBindingValueChanged();
                    }
                }
            }
            if (isIncreased)
            {
                EditingLabel.IsChanged = true;
            }
            RaisePrintCompleted();
        }

        /// <summary>
        /// The state can change away from the UI thread, so the command refresh is dispatched to
        /// it. Only Completed triggers the post-print work.
        /// </summary>
        protected void _lastPrintTask_StateChanged(PrintTask sender, PrintTaskState newState)
        {
            Dispatcher.UIThread.Invoke(() =>
            {
                PrintCommand.NotifyCanExecuteChanged();
            });
            if (newState == PrintTaskState.Completed)
            {
                UIAction.Run(OnPrintCompleted);
            }
        }

        private CarvingInfo GetCarvingInfo(int pageNumber)
        {
            this.PageNumber = pageNumber;
            return GetCarvingInfo();
        }

        /// <summary>
        /// No carving data in print-only mode. For horizontal labels the size is swapped, so a 40 ×
        /// 30 label gives 30 × 40.
        /// </summary>
        private CarvingInfo GetCarvingInfo()
        {
            if (PrintAndCarvingState == PrintAndCarvingState.PrintOnly)
            {
                return null;
            }
            CarvingInfo carvingInfo = new CarvingInfo();
            carvingInfo.PathList = GetCarvingPaths();
            carvingInfo.Width = this.Width;
            carvingInfo.Height = this.Height;
            if (this.IsHorizontal)
            {
                carvingInfo.Width = this.Height;
                carvingInfo.Height = this.Width;
            }
            carvingInfo.OffsetX = OffsetX;
            carvingInfo.OffsetY = OffsetY;
            return carvingInfo;
        }

        /// <summary>
        /// A visible color counts as black when any channel, scaled by 256 divided by alpha, falls
        /// below 150. A fully transparent color is never black.
        /// </summary>
        private static bool IsBlack(Color color)
        {
            int threshold = 150;
            if (color.A > 0)
            {
                double m = 256.0 / color.A;
                return (color.R * m < threshold) || (color.G * m < threshold) || (color.B * m < threshold);
            }
            return false;
        }

        /// <summary>
        /// Carving paths are hidden only while the print UI is laid out. The scale turns
        /// ActualWidth into printer pixels with a correction for screen DPI. For example, a DPI of
        /// 192 gives 0.5; with 8 pixels per unit this gives 4, so a width of 50 becomes 200.
        /// </summary>
        protected virtual IImage BuildImage()
        {
            this.IsHideCarvingPath = true;
            PixelPoint physical = SystemUtil.GetDpiFromMainWindow();
            double scale = 96.0 / physical.X;
            double scale1 = this.SelectedPrinter.PixelCountPerMM * scale;
            double width = this.ActualWidth * scale1;
            double height = this.ActualHeight * scale1;
            Control printUI = GetPrintUI(PageNumber, scale1);
            printUI.Arrange(new Avalonia.Rect(0,0, width, height));
            printUI.UpdateLayout();
            this.IsHideCarvingPath = false;
            var image = new BigUIImage(printUI, scale);
            // The image is built before the print UI is disposed.
            DisposePrintUI(printUI);
            return image;
        }

        protected void DisposePrintUI(Control printUI)
        {
            try
            {
                if(printUI is IDisposable d)
                {
                    d.Dispose();
                }
            }
            catch(Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// Must be assigned before any print runs, because GetPrintUI calls it without a null
        /// check.
        /// </summary>
        public GetPrintUIHandler GetPrintUIHandler { get; set; }

        /// <summary>
        /// Moves to the page before building its UI so bindings show that page's values.
        /// </summary>
        private Control GetPrintUI(int pageNumber, double scale)
        {
            this.PageNumber = pageNumber;
            return GetPrintUIHandler(this, pageNumber, scale);
        }

        /// <summary>
        /// Returns null in carving-only mode. Otherwise it blocks until the UI thread has moved to
        /// the page, updated layout and rendered it. A rendering error is logged and yields null.
        /// </summary>
        private IImage GetImage(int pageNumber)
        {
            if (PrintAndCarvingState == PrintAndCarvingState.CarvingOnly)
            {
                return null;
            }
            IImage image = null;
            Dispatcher.UIThread.Invoke(() =>
            {
                try
                {
                    this.PageNumber = pageNumber;
                    ForceUpdateLayout();
                    image = BuildImage();
                }catch(Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
            });
            return image;
        }

        private byte[] OnGetRFIDData(int pageNumber)
        {
            this.PageNumber = pageNumber;
            if(this.RFID == null)
            {
                return null;
            }
            return GetRFIDData(this.RFID.Text);
        }

        /// <summary>
        /// Multi-color output is always off in the print view.
        /// </summary>
        public override bool IsMutilColorEnabled
        {
            get
            {
                return false;
            }
        }
        public override double OutPutAngle
        {
            get
            {
                if (SelectedPrinter != null)
                {
                    return SelectedPrinter.OutPutAngle;
                }
                return 0;
            }
        }

        /// <summary>
        /// Inversion is forced off when the printer cannot reverse black and white. Without a
        /// printer, or when it can, the base value is used.
        /// </summary>
        public override bool IsInvertColor
        {
            get
            {
                if (SelectedPrinter != null && !SelectedPrinter.IsReverseWhiteBlackEnabled)
                {
                    return false;
                }
                return base.IsInvertColor;
            }
            set
            {
                base.IsInvertColor = value;
            }
        }

        /// <summary>
        /// When set, these replace the base content margins; null falls back to the base
        /// calculation.
        /// </summary>
        public double? ContentMarginTop { get; set; }
        public double? ContentMarginBottom { get; set; }

        public override double GetContentMarginTop()
        {
            if (ContentMarginTop != null)
            {
                return ContentMarginTop.Value;
            }
            return base.GetContentMarginTop();
        }

        public override double GetContentMarginBottom()
        {
            if (ContentMarginBottom != null)
            {
                return ContentMarginBottom.Value;
            }
            return base.GetContentMarginBottom();
        }
    }
}
