/*
 * Drives printing of a tube-marking label. It keeps a one-based paragraph range (StartParagraph to
 * EndParagraph) with a current ParagraphNumber held inside it, along with cut, repeat and density
 * settings. Print checks the printer and its loaded material, then turns the settings into a
 * PrintItem whose entries GetPrintParagraphInfos expands by copy count and repeat mode. It hands
 * the resulting task to the printer. While the task runs, it pulls each paragraph's image through
 * GetParagraphImage on the UI thread and reports its current paragraph, so ParagraphNumber follows
 * progress.
 */
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Data.Core.Plugins;
using Avalonia.Input;
using CommunityToolkit.Mvvm.Input;
using norlenex.Print;
using norlenex.Print.Series;
using norlenex.Print.TubeMarking;
using norlenex.Util;
using Norlenex.Document;
using Norlenex.WebApi.Model;
using System;
using System.Collections.Generic;
using norlenex.Print.Printers;
using norlenex.Print.Printers.Categorys;
using Avalonia.LogicalTree;
using Avalonia;
using Avalonia.Threading;
using Norlenex.Templates;
using Norlenex.Document.Views.Elements;
using System.Linq;
using ParagraphInfo = norlenex.Print.TubeMarking.ParagraphInfo;

namespace norlenex.Editor.ViewModels;

/// <summary>
/// Print settings for tube labels, built on the base label print view model; the one-based
/// paragraph range, its navigation, entry expansion and the render callback are defined here.
/// </summary>
public class TubeLabelPrintViewModel : PrintLabelViewModel
{
    /// <summary>
    /// Widens the page and paragraph ranges to the whole label, sets every paragraph's SerialIndex
    /// to 0, then picks a printer and its density limits.
    /// </summary>
    public TubeLabelPrintViewModel(LabelViewModel label) : base(label)
    {
        this.IsGridView = false;
        this.EditingLabel = label;
        this.Initialize();
        this.PrintEndPageNumber = this.PageCount;
       
        foreach (var item in this.Paragraphs)
        {
            item.SerialIndex = 0;
        }
        // Goes through the setter, which accepts the count only if it is within ParagraphsCount
        // and not below StartParagraph; with an empty list 0 is below 1, so EndParagraph keeps its
        // initial 1.
        this.EndParagraph = this.Paragraphs.Count;
       

        // Falls back to the app-wide tube marking printer when none was chosen yet.
        if (this.SelectedPrinter == null) this.SelectedPrinter = AppViewModel.Instance.SelectedTubeMarkingPrinter;

        if(this.SelectedPrinter != null)
        {
            // Only the concrete Printer type carries density limits. They come from the consumable
            // type selected on the label being edited (whose spec the print item takes), and
            // Convert.ToInt16 throws if a value is outside the Int16 range.
            if(this.SelectedPrinter is norlenex.Print.Printer)
            {
                (this.SelectedPrinter as norlenex.Print.Printer).MaxDensity = Convert.ToInt16(this.EditingLabel.SelectedTubeConsumablesType.maxConcentration);
                (this.SelectedPrinter as norlenex.Print.Printer).MinDensity = Convert.ToInt16(this.EditingLabel.SelectedTubeConsumablesType.minConcentration);
            }
          
        }
    }

    /// <summary>
    /// First paragraph of the range, one-based; values above ParagraphsCount are ignored.
    /// EndParagraph is raised before ParagraphNumber because the ParagraphNumber setter only
    /// accepts numbers inside the range. Example: range 1–3 with number 2, set start to 4: end
    /// becomes 4, then number 4, selecting Paragraphs[3].
    /// </summary>
    public int StartParagraph
    {
        get
        {
            return _startParagraph;
        }
        set
        {
            if (this._startParagraph != value && value <= this.ParagraphsCount)
            {
                this._startParagraph = value;
                if (this.EndParagraph < value)
                {
                    this.EndParagraph = value;
                }

                if (ParagraphNumber < value)
                {
                    this.ParagraphNumber = value;
                }
                OnPropertyChanged("StartParagraph");
            }
        }
    }

