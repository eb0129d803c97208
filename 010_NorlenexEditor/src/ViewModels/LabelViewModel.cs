using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using norlenex.Editor.Services;
using norlenex.Editor.ViewModels.Files;
using norlenex.Print.Series;
using norlenex.Print.TubeMarking;
using norlenex.Util;
using Norlenex.Document.Views.Documents;
using Norlenex.Templates;
using Norlenex.Document.Views.ViewModels;
using Norlenex.Documents;
using Norlenex.Documents.ViewModels;
using Norlenex.Templates.Cloud;
using Norlenex.WebApi.Model;

namespace norlenex.Editor.ViewModels
{
    /// <summary>
    /// An open label: the document of a LabelInfo shown as a tab of the main window (title,
    /// selection, unsaved changes), with the printer series it is made for, its file and its cloud
    /// record (DataInfo). Open, save and the label tabs run through it; a tube-marking label holds
    /// its paragraphs (ParagraphViewModel) and edits one of them at a time.
    /// </summary>
    public class LabelViewModel : DocumentViewModel, ITabItemViewModel
    {
        private bool _isSelected;
        private bool _isChanged;
        private string _filePath;
        private PrinterSeries _printerSeries;
        private ObservableCollection<PrinterInfo> _printersInfo = new ObservableCollection<PrinterInfo>();
        private PrinterInfo _selectedPrinterInfo;
        private TubeConsumablesType _selectedTubeConsumablesType;
        private NorlenexTubeConsumablesSpec _selectedTubeConsumablesSpec;
        private ParagraphViewModel _editingParagraph;
        private int _paragraphNumber = 1;
        private RelayCommand _nextParagraphCommand;
        private RelayCommand _previousParagraphCommand;
        /// <summary>Set while a save runs (a save started meanwhile returns at once).</summary>
        protected bool _isSaving;

        public LabelViewModel(LabelInfo label, DataInfo dataInfo = null, bool isReadOnly = false, LabelViewModel parent = null)
            : base(label, isReadOnly, parent)
        {
            DataInfo = dataInfo;
            Parent = parent;
            // The editor zooms the label as a whole (DocumentViewModel's ActualScale, the edit
            // handles' size); the previews set their own mode.
            ResizeMode = Norlenex.Documents.ViewModels.DocumentResizeMode.Scale;
            _printerSeries = FindPrinterSeries(label.SeriesID);
            label.SeriesID ??= _printerSeries?.ID;
            ReloadPrinters();
            Paragraphs = new ObservableCollection<ParagraphViewModel>();
            // A tube-marking label's paragraphs, for the label and for its print view model (whose
            // parent is the label); a paragraph's own model holds none.
            if (label.Paragraphs != null)
            {
                foreach (var paragraph in label.Paragraphs)
                {
                    Paragraphs.Add(new ParagraphViewModel(paragraph, dataInfo as SimpleTemplateInfo, this));
                }
                _editingParagraph = Paragraphs.FirstOrDefault();
            }
            PropertyChanged += LabelViewModel_PropertyChanged;
            Operations.CollectionChanged += (s, e) => IsChanged = true;
        }

        public LabelViewModel(LabelInfo label, DataInfo dataInfo, LabelViewModel parent)
            : this(label, dataInfo, false, parent)
        {
        }

        /// <summary>The label as its file and the web API hold it.</summary>
        public new LabelInfo Model => (LabelInfo)base.Model;

        /// <summary>The tube-marking label a paragraph belongs to; null for a label.</summary>
        public new LabelViewModel Parent { get; set; }

        /// <summary>The label's record in the cloud template list (null for a label not uploaded).</summary>
        public DataInfo DataInfo { get; set; }

        public object Title
        {
            get => Model.Name;
            set
            {
                if (Model.Name != value?.ToString())
                {
                    Model.Name = value?.ToString();
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                    if (value && AppViewModel.Instance != null)
                    {
                        AppViewModel.Instance.SelectedItem = this;
                    }
                }
            }
        }

        /// <summary>Unsaved edits: set by every operation and document change, cleared by a save.</summary>
        public bool IsChanged
        {
            get => _isChanged;
            set
            {
                if (_isChanged != value)
                {
                    _isChanged = value;
                    OnPropertyChanged(nameof(IsChanged));
                }
            }
        }

