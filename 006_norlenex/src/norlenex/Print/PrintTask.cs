/*
 * Tracks one print job: its item, copy count, page position and state, and passes changes to
 * subscribers through events. Page content is produced by handler delegates that the caller
 * assigns. The carving and RFID getters choose between a handler and the data stored on PrintItem.
 * Once the state is Canceled it cannot change again, and each state change also reaches the
 * selected printer when that printer is a USBPrinter.
 */
namespace norlenex.Print;
using Avalonia.Controls;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using norlenex.Util;
using norlenex.Print.RFID;
using norlenex.USB;
using AI = norlenex.Util.AsyncMethodInvoker;


public class PrintTask
{
    private PrintTaskState _state;
    private PrinterError? printerError;

    public Dictionary<int, int> ChangePrintDics { get; set; } = new Dictionary<int, int>();

    public PrintTask()
    {
        ID = Guid.NewGuid();
        CurrentPageNumber = 1;
    }

    public bool IsPaused { get; set; }
    public int PrintCount { get; set; }
    public int PrintedPageCount { get; private set; }
    public bool IsChangePrint { get; set; }
    public bool IsHeightGreatEqualThan70 { get; set; }
    public bool IsPrintDataOverHeight { get; set; }
    public int PrintedCount { get; set; }
    public int CurrentPageNumber { get; set; }
    public PrintItem? PrintItem { get; set; }
    public IPrinter? SelectedPrinter { get; set; }
    public event PrintTaskStateChangedEventHandler? StateChanged;
    public event OnPrinterStatusChangedEventHandler? OnPrinterStatusChanged;
    public event PrintProgressChangedEventHandler? ProgressChanged;
    public event PrintProgressChangedEventHandler? PageNumberChanged;
    public event ColorPrintedEventHandler? ColorPrinted;
    public event EventHandler? WrongRibbonColor;
    public event EventHandler? LidNotClosedAfterChangedRibbon;
    /// <summary>
    /// Equal values are ignored, and once the state is Canceled every later assignment is dropped,
    /// so a canceled task can never be revived. On a real change, StateChanged subscribers run
    /// first and a USBPrinter is then told through OnPrintTaskStateChanged.
    /// </summary>
    public PrintTaskState State
    {
        get => _state;
        set
        {
            if (_state != value)
            {
                if (_state == PrintTaskState.Canceled)
                {
                    return;
                }
                _state = value;
                if (StateChanged != null)
                {
                    StateChanged(this, value);
                }

                if (SelectedPrinter is USBPrinter printer)
                {
                    printer.OnPrintTaskStateChanged(this);
                }
            }
        }
    }


    /// <summary>
    /// OnPrinterStatusChanged fires only when the value actually differs, including a change back
    /// to null.
    /// </summary>
    public PrinterError? PrinterError
    {
        get => printerError;
        set
        {
            if (printerError != value)
            {
                printerError = value;
                OnPrinterStatusChanged?.Invoke(value);
            }
        }
    }
    public void Cancel()
    {
        State = PrintTaskState.Canceled;
    }

    public void UpdatePageNumber(int pageNumber)
    {
        CurrentPageNumber = pageNumber;
        if (PageNumberChanged != null)
        {
            PageNumberChanged(this, pageNumber);
        }
    }

    /// <summary>
    /// PrintedPageCount has a private setter, so this is the only way to change it, and
    /// ProgressChanged always accompanies the new value.
    /// </summary>
    public void UpdateProgress(int printedPageCount)
    {
        PrintedPageCount = printedPageCount;
        if (ProgressChanged != null)
        {
            ProgressChanged(this, printedPageCount);
        }
    }

    public Guid ID { get; private set; }

    /// <summary>
    /// GetPrintUI and GetBitmap call their handlers directly, so GetPrintUIHandler and
    /// GetPrintImageHandler must be assigned before use.
    /// </summary>
    public Control? GetPrintUI(int pageNumber, double scale)
    {
        return GetPrintUIHandler(pageNumber, scale);
    }

    public norlenex.Util.IImage? GetBitmap(int pageNumber)
    {
        return GetPrintImageHandler(pageNumber);
    }

    /// <summary>
    /// When both page bounds are set, or no CarvingInfo is stored, paths come from
    /// GetCarvingPathsHandler if one is assigned. Otherwise the stored CarvingInfo is returned,
    /// which may be null. PrintItem must not be null.
    /// </summary>
    public CarvingInfo? GetCarvingPaths(int pageNumber)
    {
        if (PrintItem!.StartPageNumber != null && PrintItem.EndPageNumber != null || PrintItem.CarvingInfo == null)
        {
            if (GetCarvingPathsHandler != null)
            {
                return GetCarvingPathsHandler(pageNumber);
            }
        }

        return PrintItem.CarvingInfo;

    }

    /// <summary>
    /// Uses GetRFIDDataHandler when a page range is set or the item has no Image; otherwise returns
    /// the single RFIDData stored on the item.
    /// </summary>
    public byte[]? GetRFIDContent(int pageNumber)
    {
        if (PrintItem!.StartPageNumber != null && PrintItem.EndPageNumber != null || PrintItem.Image == null)
        {
            return GetRFIDDataHandler(pageNumber);
        }

        return PrintItem.RFIDData;
    }

    public GetCarvingPathsHandler? GetCarvingPathsHandler { get; set; }
    public GetPrintImageHandler? GetPrintImageHandler { get; set; }
    public GetPrintUIHandler? GetPrintUIHandler { get; set; }
    public GetRFIDDataHandler? GetRFIDDataHandler { get; set; }
    public GetPrintColorHandler? GetPrintColorHandler { get; set; }

    public virtual void OnWrongRibbonColr()
    {
        WrongRibbonColor?.Invoke(this, new EventArgs());
    }
    public virtual void OnLidNotClosedAfterChangedRibbon()
    {
        LidNotClosedAfterChangedRibbon?.Invoke(this, new EventArgs());
    }

    public virtual void OnColorPrinted(Color color)
    {
        if (ColorPrinted != null) ColorPrinted(this, color);
    }

    /// <summary>
    /// When both bounds exist, PrintCount is multiplied by the range size: start 3, end 5 and
    /// PrintCount 2 give 3 pages and 6 prints. An end before the start counts as one page, so start
    /// 5, end 3 returns PrintCount.
    /// </summary>
    public virtual int GetTotalPrintCount()
    {
        if (PrintItem!.StartPageNumber != null)
        {
            if (PrintItem.EndPageNumber != null)
            {
                int countOfPage = PrintItem.EndPageNumber.Value - PrintItem.StartPageNumber.Value + 1;
                if (countOfPage <= 1)
                {
                    countOfPage = 1;
                }
                return PrintCount * countOfPage;
            }
        }
        return PrintCount;
    }

}