    /// <summary>
    /// Last paragraph of the range, one-based; rejected when above ParagraphsCount or below
    /// StartParagraph, so StartParagraph ≤ EndParagraph holds after each accepted set. Lowering it
    /// below the current number pulls the number down to the new end.
    /// </summary>
    public int EndParagraph
    {
        get
        {
            return _endParagraph;
        }
        set
        {
            if (this._endParagraph != value && value <= this.ParagraphsCount && value >= this.StartParagraph)
            {
                this._endParagraph = value;
                if (ParagraphNumber > value)
                {
                    this.ParagraphNumber = value;
                }
                OnPropertyChanged("EndParagraph");
            }
        }
    }

    /// <summary>
    /// Current paragraph, one-based, accepted only inside StartParagraph..EndParagraph, so
    /// Paragraphs[value - 1] is its item. All four navigation commands are re-queried because each
    /// one's CanExecute reads this value.
    /// </summary>
    public int ParagraphNumber
    {
        get
        {
            return _paragraphNumber;
        }
        set
        {
            if (this._paragraphNumber != value && value >= this.StartParagraph && value <= this.EndParagraph)
            {
                this._paragraphNumber = value;

                this.SelectedParagraph = this.Paragraphs[value - 1];
                OnPropertyChanged("ParagraphNumber");
                this.LastParagraphCommand.NotifyCanExecuteChanged();
                this.PreviousParagraphCommand.NotifyCanExecuteChanged();
                this.NextParagraphCommand.NotifyCanExecuteChanged();
                this.FirstParagraphCommand.NotifyCanExecuteChanged();
            }
        }
    }

    private RelayCommand _nextParagraphCommand;
    public override RelayCommand NextParagraphCommand
    {
        get
        {
            // Created on first read; enabled while the current paragraph is before the end of the
            // range.
            _nextParagraphCommand ??= new RelayCommand(NextParagraph, () => this.ParagraphNumber < this.EndParagraph);
            return _nextParagraphCommand;
        }
    }

    public override void NextParagraph()
    {
        // A step past EndParagraph is rejected by the setter, so this does nothing at the end of
        // the range.
        this.ParagraphNumber++;
    }
    private RelayCommand _previousParagraphCommand;
    public override RelayCommand PreviousParagraphCommand
    {
        get
        {
            // Enabled while the current paragraph is after the start of the range.
            _previousParagraphCommand ??= new RelayCommand(PreviousParagraph, () => this.ParagraphNumber > this.StartParagraph);
            return _previousParagraphCommand;
        }
    }

    public override void PreviousParagraph()
    {
        this.ParagraphNumber--;
    }
    private RelayCommand _lastParagraphCommand;
    public virtual RelayCommand LastParagraphCommand
    {
        get
        {
            // Same condition as NextParagraphCommand, so the two enable and disable together.
            _lastParagraphCommand ??= new RelayCommand(LastParagraph, () => this.ParagraphNumber < this.EndParagraph);
            return _lastParagraphCommand;
        }
    }

    public void LastParagraph()
    {
        this.ParagraphNumber = this.EndParagraph;
    }
    private RelayCommand _firstParagraphCommand;
    public virtual RelayCommand FirstParagraphCommand
    {
        get
        {
            // Same condition as PreviousParagraphCommand.
            _firstParagraphCommand ??= new RelayCommand(FirstParagraph, () => this.ParagraphNumber > this.StartParagraph);
            return _firstParagraphCommand;
        }
    }

    public void FirstParagraph()
    {
        this.ParagraphNumber = this.StartParagraph;
    }

    /// <summary>
    /// Static, so every instance shares it and it holds whichever list the most recent read of
    /// CutModes built.
    /// </summary>
    private static List<HalfCutMode> _cutModes = null;