        /// <summary>The .pl file the label was opened from or saved to.</summary>
        public virtual string FilePath
        {
            get => _filePath;
            set
            {
                if (_filePath != value)
                {
                    _filePath = value;
                    Model.FilePath = value;
                    OnPropertyChanged(nameof(FilePath));
                }
            }
        }

        /// <summary>Whether the properties of the label (size, series) may be edited in place.</summary>
        public bool CanEditProperty { get; set; } = true;

        #region Printer series

        public virtual PrinterSeries PrinterSeries
        {
            get => _printerSeries;
            set
            {
                if (_printerSeries != value)
                {
                    var old = _printerSeries;
                    _printerSeries = value;
                    Model.SeriesID = value?.ID;
                    OnPrinterSeriesChanged(old, value);
                    OnPropertyChanged(nameof(PrinterSeries));
                }
            }
        }

        public virtual PrinterSeriesViewModel PrinterSeriesVM
        {
            get => AppViewModel.PrinterSeriesVMList.FirstOrDefault(vm => vm.Model == PrinterSeries);
            set => PrinterSeries = value?.Model;
        }

        protected virtual void OnPrinterSeriesChanged(PrinterSeries oldSeries, PrinterSeries newSeries)
        {
            OnPropertyChanged(nameof(PrinterSeriesVM));
            OnPropertyChanged(nameof(PrinterSeriesType));
            OnPropertyChanged(nameof(IsTubeMarkingSeries));
            OnPropertyChanged(nameof(IsUsbNetTF980Series));
            OnPropertyChanged(nameof(IsPT210Series));
            ReloadPrinters();
        }

        public virtual PrinterSeriesType GetPrinterSeriesType()
        {
            return PrinterSeries?.PrinterSeriesType ?? default;
        }

        public PrinterSeriesType PrinterSeriesType => GetPrinterSeriesType();

        /// <summary>The way the series' paper runs through the printer.</summary>
        public norlenex.Print.PaperDirection PaperDirection => PrinterSeries?.PaperDirection ?? default;

        public bool IsTubeMarkingSeries => PrinterSeries != null && PrinterSeriesType == PrinterSeriesType.TubeMarking;

        public bool IsUsbNetTF980Series => PrinterSeries != null && PrinterSeriesType == PrinterSeriesType.USBNET_TF980Series;

        /// <summary>A PT-210 series label takes its height from PT210EHeightList (the new-label window's list), not a typed one.</summary>
        public bool IsPT210Series => PrinterSeries != null && PrinterSeriesType == PrinterSeriesType.PT210Series;

        /// <summary>
        /// The heights of a PT-210 series label: its tapes, 9 mm (the series' print width and default
        /// height) and 12 mm (its largest; the PT-210E prints a label over 9 mm on 12 mm).
        /// </summary>
        public System.Collections.Generic.List<double> PT210EHeightList { get; } = new System.Collections.Generic.List<double> { 9, 12 };

        /// <summary>The printers of the series that the label offers (tube-marking labels).</summary>
        public virtual ObservableCollection<PrinterInfo> PrintersInfo
        {
            get => _printersInfo;
            set
            {
                _printersInfo = value;
                OnPropertyChanged(nameof(PrintersInfo));
            }
        }

        public virtual PrinterInfo SelectedPrinterInfo
        {
            get => _selectedPrinterInfo;
            set
            {
                if (_selectedPrinterInfo != value)
                {
                    _selectedPrinterInfo = value;
                    // The model's consumable types; the one holding the label's spec is selected.
                    TubeConsumablesTypes.Clear();
                    value?.TubeConsumablesTypes?.ForEach(TubeConsumablesTypes.Add);
                    SelectedTubeConsumablesType = TubeConsumablesTypes.FirstOrDefault(t => t.norlenexTubeConsumablesSpecList?.Any(s => s.id == Model.TubeConsumablesSpecId) == true)
                        ?? TubeConsumablesTypes.FirstOrDefault();
                    OnPropertyChanged(nameof(SelectedPrinterInfo));
                }
            }
        }

        public virtual TubeConsumablesType SelectedTubeConsumablesType
        {
            get => _selectedTubeConsumablesType;
            set
            {
                if (_selectedTubeConsumablesType != value)
                {
                    _selectedTubeConsumablesType = value;
                    OnPropertyChanged(nameof(TubeConsumablesSpecs));
                    // The label's spec when the type lists it, else the type's default, else its first.
                    SelectedTubeConsumablesSpec = TubeConsumablesSpecs?.FirstOrDefault(s => s.id == Model.TubeConsumablesSpecId)
                        ?? TubeConsumablesSpecs?.FirstOrDefault(s => s.isDefault == 1) ?? TubeConsumablesSpecs?.FirstOrDefault();
                    OnPropertyChanged(nameof(SelectedTubeConsumablesType));
                }
            }
        }

