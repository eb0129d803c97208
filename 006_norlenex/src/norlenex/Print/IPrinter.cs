/*
 * Contract the program uses to talk to a printer: supported ranges for density, speed, label and
 * print sizes and half-cut depth, feature flags, identity strings, and the print task list.
 * Callers read the Min, Max and Default members to bound user settings. Work goes in through the
 * Print overloads, or through CreatePrintTask and Do. State, the StateChanged event and
 * GetLastError report how the printer is doing.
 */
using Avalonia.Media.Imaging;
using norlenex.Util;
using System.Collections.Generic;

namespace norlenex.Print
{
    public interface IPrinter
    {
        /// <summary>
        /// 当前设备ID
        /// </summary>
        string CurrentNameID { get; set; }

        /// <summary>
        /// 该打印机隶属的打印机系列
        /// </summary>
        norlenex.Print.Series.PrinterSeriesType? SeriesType { get; }

        /// <summary>
        /// 打印方式
        /// </summary>
        PrintMode PrintMode { get; }

        /// <summary>
        /// 打印机支持的最大浓度
        /// </summary>
        int MaxDensity { get; }

        /// <summary>
        /// 打印机支持的最小浓度
        /// </summary>
        int MinDensity { get; }
        /// <summary>
        /// Starting density; MinDensity and MaxDensity above give the supported bounds.
        /// </summary>
        int DefaultDensity { get; }

        /// <summary>
        /// 一个mm的像素数。203显示机一个mm是8个像素
        /// </summary>
		double PixelCountPerMM { get; }

        /// <summary>
        /// 打印机的最低速度
        /// </summary>
        int MinSpeed { get; }
        
        /// <summary>
        /// 打印机的最大速度
        /// </summary>
        int MaxSpeed { get; }

        /// <summary>
        /// 打印机的默认速度
        /// </summary>
        int DefaultSpeed { get; }

        /// <summary>
        /// IsOnline and State are settable through the interface, so both implementations and
        /// callers may change them.
        /// </summary>
        bool IsOnline { get; set; }
        string ActualName { get; set; }
        string DisplayName { get; }
        Bitmap IconSource { get; }
        bool IsRFIDEnabled { get; }
        bool IsMutilColrEnabled { get; }
        bool IsCarvingEnabled { get; }
        bool IsReverseWhiteBlackEnabled { get; }
        /// <summary>
        /// Nullable result: callers must handle both null and PrinterError.NoError, which are
        /// distinct values.
        /// </summary>
        PrinterError? GetLastError();
        PrinterState State { get; set; }
        event PrinterStateChangedEventHandler StateChanged;
        string IconPath { get; set; }
        List<PaperGapType> PaperTypes { get; }
        void LoadSetting(PrinterSetting printerSetting);
        bool IsForcePrintWidth { get; }
        double MaxPrintWidth { get; set; }
        double MinPrintWidth { get; set; }
        /// <summary>
        /// Label size limits are ints, while print widths and default label sizes are doubles, so
        /// comparing them needs a conversion.
        /// </summary>
        int MaxLabelWidth { get; }
        int MaxLabelHeight { get; }
        int MinLabelWidth { get; }
        int MinLabelHeight { get; }
        double DefaultLabelWidth { get; set; }
        double DefaultLabelHeight { get; set; }
        double DefaultMarginLeft { get; }
        double DefaultMarginTop { get; }
        double? DefaultBlackLabelMarginTop { get; }
        double DefaultMarginRight { get; }
        PrintPosition PrintPosition { get; }
        string Name { get; set; }
        string SerialNumber { get; set; }
        string Version { get; set; }
        string VPath { get; }
        string DeviceId { get; }
        List<PrintTask> PrintTaskList { get; }
        PrintTask CurrentPrintTask { get; }
        /// <summary>
        /// Three entry points: an image file path or a bitmap, each with explicit size, density,
        /// speed and gap type, or a PrintItem with a print count; each returns a PrintTask.
        /// </summary>
        PrintTask Print(string imagePath, int width, int height, int density, int speed, PaperGapType paperGapType);
        PrintTask Print(Bitmap bitmap, int width, int height, int density, int speed, PaperGapType paperGapType);
        PrintTask Print(PrintItem printItem, int printCount);
        /// <summary>
        /// Takes the same item and count as Print(PrintItem, int) but returns the task for a
        /// separate Do call.
        /// </summary>
        PrintTask CreatePrintTask(PrintItem printItem, int printCount);
        void Do(PrintTask printTask);
        void ContinueTask(PrintTask printTask);
        void Pause();
        PrintItem GetActualPrintItem(PrintItem printItem);

        /// <summary>
        /// Discrete density and speed values offered for selection, alongside the Min, Max and
        /// Default bounds above.
        /// </summary>
        List<int> GetSelectableDensitys();
        List<int> GetSelectableSpeeds();

        public bool IsNorlenexPrinter { get; }
        int TotalPageCount { get; }
        int CurrentPageIndex { get; }
        double OutPutAngle { get; }
        double DefaultMargin { get; }
        double DPI { get; }
        /// <summary>
        /// Unlike the density and speed bounds, the half-cut depth bounds and default are settable.
        /// </summary>
        int MaxHalfCutDepth { get; set; }
        int MinHalfCutDepth { get; set; }
        int DefaultHalfCutDepth { get; set; }
    }
}