    public List<HalfCutMode> CutModes
    {
        get
        {

            // The list is rebuilt on every read, so it follows the current printer series. TF980
            // series printers get no dashed cut (DashLine).
            if (this.IsUsbNetTF980Series)
            {
                _cutModes = new List<HalfCutMode>()
                            {
                                HalfCutMode.HalfCut,
                                HalfCutMode.AllCut,
                                HalfCutMode.NoCut
                            };
            }
            else
            {
                _cutModes = new List<HalfCutMode>()
                            {
                                HalfCutMode.AllCut,
                                HalfCutMode.HalfCut,
                                HalfCutMode.DashLine,
                                HalfCutMode.NoCut
                            };
            }


            return _cutModes;
        }
    }

    /// <summary>
    /// Defaults to HalfCut, which both cut-mode lists contain.
    /// </summary>
    private HalfCutMode _selectedCutMode = HalfCutMode.HalfCut;
    public HalfCutMode SelectedCutMode
    {
        get { return _selectedCutMode; }
        set
        {
            if (_selectedCutMode != value)
            {
                _selectedCutMode = value;
                OnPropertyChanged("SelectedCutMode");
            }
        }
    }




    /// <summary>
    /// Passed unchanged into the print item as HalfCutDepth.
    /// </summary>
    private int _cutDepth;
    public int CutDepth
    {
        get { return _cutDepth; }
        set
        {
            if (_cutDepth != value)
            {
                _cutDepth = value;
                OnPropertyChanged("CutDepth");
            }
        }
    }
    /// <summary>
    /// The two entry orders GetPrintParagraphInfos knows; shared by all instances.
    /// </summary>
    private static List<RepeatMode> _repeatModes = new List<RepeatMode>()
            {
                RepeatMode.M123123,
                RepeatMode.M112233
            };

    public List<RepeatMode> RepeatModes
    {
        get
        {
            return _repeatModes;
        }

    }

    /// <summary>
    /// Any value other than M112233 takes the M123123 branch of GetPrintParagraphInfos.
    /// </summary>
    private RepeatMode _repeatMode;
    public RepeatMode RepeatMode
    {
        get { return _repeatMode; }
        set
        {
            if (_repeatMode != value)
            {
                _repeatMode = value;
                OnPropertyChanged("RepeatMode");
            }
        }
    }


    private bool _show690Line;
    public bool Show690Line
    {
        get { return _show690Line; }
        set
        {
            if (_show690Line != value)
            {
                _show690Line = value;
                OnPropertyChanged("Show690Line");
            }
        }
    }

    /// <summary>
    /// Backing fields for the one-based range and current number; all start at 1, so the range
    /// covers the first paragraph until the constructor widens it.
    /// </summary>
    private int _startParagraph = 1;
    private int _endParagraph = 1;
    private int _paragraphNumber = 1;

    /// <summary>
    /// Supplies the app-wide tube marking printer when the base view model asks for the app's
    /// selected printer.
    /// </summary>
    protected override IPrinter GetAppSelectedPrinter()
    {
        return AppViewModel.Instance.SelectedTubeMarkingPrinter;
    }

    /// <summary>
    /// The printers the window offers: the plugged ones and the network ones connected by address
    /// (the tube printer it selects may be either).
    /// </summary>
    public List<IPrinter> TubePrinters => Printers.Concat(AppViewModel.NetTubeMarkingPrinters).ToList();