        /// <summary>The specs of the selected consumable type.</summary>
        public System.Collections.Generic.List<NorlenexTubeConsumablesSpec> TubeConsumablesSpecs => SelectedTubeConsumablesType?.norlenexTubeConsumablesSpecList;

        public virtual NorlenexTubeConsumablesSpec SelectedTubeConsumablesSpec
        {
            get => _selectedTubeConsumablesSpec;
            set
            {
                if (_selectedTubeConsumablesSpec != value)
                {
                    _selectedTubeConsumablesSpec = value;
                    Model.TubeConsumablesSpecId = value?.id;
                    OnPropertyChanged(nameof(SelectedTubeConsumablesSpec));
                }
            }
        }

        /// <summary>
        /// Refills PrintersInfo with the printers of the label's series: the web API's machines of
        /// the series, else the defaults of the series' own models; the connected tube printer's
        /// model is selected, else the first.
        /// </summary>
        protected virtual void ReloadPrinters()
        {
            PrintersInfo.Clear();
            var printers = PrinterSeries == null ? null : AppViewModel.Instance?.GetSeriesPrinters(PrinterSeries.ID)
                ?? PrinterSeries.GetPrinters()?.Select(name => DefTubePrinterInfoFactory.MakeInfo(Enum.TryParse(name, out TubePrinterSeries model) ? model : TubePrinterSeries.UnKnown))
                    .Where(info => info != null).ToList();
            printers?.ForEach(PrintersInfo.Add);
            string connected = AppViewModel.Instance?.SelectedTubeMarkingPrinter?.Name;
            SelectedPrinterInfo = PrintersInfo.FirstOrDefault(p => p.mModel == connected) ?? PrintersInfo.FirstOrDefault();
        }

        /// <summary>The angle the selected printer turns its output by (none in the editor).</summary>
        public virtual double OutPutAngle => 0;

        /// <summary>Refreshes the paper types a print can choose (the print view overrides it).</summary>
        protected virtual void UpdateSelectablePaperTypes()
        {
        }

        /// <summary>
        /// The series of a label; a label made without one (a new label) takes the editor's
        /// current series, else the first it offers.
        /// </summary>
        private static PrinterSeries FindPrinterSeries(string seriesId)
        {
            var list = AppViewModel.PrinterSeriesList;
            if (string.IsNullOrEmpty(seriesId))
            {
                var current = AppViewModel.Instance?.CurrentPrinterSeries;
                return list.FirstOrDefault(s => s.ID == current) ?? list.FirstOrDefault();
            }
            return list.FirstOrDefault(s => s.ID == seriesId);
        }

        #endregion

        #region Size, layout and print settings

        private double? _createWidth;
        private double? _createHeight;
        private object _currentView;
        private bool _isFollewMachineTubeConsumablesSpecEnable;
        private bool _isInModifyTemplateView;

        /// <summary>
        /// The width typed in the new-label window (null: not given, the series default or auto
        /// width applies); a value becomes the label's width.
        /// </summary>
        public double? CreateWidth
        {
            get => _createWidth;
            set
            {
                _createWidth = value;
                if (value.HasValue)
                {
                    Width = value.Value;
                }
                OnPropertyChanged(nameof(CreateWidth));
                OnPropertyChanged(nameof(DisplayWidth));
            }
        }

        /// <summary>The height typed in the new-label window, as CreateWidth.</summary>
        public double? CreateHeight
        {
            get => _createHeight;
            set
            {
                _createHeight = value;
                if (value.HasValue)
                {
                    Height = value.Value;
                }
                OnPropertyChanged(nameof(CreateHeight));
                OnPropertyChanged(nameof(DisplayHeight));
            }
        }

        /// <summary>The sizes the previews write on the label (millimetres).</summary>
        public double DisplayWidth => Math.Round(Width, 2);

        public double DisplayHeight => Math.Round(Height, 2);

        public double DisplayRowSpace => Math.Round(RowSpace, 2);

        public double DisplayColumnSpace => Math.Round(ColumnSpace, 2);

        public double DisplayHalfRowSpace => RowSpace / 2;

