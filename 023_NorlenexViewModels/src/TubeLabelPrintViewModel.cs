/*
 * Adds tube-marking print behaviour on top of PrintLabelViewModel. It keeps a one-based paragraph
 * range (StartParagraph to EndParagraph) and a current ParagraphNumber, whose setters clamp one
 * another and refresh the four navigation commands. Cut mode, cut depth and repeat mode feed
 * GetPrintItem, which turns the range into a list of ParagraphInfo entries through
 * GetPrintParagraphInfos. GetParagraphImage renders one entry on the UI thread through the
 * GetTubePrintUIHandler delegate and then puts the model's text sizes back. CheckConsumablesSpec
 * asks the printer which material is loaded and compares it with the chosen spec before printing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

using Print;
using Print.Notifications;
using Print.TubeMarking;
using Print.Printers.Categorys;
using Utils.MVVM;
using WPF.Windows;
using Norlenex.Templates;
using Utils;
using Norlenex.Documents;
using Norlenex.Documents.Elements;
using Norlenex.Documents.Views;
using Norlenex.WebApi.Model;

namespace Norlenex.ViewModels
{
    public class TubeLabelPrintViewModel : PrintLabelViewModel
    {
        public TubeLabelPrintViewModel(LabelViewModel label)
            : base(label)
        {
            IsGridView = false;
            EditingLabel = label;
            // Initialize runs before the range fields are set, because the lines below read
            // PageCount and Paragraphs.
            Initialize();
            PrintEndPageNumber = this.PageCount;
            foreach (ParagraphViewModel pg in this.Paragraphs)
            {
                // Every paragraph starts at serial index 0. GetParagraphImage sets the per-page
                // index on its own temporary ParagraphViewModel, not on these.
                pg.SerialIndex = 0;
            }
            // This opens the range to cover every paragraph. With 5 paragraphs, EndParagraph
            // becomes 5. With 0 paragraphs the setter rejects 0 because it is below StartParagraph
            // (1), so EndParagraph stays at 1.
            EndParagraph = Paragraphs.Count;
            if (SelectedPrinter == null)
            {
                // Falls back to the application-wide tube marking printer when the base class has
                // not chosen one.
                SelectedPrinter = AppViewModel.Instance.SelectedTubeMarkingPrinter;
            }
            // The consumables type's concentration limits become the printer's density range. This
            // happens only when the selected printer is a Printer and a consumables type is
            // selected.
            if (SelectedPrinter != null && SelectedPrinter is Printer && SelectedTubeConsumablesType != null)
            {
                (SelectedPrinter as Printer).MaxDensity = Convert.ToInt16(SelectedTubeConsumablesType.maxConcentration);
                (SelectedPrinter as Printer).MinDensity = Convert.ToInt16(SelectedTubeConsumablesType.minConcentration);
            }
        }

        #region Command

        /// <summary>
        /// Each command is created on first read and cached. Its CanExecute is re-evaluated through
        /// OnCanExecuteChanged in the ParagraphNumber setter.
        /// </summary>
        RelayCommand _nextParagraphCommand = null;
        public override RelayCommand NextParagraphCommand
        {
            get
            {
                // Enabled while the current paragraph is below the end of the range.
                // LastParagraphCommand uses the same test.
                return _nextParagraphCommand ?? (_nextParagraphCommand = new RelayCommand(NextParagraph, () => ParagraphNumber < EndParagraph));
            }
        }

        public override void NextParagraph()
        {
            // The ParagraphNumber setter ignores values outside the range, so an increment past
            // EndParagraph leaves the number unchanged.
            ParagraphNumber++;
        }

        RelayCommand _previousParagraphCommand = null;
        public override RelayCommand PreviousParagraphCommand
        {
            get
            {
                // Enabled while the current paragraph is above the start of the range.
                // FirstParagraphCommand uses the same test.
                return _previousParagraphCommand ?? (_previousParagraphCommand = new RelayCommand(PreviousParagraph, () => ParagraphNumber > StartParagraph));
            }
        }

        public override void PreviousParagraph()
        {
            ParagraphNumber--;
        }

        RelayCommand _lastParagraphCommand = null;
        public virtual RelayCommand LastParagraphCommand
        {
            get
            {
                return _lastParagraphCommand ?? (_lastParagraphCommand = new RelayCommand(LastParagraph, () => ParagraphNumber < EndParagraph));
            }
        }

        public void LastParagraph()
        {
            ParagraphNumber = EndParagraph;
        }

        RelayCommand _firstParagraphCommand = null;
        public virtual RelayCommand FirstParagraphCommand
        {
            get
            {
                return _firstParagraphCommand ?? (_firstParagraphCommand = new RelayCommand(FirstParagraph, () => ParagraphNumber > StartParagraph));
            }
        }

        public void FirstParagraph()
        {
            ParagraphNumber = StartParagraph;
        }

        #endregion

        /// <summary>
        /// The three range fields are one-based and start at 1. The setters keep StartParagraph
        /// &lt;= ParagraphNumber &lt;= EndParagraph.
        /// </summary>
        private int _startParagraph = 1;
        public int StartParagraph
        {
            get 
            { 
                return _startParagraph; 
            }
            set 
            {
                // Only an upper bound (ParagraphsCount) is checked here. No lower bound is
                // enforced on StartParagraph.
                if (_startParagraph != value && value <= ParagraphsCount)
                {
                    // The field is updated before the two pushes below. Both the EndParagraph and
                    // ParagraphNumber setters compare against the new StartParagraph.
                    _startParagraph = value;
                    IsChanged = true;
                    OnPropertyChanged("PreviousParagraphCommand");
                    OnPropertyChanged("FirstParagraphCommand");
                    OnPropertyChanged("StartParagraph");
                    // EndParagraph is raised before ParagraphNumber because the ParagraphNumber
                    // setter rejects values above EndParagraph. Example: start 1, end 2, number 1,
                    // then start is set to 3 (of 5). End becomes 3 first, then number becomes 3.
                    // In the other order, 3 would be refused against end 2.
                    if (EndParagraph < value)
                    {
                        EndParagraph = value;
                    }
                    if (ParagraphNumber < value)
                    {
                        ParagraphNumber = value;
                    }
                    OnPropertyChanged(() => StartParagraph);
                }
            }
        }

        private int _endParagraph = 1;
        public int EndParagraph
        {
            get { return _endParagraph; }
            set
            {
                // The value must lie between StartParagraph and ParagraphsCount, otherwise the
                // assignment is silently ignored.
                if (_endParagraph != value && value <= ParagraphsCount && value >= StartParagraph)
                {
                    _endParagraph = value;
                    IsChanged = true;
                    OnPropertyChanged("NextParagraphCommand");
                    OnPropertyChanged("LastParagraphCommand");
                    OnPropertyChanged("EndParagraph");
                    // Shrinking the range pulls the current paragraph down with it. Example: end 5
                    // and number 5, then end is set to 3, so number becomes 3.
                    if (ParagraphNumber > value)
                    {
                        ParagraphNumber = value;
                    }
                    OnPropertyChanged(() => EndParagraph);
                }
            }
        }

        private int _paragraphNumber = 1;
        public int ParagraphNumber
        {
            get { return _paragraphNumber; }
            set
            {
                // Rejected values leave the selection unchanged and raise no notifications.
                if (_paragraphNumber != value && value >= StartParagraph && value <= EndParagraph)
                {
                    _paragraphNumber = value;
                    IsChanged = true;
                    OnPropertyChanged("NextParagraphCommand");
                    OnPropertyChanged("PreviousParagraphCommand");
                    OnPropertyChanged("LastParagraphCommand");
                    OnPropertyChanged("FirstParagraphCommand");
                    OnPropertyChanged("ParagraphNumber");
                    // The one-based number maps to the zero-based list index: number 3 selects
                    // Paragraphs[2].
                    SelectedParagraph = Paragraphs[value - 1];
                    OnPropertyChanged(() => ParagraphNumber);
                    // The four command properties are created here if they do not exist yet, and
                    // their enabled state is re-evaluated against the new number.
                    LastParagraphCommand.OnCanExecuteChanged();
                    PreviousParagraphCommand.OnCanExecuteChanged();
                    NextParagraphCommand.OnCanExecuteChanged();
                    FirstParagraphCommand.OnCanExecuteChanged();
                }
            }
        }

        private static List<HalfCutMode> _cutModes = null;

        /// <summary>
        /// The list is rebuilt on every read and stored in a static field shared by all instances.
        /// Its content depends on whether the selected printer is a USB/network TF980-series
        /// device.
        /// </summary>
        public List<HalfCutMode> CutModes
        {
            get 
            {
                // TF980-series printers get NoOutput, LayoutUP and Layout3D. Other printers get
                // LayoutUP, LayoutMID, LayoutDown and Layout3D.
                if (IsUsbNetTF980Series)
                {
                    _cutModes = new List<HalfCutMode>()
                    {
                        HalfCutMode.NoOutput,
                        HalfCutMode.LayoutUP,
                        HalfCutMode.Layout3D
                    };
                }
                else
                {
                    _cutModes = new List<HalfCutMode>()
                    {
                        HalfCutMode.LayoutUP,
                        HalfCutMode.LayoutMID,
                        HalfCutMode.LayoutDown,
                        HalfCutMode.Layout3D,
                    };
                }
                return _cutModes; 
            }
        }

        /// <summary>
        /// Passed to the printer as PrintItem.HalfCutMode.
        /// </summary>
        private HalfCutMode _selectedCutMode = HalfCutMode.NoOutput;

        /// <summary>
        /// Currently selected cut mode.
        /// </summary>
        public HalfCutMode SelectedCutMode
        {
            get
            {
                return _selectedCutMode;
            }
            set
            {
                if (_selectedCutMode != value)
                {
                    _selectedCutMode = value;
                    IsChanged = true;
                    OnPropertyChanged("SelectedCutMode");
                    OnPropertyChanged(() => SelectedCutMode);
                }
            }
        }

        /// <summary>
        /// No range check is applied here. The value goes to the printer unchanged as
        /// PrintItem.HalfCutDepth.
        /// </summary>
        private int _cutDepth = 0;
        /// <summary>
        /// Cut depth.
        /// </summary>
        public int CutDepth
        {
            get
            {
                return _cutDepth;
            }
            set
            {
                if (_cutDepth != value)
                {
                    _cutDepth = value;
                    IsChanged = true;
                    OnPropertyChanged("CutDepth");
                    OnPropertyChanged(() => CutDepth);
                }
            }
        }

        /// <summary>
        /// A static list, so every instance binds to the same two modes.
        /// </summary>
        private static List<RepeatMode> _repeatModes = new List<RepeatMode>
        {
            RepeatMode.Horizontal,
            RepeatMode.Vertical
        };

        /// <summary>
        /// All available repeat modes.
        /// </summary>
        public List<RepeatMode> RepeatModes
        {
            get
            {
                return _repeatModes;
            }
        }

        /// <summary>
        /// Decides how GetPrintParagraphInfos orders the copies.
        /// </summary>
        private RepeatMode _repeatMode = RepeatMode.Horizontal;
        /// <summary>
        /// Currently selected repeat mode.
        /// </summary>
        public RepeatMode RepeatMode
        {
            get
            {
                return _repeatMode;
            }
            set
            {
                if (_repeatMode != value)
                {
                    _repeatMode = value;
                    IsChanged = true;
                    OnPropertyChanged("RepeatMode");
                    OnPropertyChanged(() => RepeatMode);
                }
            }
        }

        private bool _show690Line; 
        public bool Show690Line
        {
            get
            {
                return _show690Line;
            }
            set
            {
                if (_show690Line != value)
                {
                    _show690Line = value;
                    IsChanged = true;
                    OnPropertyChanged("Show690Line");
                    OnPropertyChanged(() => Show690Line);
                }
            }
        }



        /// <summary>
        /// Expands the selected range into print entries. ParagraphIndex is zero-based, and
        /// SerialIndex is the page index within the paragraph.
        /// </summary>
        public virtual List<ParagraphInfo> GetPrintParagraphInfos()
        {
            List<ParagraphInfo> printParagraphInfos = new List<ParagraphInfo>();
            if (RepeatMode == RepeatMode.Horizontal)
            {
                // Horizontal mode produces one entry per selected page and puts every copy into
                // its RepeatCount. Example: range 1..2 with PrintCount 2, paragraph A (repeat 1, 2
                // pages) and B (repeat 1, 1 page). The result is A0, A1, B0, each with RepeatCount
                // 2.
                for (int pageIndex = StartParagraph - 1; pageIndex < EndParagraph; pageIndex++)
                {
                    ParagraphViewModel paragraph = Paragraphs[pageIndex];
                    for (int ji = 0; ji < paragraph.SetectedPagesCount; ji++)
                    {
                        // RepeatCount multiplies the overall copy count by this paragraph's own
                        // repeat count.
                        ParagraphInfo paragraphInfo = new ParagraphInfo
                        {
                            ParagraphIndex = pageIndex,
                            PrintedCount = 0,
                            RepeatCount = PrintCount * paragraph.ParagraphRepeatCount,
                            SerialIndex = ji
                        };
                        printParagraphInfos.Add(paragraphInfo);
                    }
                }
            }
            else
            {
                // Vertical mode writes each copy out as its own entry with RepeatCount 1. The
                // whole range repeats PrintCount times, and each paragraph repeats consecutively
                // inside it. The same example gives A0, A1, B0, A0, A1, B0.
                for (int i = 0; i < PrintCount; i++)
                {
                    for (int pageIndex = StartParagraph - 1; pageIndex < EndParagraph; pageIndex++)
                    {
                        ParagraphViewModel paragraph = Paragraphs[pageIndex];
                        for (int j = 0; j < paragraph.ParagraphRepeatCount; j++)
                        {
                            for (int ji = 0; ji < paragraph.SetectedPagesCount; ji++)
                            {
                                ParagraphInfo paragraphInfo = new ParagraphInfo
                                {
                                    ParagraphIndex = pageIndex,
                                    PrintedCount = 0,
                                    RepeatCount = 1,
                                    SerialIndex = ji
                                };
                                printParagraphInfos.Add(paragraphInfo);
                            }
                        }
                    }
                }
            }
            return printParagraphInfos;
        }

        /// <summary>
        /// Tube printing uses the application's tube-marking printer rather than the base
        /// selection.
        /// </summary>
        protected override IPrinter GetAppSelectedPrinter()
        {
            return AppViewModel.Instance.SelectedTubeMarkingPrinter;
        }

        /// <summary>
        /// The paragraph list is rebuilt on each call, so it reflects the range and repeat settings
        /// at that moment.
        /// </summary>
        public override PrintItem GetPrintItem()
        {
            return new PrintItem()
            {
                Material = EditingLabel.SelectedTubeConsumablesSpec,
                Density = PrintDensity,
                OffsetX = OffsetX,
                OffsetY = OffsetY,
                IsMirrorPrint = IsMirrorPrint,
                HalfCutMode = SelectedCutMode,
                HalfCutDepth = CutDepth,
                Paragraphs = GetPrintParagraphInfos()
            };
        }

        /// <summary>
        /// Serialises paragraph rendering so that two renders cannot change the same model's sizes
        /// at once.
        /// </summary>
        private object locks = new object();

        /// <summary>
        /// Returns null if any step throws. Dispatcher.Invoke is synchronous, so the caller waits
        /// until the closure has assigned the image.
        /// </summary>
        protected virtual IImage GetParagraphImage(ParagraphInfo paragraphInfo)
        {
            IImage image = null;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    lock (locks)
                    {
                        // The printer's pixels per millimetre are scaled by 96 divided by the
                        // window DPI. At 144 DPI the scale is 0.667, so a printer density of 12
                        // becomes 8 device-independent pixels per mm.
                        Point point = SystemUtil.GetDpiFromMainWindow();
                        double dpiScale = 96.0 / (double)point.X;
                        double pixelsPerMM = this.SelectedPrinter.PixelCountPerMM * dpiScale;
                        LabelInfo model = this.Paragraphs[paragraphInfo.ParagraphIndex].Model;
                        // Rendering can alter text element sizes and the model's own size. Every
                        // TextElement's FontSize, Width and Height are saved here, along with the
                        // model's size, and restored in the finally block.
                        List<Tuple<TextElement, double, double, double>> savedSizes = (from e in model.Elements.OfType<TextElement>()
                                                                                 select new Tuple<TextElement, double, double, double>(e, (double)e.FontSize, (double)e.Width, (double)e.Height)).ToList<Tuple<TextElement, double, double, double>>();
                        double width = model.Width;
                        double height = model.Height;
                        try
                        {
                            // A temporary view model in print view mode carries this entry's
                            // serial index, so the list's paragraph objects stay untouched.
                            ParagraphViewModel paragraphViewModel = new ParagraphViewModel(model, null, this);
                            paragraphViewModel.IsPrintView = true;
                            paragraphViewModel.SerialIndex = paragraphInfo.SerialIndex;
                            // If no handler has been assigned, invoking it throws. The outer catch
                            // logs the exception and the method returns null.
                            FrameworkElement source = this.GetTubePrintUIHandler(paragraphViewModel, pixelsPerMM);
                            FrameworkElement frameworkElement = source;
                            // Sizes are rounded up to whole pixels so the arranged element is not
                            // cut off at a fractional edge.
                            double actualWidth = Math.Ceiling(source.Width);
                            double actualHeight = Math.Ceiling(source.Height);
                            frameworkElement.Width = actualWidth;
                            frameworkElement.Height = actualHeight;
                            // Arrange and UpdateLayout must finish before capture; otherwise the
                            // bitmap would be taken from an element that has not been laid out.
                            frameworkElement.Arrange(new Rect(new Size(actualWidth, actualHeight)));
                            frameworkElement.UpdateLayout();
                            image = new BigUIImage(frameworkElement, dpiScale);
                            // The bitmap is produced while the element still exists, before
                            // DisposePrintUI releases it.
                            image.ToBitmap();
                            this.DisposePrintUI(frameworkElement);
                            this.DisposePrintUI(source);
                        }
                        finally
                        {
                            // Restores the saved sizes even when rendering threw.
                            foreach (Tuple<TextElement, double, double, double> saved in savedSizes)
                            {
                                saved.Item1.FontSize = saved.Item2;
                                saved.Item1.Width = saved.Item3;
                                saved.Item1.Height = saved.Item4;
                            }
                            model.Width = width;
                            model.Height = height;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex);
                }
            }));
            return image;
        }


        /// <summary>
        /// Converts the zero-based index reported by the print task into the one-based
        /// ParagraphNumber. The setter ignores indexes outside the current range.
        /// </summary>
        void TubePrintTask_ParagraphChanged(int paragraphIndex)
        {
            UIAction.Run(() =>
            {
                ParagraphNumber = paragraphIndex + 1;
            });
        }
        private GetTubePrintUIHandler _getTubePrintUIHandler = null;
        /// <summary>
        /// GetParagraphImage calls this handler to build each paragraph's visual. Assigning an
        /// equal delegate does nothing.
        /// </summary>
        public GetTubePrintUIHandler GetTubePrintUIHandler
        {
            get
            {
                return this._getTubePrintUIHandler;
            }
            set
            {
                if (object.Equals(this._getTubePrintUIHandler, value))
                {
                    return;
                }

                this._getTubePrintUIHandler = value;
                this.IsChanged = true;

                base.OnPropertyChanged("GetTubePrintUIHandler");
            }
        }
        /// <summary>
        /// Returns true when printing may go ahead with the chosen spec. A failure shows an error
        /// toast, except when either argument is null or the user declines the mismatch prompt.
        /// </summary>
        public bool CheckConsumablesSpec(TubeMarkingPrinter printer, NorlenexTubeConsumablesSpec conditionSpec)
        {
            try
            {
                // A missing printer or spec fails without any message.
                if (printer == null)
                {
                    return false;
                }

                if (conditionSpec == null)
                {
                    return false;
                }

                // Printers that cannot report their loaded material are not checked.
                if (!(printer is IGetMaterialInstructEnabledPrinter))
                {
                    return true;
                }

                IGetMaterialInstructEnabledPrinter mip = printer as IGetMaterialInstructEnabledPrinter;
                // Only the default label type and the default designation-strip type are verified.
                // Any other consumables type passes.
                if (conditionSpec.tubeConsumablesTypeId != TubeConsumablesManager.DefLabelType.id && conditionSpec.tubeConsumablesTypeId != TubeConsumablesManager.DefDesignationStripType.id)
                {
                    return true;
                }

                int? instruct = null;
                // Asks the printer up to three times and stops at the first non-null answer.
                for (int i = 0; i < 3 && instruct == null; ++i)
                {
                    instruct = mip.GetMaterialInstruct();
                }
                if (instruct == null)
                {
                    ToastUtil.ShowError(ResourceUtil.GetString("PrinterError.MaterialNotFound"));
                    return false;
                }

                NorlenexTubeConsumablesSpec selectedNorlenexTubeConsumablesSpec = null;
                // Scans every consumables type's spec list and takes the first spec whose instruct
                // matches. The inner break stops the spec loop and the outer break stops the type
                // loop.
                foreach (var ct in EditingLabel.TubeConsumablesTypes)
                {
                    var find = false;
                    foreach (var cs in ct.norlenexTubeConsumablesSpecList)
                    {
                        if (instruct.Value == cs.instruct)
                        {
                            selectedNorlenexTubeConsumablesSpec = cs;
                            find = true;
                            break;
                        }
                    }
                    if (find)
                    {
                        break;
                    }
                }

                if (selectedNorlenexTubeConsumablesSpec == null)
                {
                    ToastUtil.ShowError(ResourceUtil.GetString("PrinterError.MaterialNotFound"));
                    return false;
                }

                // A loaded material of a different consumables type is an error and cannot be
                // overridden.
                if (selectedNorlenexTubeConsumablesSpec.tubeConsumablesTypeId != conditionSpec.tubeConsumablesTypeId)
                {
                    ToastUtil.ShowError(ResourceUtil.GetString("PrinterError.MaterialError"));
                    return false;
                }

                // When the type matches but the spec differs, the user is asked. Anything other
                // than Yes cancels. The dialog is not shown when the specs already match.
                if (selectedNorlenexTubeConsumablesSpec.instruct != conditionSpec.instruct && 
                    CustomMessageBox.Show(ResourceUtil.GetString("PrintTaskError.Tip.TubeConsumablesSpec.Different"), ResourceUtil.GetString("PrintTaskError.Tip.TubeConsumablesSpec.Different"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception during the exchange is logged and reported to the user as the
                // printer being offline.
                LogUtil.Log(ex);
                ToastUtil.ShowError(ResourceUtil.GetString("PrinterError.Offlined"));
                return false;
            }
        }
        /// <summary>
        /// Get or set max print count.
        /// </summary>
        public int MaxPrintCount
        {
            // The upper limit is fixed at 99.
            get
            {
                return 99;
            }
        }
        
    }
}
