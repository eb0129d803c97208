using Print.Series;
using RFID;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using Utils;
using Res = System.Drawing.Image;


namespace Print
{
    /// <summary>
    /// The contract each printer model exposes: capability limits, default layout, settings, online
    /// state, hardware identity and the print-task queue.
    /// </summary>
    public interface IPrinter
    {
        string CurrentNameID { get; set; }

        /// <summary>
        /// Nullable, so a printer may have no series type.
        /// </summary>
        PrinterSeriesType? SeriesType
        {
            get;
        }

        PrintMode PrintMode
        {
            get;
        }

        /// <summary>
        /// 最大打印浓度
        /// </summary>
        int MaxDensity { get; }

        /// <summary>
        /// 最小打印浓度
        /// </summary>
        int MinDensity { get; }

        int DefaultDensity { get; }

        /// <summary>
        /// USB通讯方式时，像素点与MM的比例关系
        /// </summary>
        double PixelCountPerMM { get; }

        /// <summary>
        /// 最小速度
        /// </summary>
        int MinSpeed { get; }

        /// <summary>
        /// 最大速度
        /// </summary>
        int MaxSpeed { get; }

        int DefaultSpeed { get; }

        /// <summary>
        /// 打印机是否在线
        /// </summary>
        bool IsOnline { get; set; }

        /// <summary>
        /// 与打印机联系时的名称
        /// </summary>
        string ActualName { get; set; }

        string DisplayName { get; }

        /// <summary>
        /// 打印机图片地址
        /// </summary>
        ImageSource IconSource { get; }

        /// <summary>
        /// 是否开启RFID
        /// </summary>
        bool IsRFIDEnabled { get; }

        /// <summary>
        /// 是否支持多色打印
        /// </summary>
        bool IsMutilColrEnabled { get; }

        /// <summary>
        /// 是否支持雕刻
        /// </summary>
        bool IsCarvingEnabled { get; }

        /// <summary>
        /// 是否支持图片反色
        /// </summary>
        bool IsReverseWhiteBlackEnabled { get; }

        /// <summary>
        /// Nullable, and null is distinct from PrinterError.NoError.
        /// </summary>
        PrinterError? GetLastError();

        /// <summary>
        /// 打印机当前状态
        /// </summary>
        PrinterState State { get; set; }

        /// <summary>
        /// Carries the new PrinterState, the same value exposed by State.
        /// </summary>
        event PrinterStateChangedEventHandler StateChanged;

        string IconPath { get; set; }

        /// <summary>
        /// The paper gap types the model accepts. WidePrinter, for example, lists None, Black and
        /// Hole but not Gap.
        /// </summary>
        List<PaperGapType> PaperTypes { get; }

        /// <summary>
        /// 支持的RFID类型
        /// </summary>
        List<RFIDType> RFIDTypes { get; }

        void LoadSetting(PrinterSetting printerSetting);

        /// <summary>
        /// 打印内容是否必须适应纸宽
        /// </summary>
        bool IsForcePrintWidth { get; }

        /// <summary>
        /// 最大打印幅宽
        /// </summary>
        double MaxPrintWidth { get; set; }

        /// <summary>
        /// 最小打印幅宽
        /// </summary>
        double MinPrintWidth { get; set; }

        /// <summary>
        /// 最大标签宽度（毫米）
        /// </summary>
        int MaxLabelWidth { get; }

        /// <summary>
        /// 最大标签高度（毫米）
        /// </summary>
        int MaxLabelHeight { get; }

        /// <summary>
        /// 最小标签宽度（毫米）
        /// </summary>
        int MinLabelWidth { get; }

        /// <summary>
        /// 最小标签高度（毫米）
        /// </summary>
        int MinLabelHeight { get; }

        /// <summary>
        /// 推荐的标签宽度
        /// </summary>
        double DefaultLabelWidth { get; set; }

        /// <summary>
        /// 推荐的标签高度
        /// </summary>
        double DefaultLabelHeight { get; set; }

        /// <summary>
        /// 默认左边距
        /// </summary>
        double DefaultMarginLeft { get; }

        /// <summary>
        /// 默认上边距
        /// </summary>
        double DefaultMarginTop { get; }

        /// <summary>
        /// Nullable, unlike the other default margins.
        /// </summary>
        double? DefaultBlackLabelMarginTop { get; }

        /// <summary>
        /// 默认右边距
        /// </summary>
        double DefaultMarginRight { get; }

        /// <summary>
        /// 打印位置(居左、居右、居中)
        /// </summary>
        PrintPosition PrintPosition { get; }

        #region 硬件ID

        /// <summary>
        /// PC端配置的名称,枚举不到就不存在，好象没什么用，等于使用DisplayName
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// 设备序列号
        /// </summary>
        string SerialNumber { get; set; }

        /// <summary>
        /// 设备内部版本号
        /// </summary>
        string Version { get; set; }

        /// <summary>
        /// 设备的虚拟路径,PrinterManager枚举时保留下来的，系统的和用户的都会存储到NameID.xml文件中，以便软件启动时就能列出所有的打印机
        /// </summary>
        string VPath { get; }

        #endregion

        List<PrintTask> PrintTaskList { get; }

        PrintTask CurrentPrintTask { get; }

        /// <summary>
        /// Print entry points by image path, by Bitmap, or by PrintItem with a copy count. Each
        /// returns a PrintTask.
        /// </summary>
        PrintTask Print(string imagePath, int width, int height, int density, int speed, PaperGapType paperGapType);

        PrintTask Print(Bitmap bitmap, int width, int height, int density, int speed, PaperGapType paperGapType);

        PrintTask Print(PrintItem printItem, int printCount);

        PrintTask CreatePrintTask(PrintItem printItem, int printCount);

        void Do(PrintTask printTask);

        void ContinueTask(PrintTask printTask);

        void Pause();

        PrintItem GetActualPrintItem(PrintItem printItem);

        List<int> GetSelectableDensitys();

        List<int> GetSelectableSpeeds();


        bool IsNorlenexPrinter { get; }

        /// <summary>
        /// 打印机总页数，用于超载
        /// </summary>
        int TotalPageCount { get; }

        /// <summary>
        /// 当前页数，用于超载
        /// </summary>
        int CurrentPageIndex { get; }
        /// <summary>
        /// 出纸角度
        /// </summary>
        double OutPutAngle { get; }
    }

    public enum PrintCmdMode
    {
        ESC,
        /// <summary>
        /// Comman Productivity Command Language
        /// </summary>
        CPCL,
        /// <summary>
        /// Tsc Printer Language
        /// </summary>
        TSPL
        ,
        Custom
    }

    public enum PrintMode
    {
        Usb,
        Driver,
        Mix
    }

    public enum PaperDirection
    {
        Vertical,
        Horizontal
    }

    /// <summary>
    /// Numbering starts at 1, so default(PaperGapType), which is 0, is not a named member.
    /// </summary>
    public enum PaperGapType
    {
        Gap = 1,
        None = 2,
        Hole = 3,
        Black = 4,
        Unset = 255//std,暂不可知
    }

    public enum PrintPosition
    {
        Left,
        Right,
        Center
    }

    /// <summary>
    /// Rotation in quarter turns.
    /// </summary>
    public enum PrintDirection
    {
        Normal,
        Rotate90,
        Rotate180,
        Rotate270
    }

}