        public double DisplayHalfColumnSpace => ColumnSpace / 2;

        /// <summary>The turn of the label on the preview (the print direction's angle).</summary>
        public int RotateAngle => PrintDirection switch
        {
            norlenex.Print.PrintDirection.Rotate90 => 90,
            norlenex.Print.PrintDirection.Rotate180 => 180,
            norlenex.Print.PrintDirection.Rotate270 => 270,
            _ => 0,
        };

        public norlenex.Print.PrintDirection PrintDirection
        {
            get => Model.PrintDirection;
            set
            {
                if (Model.PrintDirection != value)
                {
                    Model.PrintDirection = value;
                    OnPropertyChanged(nameof(PrintDirection));
                    OnPropertyChanged(nameof(RotateAngle));
                }
            }
        }

        /// <summary>The print directions the label may be printed in: the four turns, whatever the
        /// printer, as the print window offers them (PrintLabelViewModel).</summary>
        public ObservableCollection<norlenex.Print.PrintDirection> SelectablePrintDirections { get; } =
            new ObservableCollection<norlenex.Print.PrintDirection> { norlenex.Print.PrintDirection.Normal, norlenex.Print.PrintDirection.Rotate90,
                norlenex.Print.PrintDirection.Rotate180, norlenex.Print.PrintDirection.Rotate270 };

        public norlenex.Print.PaperGapType PaperGapType
        {
            get => Model.PaperGapTye;
            set
            {
                if (Model.PaperGapTye != value)
                {
                    Model.PaperGapTye = value;
                    OnPropertyChanged(nameof(PaperGapType));
                }
            }
        }

        public int PrintSpeed
        {
            get => Model.PrintSpeed;
            set
            {
                if (Model.PrintSpeed != value)
                {
                    Model.PrintSpeed = value;
                    OnPropertyChanged(nameof(PrintSpeed));
                }
            }
        }

        public int PrintDensity
        {
            get => Model.PrintDensity;
            set
            {
                if (Model.PrintDensity != value)
                {
                    Model.PrintDensity = value;
                    OnPropertyChanged(nameof(PrintDensity));
                }
            }
        }

        public bool IsAutoCut
        {
            get => Model.IsAutoCut;
            set
            {
                if (Model.IsAutoCut != value)
                {
                    Model.IsAutoCut = value;
                    OnPropertyChanged(nameof(IsAutoCut));
                }
            }
        }

        /// <summary>The printers the label can be printed on (the editor's connected printers).</summary>
        public ObservableCollection<norlenex.Print.IPrinter> Printers => AppViewModel.Printers;

        /// <summary>The paper types a print of the label can choose.</summary>
        public ObservableCollection<norlenex.Print.PaperGapType> SelectablePaperGapTypes { get; } =
            new ObservableCollection<norlenex.Print.PaperGapType>();

        public double OffsetX
        {
            get => Model.OffsetX;
            set
            {
                Model.OffsetX = value;
                OnPropertyChanged(nameof(OffsetX));
            }
        }

        public double OffsetY
        {
            get => Model.OffsetY;
            set
            {
                Model.OffsetY = value;
                OnPropertyChanged(nameof(OffsetY));
            }
        }

        /// <summary>Whether a print prints, carves, or both (carving printers).</summary>
        public PrintAndCarvingState PrintAndCarvingState
        {
            get => Model.PrintAndCarvingState;
            set
            {
                Model.PrintAndCarvingState = value;
                OnPropertyChanged(nameof(PrintAndCarvingState));
            }
        }

        /// <summary>Raises PropertyChanged for another view model (the print view refreshes the label's sizes).</summary>
        public new void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>The label's RFID element (the text its printer writes to the tag), if any.</summary>
        public RFIDViewModel RFID => Elements.OfType<RFIDViewModel>().FirstOrDefault();

        /// <summary>
        /// The copies the print preview lays out are label view models too: the document's page
        /// rules read IsTubeMarkingSeries from its concrete type.
        /// </summary>
        public override DocumentViewModel Clone() => new LabelViewModel(Model, DataInfo, IsReadOnly, Parent);

        /// <summary>An RFID element is edited and printed through its own view model.</summary>
        public override DocumentElementViewModel GetViewModel(Norlenex.Document.Views.DocumentElement element, DocumentViewModel parent = null, bool isManualNew = false)
        {
            if (element is RFIDElement rfid)
            {
                return new RFIDViewModel(rfid, this);
            }
            return base.GetViewModel(element, parent, isManualNew);
        }