    /// <summary>
    /// One entry per selected page of each paragraph in the range (ParagraphIndex is zero-based).
    /// M112233 prints each page PrintCount times the paragraph's repeat count in a row; M123123
    /// goes through the range once per copy and repeat, one label an entry.
    /// </summary>
    public virtual List<ParagraphInfo> GetPrintParagraphInfos()
    {
        // Example with range 1–2 and PrintCount 2, where paragraph 1 has repeat count 1 and 2
        // selected pages, and paragraph 2 has repeat count 3 and 1 page. M112233 gives three
        // entries: paragraph 0 serial 0 repeated 2, paragraph 0 serial 1 repeated 2, paragraph 1
        // serial 0 repeated 6. M123123 gives five entries per copy, ten in all, each repeated
        // once.
        List<ParagraphInfo> printParagraphInfos = new List<ParagraphInfo>();
        if (RepeatMode == RepeatMode.M112233)
        {
            // pageIndex is zero-based: a range of 2–4 visits Paragraphs[1] to Paragraphs[3].
            for (int pageIndex = StartParagraph - 1; pageIndex < EndParagraph; pageIndex++)
            {
                ParagraphViewModel paragraph = Paragraphs[pageIndex];
                for (int ji = 0; ji < paragraph.SetectedPagesCount; ji++)
                {
                    printParagraphInfos.Add(new ParagraphInfo
                    {
                        ParagraphIndex = pageIndex,
                        PrintedCount = 0,
                        RepeatCount = PrintCount * paragraph.Model.ParagraphRepeatCount,
                        SerialIndex = ji
                    });
                }
            }
        }
        else
        {
            for (int i = 0; i < PrintCount; i++)
            {
                for (int pageIndex = StartParagraph - 1; pageIndex < EndParagraph; pageIndex++)
                {
                    ParagraphViewModel paragraph = Paragraphs[pageIndex];
                    for (int j = 0; j < paragraph.Model.ParagraphRepeatCount; j++)
                    {
                        for (int ji = 0; ji < paragraph.SetectedPagesCount; ji++)
                        {
                            printParagraphInfos.Add(new ParagraphInfo
                            {
                                ParagraphIndex = pageIndex,
                                PrintedCount = 0,
                                RepeatCount = 1,
                                SerialIndex = ji
                            });
                        }
                    }
                }
            }
        }
        return printParagraphInfos;
    }

    public override PrintItem GetPrintItem()
    {
        // Built on each call with a new entry list, so range or setting changes made later affect
        // only prints started afterwards.
        PrintItem pi = new PrintItem
        {
            Material = this.EditingLabel.SelectedTubeConsumablesSpec,
            Density = this.PrintDensity,
            OffsetX = OffsetX,
            OffsetY = OffsetY,
            IsMirrorPrint = IsMirrorPrint,
            HalfCutMode = this.SelectedCutMode,
            HalfCutDepth = this.CutDepth,
            Paragraphs = GetPrintParagraphInfos()
        };

        return pi;
    }

