/*
 * Describes one print job and links the printer driver to the code that supplies page content. The
 * driver pulls per-page data through the handler delegates (UI element, image, carving paths, RFID
 * data, color). It reports back through UpdateProgress, UpdatePageNumber, the State and
 * PrinterError setters and the On... raise methods, each of which fires a matching event. Setting
 * State also calls the selected printer directly when it is a USBPrinter. When PrintItem has both
 * a start and an end page number, per-page data comes from the handlers; otherwise values stored
 * in PrintItem may be returned instead.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using Carving;
using Print;
using Print.Printers.Categorys;
using Utils;

namespace Print
{
    /// <summary>
    /// 印刷情報
    /// </summary>
    public class PrintTask
    {
        /// <summary>
        /// Starts as Waiting, and only the State setter changes it, so once it is Canceled it never
        /// changes again.
        /// </summary>
        private PrintTaskState _state = PrintTaskState.Waiting;
        private PrinterError? printerError;
        /// <summary>
        /// 异常
        /// </summary>
        public PrinterError? PrinterError
        {
            get
            {
                return printerError;
            }
            set
            {
                // The event fires only on a real change, so assigning the same error again, or
                // null twice, raises nothing; handlers may receive null when an error clears.
                if (printerError != value)
                {
                    printerError = value;
                    OnPrinterStatusChanged?.Invoke(value);

                }
            }
        }
        // ReSharper disable once InconsistentNaming
        /// <summary>
        /// 印刷ID情報
        /// </summary>
        public Guid ID { get; private set; }

        /// <summary>
        /// 印刷状態
        /// </summary>
        public PrintTaskState State
        {
            get { return _state; }
            set
            {
                if (_state != value)
                {
                    // Canceled is terminal: any later assignment is dropped without raising
                    // events, so later state reports cannot overwrite a cancel.
                    if (_state == PrintTaskState.Canceled) return;

                    _state = value;
                    if (StateChanged != null)
                    {
                        // The field is already updated here, so listeners that read State see the
                        // new value before the USB printer is told.
                        StateChanged(this, value);
                    }
                    // Only USB printers get this direct call; other IPrinter kinds see the change
                    // only through StateChanged.
                    var usbPrinter = SelectedPrinter as USBPrinter;
                    if (usbPrinter != null)
                    {
                        usbPrinter.OnPrintTaskStateChanged(this);
                    }
                }
            }
        }

        public Dictionary<int, int> ChangePrintDics { get; set; } = new Dictionary<int, int>();
        public event PrintTaskStateChangedEventHandler StateChanged;

        public event OnPrinterStatusChangedEventHandler OnPrinterStatusChanged;


        public PrintTask()
        {
            ID = Guid.NewGuid();
            // Page numbering starts at 1 and stays there until UpdatePageNumber reports another
            // page.
            CurrentPageNumber = 1;
        }

        public bool IsPaused { set; get; }

        public int PrintCount { set; get; }

        /// <summary>
        /// 印刷済みの枚数
        /// </summary>
        public int PrintedPageCount { get; private set; }

        public bool IsChangePrint { get; set; }

        public bool IsHeightGreatEqualThan70 { get; set; }

        public bool IsPrintDataOverHeight { get; set; }

        public int PrintedCount { get; set; }

        /// <summary>
        /// RFIDカードの入れ替え用
        /// </summary>
        public int CurrentPageNumber { set; get; }
        /// <summary>
        /// Must be set before GetCarvingPaths, GetRFIDContent or GetTotalPrintCount is called,
        /// because they read it without a null check.
        /// </summary>
        public PrintItem PrintItem { get; set; }

        public IPrinter SelectedPrinter { get; set; }

        public event PrintProgressChangedEventHandler ProgressChanged;

        public event PrintProgressChangedEventHandler PageNumberChanged;

        public event ColorPrintedEventHandler ColorPrinted;

        public void Cancel()
        {
            // Goes through the State setter, so StateChanged and the USB callback fire once; a
            // second call does nothing because the state is already Canceled.
            State = PrintTaskState.Canceled;
        }

        public void UpdatePageNumber(int pageNumber)
        {
            // The value is stored before PageNumberChanged fires, so handlers that read
            // CurrentPageNumber see the new page.
            CurrentPageNumber = pageNumber;
            if (PageNumberChanged != null)
                PageNumberChanged(this, pageNumber);
        }

        public void UpdateProgress(int printedPageCount)
        {
            // Stored before ProgressChanged fires, so handlers that read PrintedPageCount see the
            // new count.
            PrintedPageCount = printedPageCount;
            if (ProgressChanged != null)
                ProgressChanged(this, printedPageCount);
        }

        public GetCarvingPathsHandler GetCarvingPathsHandler { set; get; }
        public GetPrintImageHandler GetPrintImageHandler { set; get; }
        public GetPrintUIHandler GetPrintUIHandler { set; get; }

        public GetRFIDDataHandler GetRFIDDataHandler { set; get; }

        public GetPrintColorHandler GetPrintColorHandler { set; get; }

        /// <summary>
        /// GetPrintUI, GetBitmap and GetRFIDContent invoke their handlers without a null check, so
        /// those handlers must be assigned first.
        /// </summary>
        public UIElement GetPrintUI(int pageNumber, double scale)
        {
            return GetPrintUIHandler(pageNumber, scale);
        }

        public IImage GetBitmap(int pageNumber)
        {
            return GetPrintImageHandler(pageNumber);
        }

        /// <summary>
        /// 彫刻情報の取得
        /// </summary>
        /// <param name="pageNumber">印刷ページ番号</param>
        /// <returns></returns>
        public CarvingInfo GetCarvingPaths(int pageNumber)
        {
            // Ranged jobs (both bounds set) and jobs with no stored carving info ask the handler
            // for each page; if the handler is null, control falls through and
            // PrintItem.CarvingInfo is returned, which may itself be null.
            if ((PrintItem.StartPageNumber != null && PrintItem.EndPageNumber != null) || PrintItem.CarvingInfo == null)
            {
                if (GetCarvingPathsHandler != null)
                    return GetCarvingPathsHandler(pageNumber);
            }
            return PrintItem.CarvingInfo;
        }
        /// <summary>
        /// RFIDデータの取得
        /// </summary>
        /// <returns></returns>
        public byte[] GetRFIDContent(int pageNumber)
        {
            // The choice depends on PrintItem.Image: ranged jobs or jobs without an image ask
            // GetRFIDDataHandler for each page, and the rest return the same stored RFIDData for
            // every page.
            if ((PrintItem.StartPageNumber != null && PrintItem.EndPageNumber != null) || PrintItem.Image == null)
            {
                return GetRFIDDataHandler(pageNumber);
            }

            return PrintItem.RFIDData;
        }

        public event EventHandler WrongRibbonColor;
        /// <summary>
        /// These raise methods are virtual, create fresh EventArgs on each call and do nothing when
        /// no handler is attached.
        /// </summary>
        public virtual void OnWrongRibbonColr()
        {
            if (WrongRibbonColor != null)
                WrongRibbonColor(this, new EventArgs());
        }
        public event EventHandler LidNotClosedAfterChangedRibbon;
        public virtual void OnLidNotClosedAfterChangedRibbon()
        {
            if (LidNotClosedAfterChangedRibbon != null)
                LidNotClosedAfterChangedRibbon(this, new EventArgs());
        }

        public virtual void OnColorPrinted(Color color)
        {
            if (ColorPrinted != null)
                ColorPrinted(this, color);
        }

        public virtual int GetTotalPrintCount()
        {
            if (PrintItem.StartPageNumber != null && PrintItem.EndPageNumber != null)
            {
                // Copies times page span: start 3, end 5 and PrintCount 2 give 3 pages and a total
                // of 6; an end before the start, such as start 5 and end 3, gives -1, which is
                // raised to 1.
                int pageCount = PrintItem.EndPageNumber.Value - PrintItem.StartPageNumber.Value + 1;
                if (pageCount <= 1)
                    pageCount = 1;
                return PrintCount * pageCount;
            }
            else
            {
                return PrintCount;
            }
        }

    }
}