        /// <summary>The smallest page margin of the label's series (0 without a series).</summary>
        public double MinPageMargin => PrinterSeries?.MinPageMargin ?? 0;

        /// <summary>The largest table a label takes: one row or column per millimetre of the label.</summary>
        public int TableRowCountMaxValue => Math.Max(1, (int)Height);

        public int TableColumnCountMaxValue => Math.Max(1, (int)Width);

        public override bool IsAutoWidthEnabled => PrinterSeries?.IsAutoWidthEnabled ?? false;

        public override bool IsAutoHeightEnabled => PrinterSeries?.IsAutoHeightEnabled ?? false;

        public override bool IsContentMarginEnabled => PrinterSeries?.IsContentMarginEnabled ?? false;

        public override bool IsDocumentDirectionEnabled => PrinterSeries?.IsDocumentDirectionEnabled ?? false;

        public override bool IsMutilColorEnabled => PrinterSeries?.IsMutilColrEnabled ?? false;

        public override bool IsCarvingEnabled => PrinterSeries?.IsCarvingEnabled ?? false;

        public override bool IsAnyAngleRotateEnabled => PrinterSeries?.IsAnyAngleRotateEnabled ?? false;

        /// <summary>The settings panel the new-label window shows for the label's series.</summary>
        public object CurrentView
        {
            get => _currentView;
            set
            {
                _currentView = value;
                OnPropertyChanged(nameof(CurrentView));
            }
        }

        /// <summary>Whether the label is being edited in the new-label window.</summary>
        public bool IsInModifyTemplateView
        {
            get => _isInModifyTemplateView;
            set
            {
                _isInModifyTemplateView = value;
                OnPropertyChanged(nameof(IsInModifyTemplateView));
            }
        }

        #endregion

        #region Tube consumables

        /// <summary>The tube consumables the label's series takes (from the web API's list).</summary>
        public ObservableCollection<TubeConsumablesType> TubeConsumablesTypes { get; } =
            new ObservableCollection<TubeConsumablesType>();

        /// <summary>
        /// While set, the label's size follows the consumable spec that the connected tube printer
        /// reports (FollewMachineTubeConsumablesSpec).
        /// </summary>
        public bool IsFollewMachineTubeConsumablesSpecEnable
        {
            get => _isFollewMachineTubeConsumablesSpecEnable;
            set
            {
                _isFollewMachineTubeConsumablesSpecEnable = value;
                OnPropertyChanged(nameof(IsFollewMachineTubeConsumablesSpecEnable));
            }
        }

        /// <summary>
        /// The consumable spec that the selected tube printer reports as loaded (null when the
        /// printer can't tell or the label's series lists no such spec).
        /// </summary>
        public NorlenexTubeConsumablesSpec GetMachineTubeConsumablesSpec()
        {
            if (AppViewModel.Instance?.SelectedPrinter is not norlenex.Print.TubeMarking.IGetMaterialInstructEnabledPrinter printer)
            {
                return null;
            }
            var instruct = printer.GetMaterialInstruct();
            return instruct == null ? null : TubeConsumablesTypes
                .SelectMany(t => t.norlenexTubeConsumablesSpecList ?? new System.Collections.Generic.List<NorlenexTubeConsumablesSpec>())
                .FirstOrDefault(spec => spec.instruct == instruct);
        }

        /// <summary>
        /// While following is on, takes the printer's loaded consumable spec (and its type) as the
        /// label's.
        /// </summary>
        public void FollewMachineTubeConsumablesSpec(bool isShowMessage)
        {
            var spec = IsFollewMachineTubeConsumablesSpecEnable ? GetMachineTubeConsumablesSpec() : null;
            if (spec == null || spec.id == SelectedTubeConsumablesSpec?.id)
            {
                return;
            }
            SelectedTubeConsumablesType = TubeConsumablesTypes.FirstOrDefault(t => t.id == spec.tubeConsumablesTypeId) ?? SelectedTubeConsumablesType;
            SelectedTubeConsumablesSpec = spec;
        }

        /// <summary>
        /// Before a label is made or changed: the label takes the printer's loaded consumable spec
        /// when it differs from the label's; true to go on.
        /// </summary>
        public bool ShowFollewMachineTubeConsumablesSpecMessageBox(bool isCreate)
        {
            FollewMachineTubeConsumablesSpec(false);
            return true;
        }