    /// <summary>
    /// Renders one paragraph (the print view's tube print UI) on the UI thread while the print
    /// thread waits. The text sizes and the label size are written back afterwards, so the edited
    /// label is left as it was. Null when a step throws (logged).
    /// </summary>
    protected virtual IImage GetParagraphImage(ParagraphInfo paragraphInfo)
    {
        IImage image = null;
        // Invoke blocks the calling print thread until the delegate finishes on the UI thread, so
        // image is set before it is returned.
        Dispatcher.UIThread.Invoke(() =>
        {
            try
            {
                // Holding locks keeps two renders through this method from changing the same
                // paragraph model at once.
                lock (locks)
                {
                    PixelPoint dpi = SystemUtil.GetDpiFromMainWindow();
                    // Converts printer dots to the window's scale: at 192 DPI dpiScale is 0.5, so
                    // PixelCountPerMM 12 gives pixelsPerMM 6.
                    double dpiScale = 96.0 / dpi.X;
                    double pixelsPerMM = this.SelectedPrinter.PixelCountPerMM * dpiScale;
                    LabelInfo model = this.Paragraphs[paragraphInfo.ParagraphIndex].Model;
                    // Snapshots each text element's font size and box, plus the label size, so
                    // they can be restored once the print UI has been built over the shared model.
                    var savedSizes = model.Elements.OfType<TextElement>().Select(e => (Element: e, e.FontSize, e.Width, e.Height)).ToList();
                    double width = model.Width;
                    double height = model.Height;
                    try
                    {
                        // A throwaway view model over the same model, flagged as a print view and
                        // given the entry's SerialIndex, so the handler builds that entry's page.
                        ParagraphViewModel paragraphViewModel = new ParagraphViewModel(model, null, this);
                        paragraphViewModel.IsPrintView = true;
                        paragraphViewModel.SerialIndex = paragraphInfo.SerialIndex;
                        Control source = this.GetTubePrintUIHandler(paragraphViewModel, pixelsPerMM);
                        image = new BigUIImage(source, dpiScale);
                        this.DisposePrintUI(source);
                    }
                    finally
                    {
                        // Runs even when building the UI throws, so the label being edited keeps
                        // its sizes.
                        foreach (var saved in savedSizes)
                        {
                            saved.Element.FontSize = saved.FontSize;
                            saved.Element.Width = saved.Width;
                            saved.Element.Height = saved.Height;
                        }
                        model.Width = width;
                        model.Height = height;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the print task gets whatever image
                // holds at this point.
                Log.Error($"Error:{ex}");
            }
        });
        return image;
    }

    /// <summary>
    /// Guard object taken by GetParagraphImage.
    /// </summary>
    object locks = new object();

    /// <summary>
    /// Returns without printing at the first failed check: no printer, printer offline, material
    /// mismatch, or elements outside the content bounds. Only when all pass is a task built, wired
    /// to this view model and handed to the printer, after which the progress view is shown.
    /// </summary>
    public override void Print(Control canvas)
    {
        // The window is kept for the wait cursor; finally restores the arrow on every exit, early
        // returns included.
        _printWindow = TopLevel.GetTopLevel(canvas) as Window;

        try
        {
            if (_printWindow != null) _printWindow.Cursor = new Cursor(StandardCursorType.Wait);

            if (this.SelectedPrinter == null)
            {
                return;
            }

            if (this.SelectedPrinter.IsOnline == false)
            {

                return;
            }

            // Only tube marking printers that can report their loaded material are checked; a null
            // answer skips the check, any other value must equal the label's CreateHeight.
            if (this.SelectedPrinter.SeriesType == PrinterSeriesType.TubeMarkingMachine
                && this.SelectedPrinter is IGetMaterialInstructEnabledPrinter)
            {
                var isntruct = (this.SelectedPrinter as IGetMaterialInstructEnabledPrinter).GetMaterialInstruct();
                if (isntruct != null)
                {
                    if (isntruct != this.EditingLabel.CreateHeight)
                    {
                        return;
                    }
                }

            }


            if (CheckElementsOutContentBounds())
            {
                return;
            }

            this._isCanceled = false;


            PrintItem pi = GetPrintItem();
            // Progress, state and paragraph handlers and the image callback are attached before
            // Do, so the view model hears from the task once the printer runs it.
            this._printTask = this.CreatePrintTask(pi, this.PrintCount);
            this._printTask.ProgressChanged += this._printTask_ProgressChanged;
            this._printTask.StateChanged += this._lastPrintTask_StateChanged;
            (this._printTask as TubeMarkingPrintTask).ParagraphChanged += this.TubePrintTask_ParagraphChanged;
            (this._printTask as TubeMarkingPrintTask).GetParagraphImageHandler = this.GetParagraphImage;

            // A task whose total exceeds 20000 is not sent; Do is never called for it.
            if (this._printTask.GetTotalPrintCount() > 20000)
            {
                return;
            }
            this.SelectedPrinter.Do(this._printTask);
            this.PrintCommand.NotifyCanExecuteChanged();

            Log.Info($"PrintTubePrinter: {this.SelectedPrinter?.GetType().Name ?? "None"}");
            this.ShowProgressView();
        }
        catch (Exception ex)
        {
            Log.Error($"Error:{ex}");
        }
        finally
        {
            if (_printWindow != null) _printWindow.Cursor = new Cursor(StandardCursorType.Arrow);
        }

    }

    /// <summary>
    /// The task reports a zero-based index; it becomes the one-based ParagraphNumber on the UI
    /// thread, and a number outside the current range is rejected by the setter.
    /// </summary>
    private void TubePrintTask_ParagraphChanged(int paragraphIndex)
    {
        UIAction.Run(() =>
        {
            this.ParagraphNumber = paragraphIndex + 1;
        });
    }

    /// <summary>
    /// Builds the print control for a paragraph at a given pixels-per-millimetre scale;
    /// GetParagraphImage calls it for every entry it renders.
    /// </summary>
    public GetTubePrintUIHandler GetTubePrintUIHandler { get; set; }

    /// <summary>
    /// 判断打印机当前装载的耗材是否与指定耗材规格一致
    /// </summary>
    public bool CheckConsumablesSpec(TubeMarkingPrinter printer, NorlenexTubeConsumablesSpec conditionSpec)
    {
        try
        {
            if (printer == null)
            {
                return false;
            }

            if (conditionSpec == null)
            {
                return false;
            }



            // Printers that cannot report their material pass without a check.
            if (!(printer is IGetMaterialInstructEnabledPrinter))
            {
                return true;
            }

            var getMaterialInstructEnableddPrinter = printer as IGetMaterialInstructEnabledPrinter;

            // Only specs of the default label type and the default designation strip type are
            // verified; specs of any other consumable type pass.
            if (conditionSpec.tubeConsumablesTypeId != TubeConsumablesManager.DefLabelType.id &&
                conditionSpec.tubeConsumablesTypeId != TubeConsumablesManager.DefDesignationStripType.id)
            {
                return true;
            }

            int? insturct = null;
            {
                // Reads the printer's material code up to three times, stopping at the first
                // non-null answer; still null after three tries means false.
                int tryTimes = 3;
                for (int i = 0; i < tryTimes && insturct.HasValue == false; i++)
                {
                    insturct = getMaterialInstructEnableddPrinter.GetMaterialInstruct();
                }
            }

            if (insturct.HasValue == false)
            {
                return false;
            }


            NorlenexTubeConsumablesSpec tempSpec = null;
            // Takes the first spec, across all consumable types of the edited label, whose
            // instruct equals the printer's code.
            foreach (var item in this.EditingLabel.TubeConsumablesTypes)
            {
                bool isBreak = false;
                foreach (var spec in item.norlenexTubeConsumablesSpecList)
                {

                    if (insturct.Value == spec.instruct)
                    {
                        tempSpec = spec;
                        isBreak = true;
                        break;
                    }
                }
                if (isBreak)
                {
                    break;
                }
            }

            if (tempSpec == null)
            {
                return false;
            }


            // tempSpec.instruct equals the printer's code by construction, so these checks pass
            // only when the loaded material has both the type and the code of conditionSpec.
            if (tempSpec.tubeConsumablesTypeId != conditionSpec.tubeConsumablesTypeId)
            {
                return false;
            }

            if (tempSpec.instruct != conditionSpec.instruct)
            {
                return false;
            }
            else
            {
                return true;
            }

        }
        catch (Exception ex)
        {
            // Any exception counts as a mismatch.
            Log.Error($"Error:{ex}");
            return false;
        }
    }

    /// <summary>
    /// 999 copies for the XFPlusMachine series, 99 for every other series.
    /// </summary>
    public int MaxPrintCount
    {
        get
        {
            var result = 99;

            if (this.PrinterSeriesType != PrinterSeriesType.XFPlusMachine)
            {
                result = 99;
            }
            else
            {
                result = 999;
            }


            return result;
        }
    }
}