        #endregion

        #region Preview image

        /// <summary>The PNG of the label that the file lists show.</summary>
        public string PreviewImagePath
        {
            get => Model.PreviewImage;
            set
            {
                if (Model.PreviewImage != value)
                {
                    Model.PreviewImage = value;
                    OnPropertyChanged(nameof(PreviewImagePath));
                    OnPropertyChanged(nameof(PreviewImage));
                }
            }
        }

        /// <summary>The preview image as a picture (null while there is none).</summary>
        public Avalonia.Media.Imaging.Bitmap PreviewImage =>
            System.IO.File.Exists(PreviewImagePath) ? new Avalonia.Media.Imaging.Bitmap(PreviewImagePath) : null;

        /// <summary>
        /// Draws the label (read-only, at 8 pixels a millimetre) into a PNG in the preview folder and
        /// returns its path; empty when it can't be drawn.
        /// </summary>
        public string BuildPreviewImage()
        {
            try
            {
                const double scale = 8;
                var viewer = new Norlenex.Document.Views.DocumentViewer { DataContext = this };
                var oldScale = LayoutScale;
                var oldReadOnly = IsReadOnly;
                // Read-only first, so that drawing at another scale doesn't mark the label changed.
                IsReadOnly = true;
                LayoutScale = scale;
                var size = new Avalonia.Size(Math.Max(1, Width * scale), Math.Max(1, Height * scale));
                // Drawn in a window shown out of sight, as the print image is (BigUIImage): outside
                // a window the viewer has no theme and drew nothing, and in a window never shown a
                // text's view (whose template a trigger sets) presented itself without end.
                var host = new Avalonia.Controls.Window { Content = viewer, Opacity = 0, ShowInTaskbar = false, Position = new Avalonia.PixelPoint(-100000, -100000) };
                host.Show();
                viewer.Measure(size);
                viewer.Arrange(new Avalonia.Rect(size));
                var bitmap = new Avalonia.Media.Imaging.RenderTargetBitmap(new Avalonia.PixelSize((int)size.Width, (int)size.Height));
                bitmap.Render(viewer);
                host.Close();
                LayoutScale = oldScale;
                IsReadOnly = oldReadOnly;
                var directory = System.IO.Path.Combine(EnvironmentUtil.GetAppDataDir(), "Previews");
                System.IO.Directory.CreateDirectory(directory);
                var path = System.IO.Path.Combine(directory, Guid.NewGuid().ToString("N") + ".png");
                bitmap.Save(path);
                return path;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
                return string.Empty;
            }
        }

        /// <summary>Rebuilds the preview image and keeps it as the label's.</summary>
        public string BuildPreviewImageInPlace()
        {
            return PreviewImagePath = BuildPreviewImage();
        }

        #endregion

        /// <summary>Tells the view of the printer settings that the selected printer changed.</summary>
        public void NotifySelectedPrinterChanged()
        {
            OnPropertyChanged("SelectedPrinter");
            UpdateSelectablePaperTypes();
        }

        #region Paragraphs (tube-marking labels)

        public ObservableCollection<ParagraphViewModel> Paragraphs { get; private set; }

        /// <summary>The paragraph being edited (or shown by the tube print preview).</summary>
        public ParagraphViewModel SelectedParagraph
        {
            get => _editingParagraph;
            set
            {
                if (_editingParagraph != value)
                {
                    var old = _editingParagraph;
                    _editingParagraph = value;
                    // A paragraph picked in the tube preview moves the status bar's number too.
                    int index = Paragraphs.IndexOf(value);
                    if (index >= 0)
                    {
                        _paragraphNumber = index + 1;
                    }
                    OnPropertyChanged(nameof(SelectedParagraph));
                    OnPropertyChanged(nameof(ParagraphNumber));
                    OnPropertyChanged(nameof(SelectedParagraphIndex));
                    OnPropertyChanged(nameof(EditingParagraph));
                    NextParagraphCommand.NotifyCanExecuteChanged();
                    PreviousParagraphCommand.NotifyCanExecuteChanged();
                    SelectedParagraphChanged?.Invoke(this, new CustomPropertyChangedEventArgs
                    {
                        PropertyName = nameof(SelectedParagraph),
                        OldValue = old,
                        NewValue = value
                    });
                }
            }
        }

        public event EventHandler<CustomPropertyChangedEventArgs> SelectedParagraphChanged;

        /// <summary>The document being edited, as AppViewModel names it: the selected paragraph
        /// of a tube-marking label, else the label itself.</summary>
        public LabelViewModel EditingParagraph => (LabelViewModel)SelectedParagraph ?? this;

        public int ParagraphsCount => Paragraphs.Count;

        /// <summary>The selected paragraph's zero-based place (the status bar shows it from one).</summary>
        public int SelectedParagraphIndex => Paragraphs.IndexOf(SelectedParagraph);

        /// <summary>Adds an empty paragraph of the label's size after the selected one and selects it.</summary>
        public RelayCommand CreateNewParagraphCommand => new RelayCommand(() => InsertParagraph(new LabelInfo { Width = Model.Width, Height = Model.Height, SeriesID = Model.SeriesID }));

        /// <summary>Adds a copy of the selected paragraph (its elements copied) after it and selects it.</summary>
        public RelayCommand CopyParagraphCommand => new RelayCommand(() =>
        {
            var source = SelectedParagraph?.Model;
            if (source == null)
            {
                return;
            }
            var copy = new LabelInfo { Width = source.Width, Height = source.Height, SeriesID = source.SeriesID };
            foreach (var element in source.Elements)
            {
                copy.Elements.Add((Norlenex.Document.Views.DocumentElement)XmlUtil.Copy(element));
            }
            InsertParagraph(copy);
        });

        /// <summary>Removes a paragraph (the last one stays) and selects the one now in its place.</summary>
        public RelayCommand<ParagraphViewModel> DeleteParagraphCommand => new RelayCommand<ParagraphViewModel>(paragraph =>
        {
            int index = Paragraphs.IndexOf(paragraph);
            if (index < 0 || Paragraphs.Count <= 1)
            {
                return;
            }
            Paragraphs.RemoveAt(index);
            Model.Paragraphs?.Remove(paragraph.Model);
            SelectParagraph(Math.Min(index, Paragraphs.Count - 1));
        });

        private void InsertParagraph(LabelInfo paragraph)
        {
            int index = SelectedParagraphIndex + 1;
            Model.Paragraphs ??= new System.Collections.Generic.List<LabelInfo>();
            Model.Paragraphs.Insert(Math.Min(index, Model.Paragraphs.Count), paragraph);
            Paragraphs.Insert(index, new ParagraphViewModel(paragraph, DataInfo as SimpleTemplateInfo, this));
            SelectParagraph(index);
        }

        private void SelectParagraph(int index)
        {
            _paragraphNumber = index + 1;
            SelectedParagraph = Paragraphs[index];
            OnPropertyChanged(nameof(ParagraphNumber));
            OnPropertyChanged(nameof(ParagraphsCount));
            OnPropertyChanged(nameof(SelectedParagraphIndex));
            OnPropertyChanged(nameof(EditingParagraph));
            NextParagraphCommand.NotifyCanExecuteChanged();
            PreviousParagraphCommand.NotifyCanExecuteChanged();
            IsChanged = true;
        }

        /// <summary>One-based number of the paragraph being edited or shown.</summary>
        public int ParagraphNumber
        {
            get => _paragraphNumber;
            set
            {
                if (value < StartParagraph || value > EndParagraph || _paragraphNumber == value)
                {
                    return;
                }
                _paragraphNumber = value;
                // SelectedParagraph raises the number, the index and the commands' state.
                SelectedParagraph = Paragraphs.ElementAtOrDefault(value - 1);
            }
        }

        public virtual int StartParagraph => 1;

        public virtual int EndParagraph => Math.Max(1, Paragraphs.Count);

        public virtual RelayCommand NextParagraphCommand =>
            _nextParagraphCommand ??= new RelayCommand(NextParagraph, () => ParagraphNumber < EndParagraph);

        public virtual void NextParagraph()
        {
            ParagraphNumber++;
        }

        public virtual RelayCommand PreviousParagraphCommand =>
            _previousParagraphCommand ??= new RelayCommand(PreviousParagraph, () => ParagraphNumber > StartParagraph);

        public virtual void PreviousParagraph()
        {
            ParagraphNumber--;
        }

        /// <summary>Sets up the paragraphs of a new tube-marking label.</summary>
        public virtual void TubeMarkingInitialize(bool canInit = true)
        {
            if (!canInit || !IsTubeMarkingSeries || Paragraphs.Count > 0)
            {
                return;
            }
            var paragraph = new LabelInfo { Width = Model.Width, Height = Model.Height, SeriesID = Model.SeriesID };
            Model.Paragraphs ??= new System.Collections.Generic.List<LabelInfo>();
            Model.Paragraphs.Add(paragraph);
            Paragraphs.Add(new ParagraphViewModel(paragraph, DataInfo as SimpleTemplateInfo, this));
            SelectedParagraph = Paragraphs.First();
        }

        #endregion

        #region Open and save

        /// <summary>Called when the label's tab opens.</summary>
        public virtual void Open()
        {
            AppViewModel.Instance.CurrentPrinterSeries = Model.SeriesID;
        }

        /// <summary>Marks the label changed when the document does.</summary>
        protected virtual void LabelViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IsChanged):
                case nameof(IsSelected):
                case nameof(Title):
                case nameof(FilePath):
                case nameof(LayoutScale):
                case nameof(Scale):
                case nameof(ActualScale):
                case nameof(IsReadOnly):
                case nameof(SelectedParagraph):
                case nameof(CurrentView):
                case nameof(PreviewImagePath):
                case nameof(PreviewImage):
                case nameof(ParagraphNumber):
                case nameof(SelectedParagraphIndex):
                case nameof(EditingParagraph):
                case "CanPaste":
                case "CanUndo":
                case "CanRedo":
                case "SelectedElements":
                case "SelectedObj":
                case "HasElementSelected":
                case "IsElementSelected":
                case "CurrentCommand":
                case "DrawingElement":
                case "IsDrawing":
                case "ContentBounds":
                    return;
            }
            if (!IsReadOnly)
            {
                IsChanged = true;
            }
        }

        /// <summary>
        /// Writes the label: to the cloud (a new or updated private template) for the cloud save
        /// types, else as the JSON of its template to FilePath, which then heads the recent files.
        /// </summary>
        public override void Save(LabelSaveType labelSaveType = LabelSaveType.DocFileSaveToLocal)
        {
            base.Save(labelSaveType);
            Model.UpdateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            var template = TemplateConvert.ToTemplate(Model);
            switch (labelSaveType)
            {
                case LabelSaveType.SaveAs_Cloud:
                case LabelSaveType.Upload:
                case LabelSaveType.AsUploadLabelFile:
                // A private cloud template renamed on the cloud page (it has its list's info).
                case LabelSaveType.RenameFile when DataInfo is SimpleTemplateInfo:
                    var templates = AppViewModel.Instance.PrivateTemplateList;
                    if (labelSaveType != LabelSaveType.SaveAs_Cloud && DataInfo is SimpleTemplateInfo info)
                    {
                        templates.Update(template, info);
                    }
                    else
                    {
                        template.id = string.Empty;
                        // A new cloud template's preview is drawn from this label (one opened from a
                        // template still named that template's preview).
                        template.tPreviewImage = string.Empty;
                        DataInfo = templates.AddSingle(template);
                    }
                    break;
                default:
                    if (string.IsNullOrEmpty(FilePath))
                    {
                        return;
                    }
                    FileManagerViewModel.Instance.SaveFile(FilePath, JsonUtil.ToJsonString(template),
                        labelSaveType != LabelSaveType.PublicPrint);
                    break;
            }
            IsChanged = false;
        }

        /// <summary>
        /// Saves the label; a label with no file yet asks for one first (as Save As does). False when
        /// the user cancels or the save fails.
        /// </summary>
        public async Task<bool> SaveAsync(LabelSaveType labelSaveType)
        {
            try
            {
                if (string.IsNullOrEmpty(FilePath))
                {
                    var ext = AppViewModel.Instance.LabelFileExtension;
                    var file = await App.ServiceProvider.GetRequiredService<IFileDialogService>().SaveFileAsync(
                        ResourceUtil.GetString("FileMenu.Save"),
                        Model.Name,
                        FileManagerViewModel.Instance.GetDefaultDirectory(),
                        new FilePickerFileType(ext) { Patterns = new[] { "*." + ext } });
                    var path = file?.TryGetLocalPath();
                    if (string.IsNullOrEmpty(path))
                    {
                        return false;
                    }
                    FilePath = path;
                    // The label takes the chosen file's name, as Save As and opening the file give it.
                    Title = System.IO.Path.GetFileNameWithoutExtension(path);
                }
                Save(labelSaveType);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
                return false;
            }
        }

        #endregion
    }
}
