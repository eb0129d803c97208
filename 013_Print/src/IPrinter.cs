using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Print.Recognizers;
using Print.Series;
using Print.TubeMarking;
using RFID;
using Utils;
using Carving;

namespace Print
{
    public enum PaperDirection
    {
        Vertical,
        Horizontal,
    }

    /// <summary>
    /// 打印纸张类型
    /// </summary>
    public enum PaperGapType : int
    {
        /// <summary>
        /// The numbers are set explicitly, and code that stores or compares them as int depends on
        /// them, so they must not be renumbered. Unset is 255, well apart from the real types 1 to
        /// 4.
        /// </summary>
        Gap = 1,
        None = 2,
        Hole = 3,
        Black = 4,
        Unset = 255,
    }

    /// <summary>
    /// 打印机命令模式
    /// </summary>
    public enum PrintCmdMode
    {
        ESC,
        CPCL,
        TSPL,
        Custom  //自定义
    }

    /// <summary>
    /// Strong has no explicit value and follows Normal, so it is 1. Light is -1, so ordering by
    /// value runs Light, Normal, Strong.
    /// </summary>
    public enum PT3100PDensity : int
    {
        Normal = 0,
        Strong,
        Light = -1,
    }

    public enum PrintMode
    {
        /// <summary>
        /// USB模式
        /// </summary>
        Usb,
        /// <summary>
        /// 驱动模式
        /// </summary>
        Driver,
        /// <summary>
        /// 混合模式
        /// </summary>
        Mix,
    }

    public enum PrintPosition
    {
        /// <summary>
        /// 靠左
        /// </summary>
        Left,
        /// <summary>
        /// 靠右
        /// </summary>
        Right,
        /// <summary>
        /// 居中
        /// </summary>
        Center,
    }

    /// <summary>
    /// Declaration order is not value order. DataProcessing is listed second but is 9, above
    /// Pausing at 8, so any comparison by number must use the values, not the list position.
    /// </summary>
    public enum PrintTaskState
    {
        /// <summary>
        /// 等待中
        /// </summary>
        Waiting = 0,
        /// <summary>
        /// 准备打印中
        /// </summary>
        DataProcessing = 9,
        /// <summary>
        /// 打印中
        /// </summary>
        Printing = 1,
        /// <summary>
        /// 已完成
        /// </summary>
        Completed = 2,
        /// <summary>
        /// 打印故障
        /// </summary>
        Fault = 3,
        /// <summary>
        /// 正在取消
        /// </summary>
        Canceled = 4,
        /// <summary>
        /// 换色带后没有关打印机盖
        /// </summary>
        LidNotClosedAfterChangedRibbon = 5,
        /// <summary>
        /// 需要换色带
        /// </summary>
        NeedChangeRibbon = 6,
        /// <summary>
        /// 选择了换色的错误色带
        /// </summary>
        WrongColorRibbon = 7,
        /// <summary>
        /// 正在暂停
        /// </summary>
        Pausing = 8,
    }

    /// <summary>
    /// 打印机错误码
    /// </summary>
    public enum PrinterError
    {
        /// <summary>
        /// One enum holds codes from several printer families and from the host. Every value must
        /// stay unique across all groups, so check each range before adding one.
        /// </summary>
        UnknowError = -1,
        NoError = 0,

        //PT210系列错误
        Offlined = 1,
        /// <summary>
        /// This PT210 code sits in the 20000 range with the host-defined 20001, 20002 and 20004 and
        /// the PT20 code 20003.
        /// </summary>
        PrintHeaderError = 20000,
        OutOfPaper = 2,
        LidOpened = 3,
        PrinterEngineError = 4,
        Overheated = 5, //加热赝过高。(热转式)
        UnidentifiedCarbonRibbon = 6, //碳带未识别
        OutOfCarbonRibbon = 7, //碳带用完
        CutFailed = 8, //切纸错误
        LockedRotor = 9, // 电机被堵
        PowerIsTooLow = 10, // 电量过低
        UnidentifiedLabel = 11, //纸张瑕卡
        BatteryOverTemp = 12, //电池过温
        UnidentifiedRibbon = 13, //色带未识别
        OutOfPaperPT20Series = 20003, //PT20系列缺纸
        BatteryTempError = 14, //电池温度出错,只有T20用到了

        //上位机自定义的错误码
        PrintCanceled = 10000,
        HoleUnDetected = 20001,
        OnLined = 20002,
        WriteRFIDFailed = 20004,//打印过程中 写rfid失败

        //PT800系列错误码
        PrinterHeaderUnLocked = 1000,
        /// <summary>
        /// Each RFID code here is 1000 plus the matching RFIDError value. For example, NoTag is
        /// 0x11 = 17, giving 1017, and KillFailed is 0x16 = 22, giving 1022.
        /// </summary>
        RFIDInvalidParameters = 1001,
        RFIDTimeOut = 1002,
        RFIDNoSupport = 1003,
        RFIDNoTag = 1017,
        RFIDWrongPassword = 1018,
        RFIDReadFailed = 1019,
        RFIDWriteFailed = 1020,
        RFIDLockFailed = 1021,
        RFIDKillFailed = 1022,

        //T800等新机型定义 纸张查找和色带查找错误码
        MaterialError = 2001,
        StickerNotFound = 2002,
        MaterialNotFound = 2003,
        PaperUnidentified = 2004,
        OutOfMaterial = 2005,
        OutOfSticker = 2006,
        StickerError = 2007,

        /// <summary>
        /// Ribbon codes are not consecutive (2008, 2009, 2016, 2024, 2032, 2064) and are not listed
        /// in numeric order.
        /// </summary>
        RibbonError = 2008,
        RibbonNotFound = 2009,
        RibbonUnidentified = 2016,
        OutOfRibbonOrMaterialError = 2024,
        OutOfTubeChipset = 2064,
        RibbonException = 2032,
    }

    /// <summary>
    /// There are no explicit values, so Idle is 0 and is the default.
    /// </summary>
    public enum PrinterState
    {
        Idle,//空闲
        Printing,//打印中
        Offline,//离线
        OnLine,//在线
    }

    /// <summary>
    ///     错误码
    /// </summary>
    public enum TSPLPrinterState
    {
        /// <summary>
        /// The combined states are bitwise ORs of HeadOpened 0x01, PaperJam 0x02, OutOfPaper 0x04
        /// and OutOfRibbon 0x08, e.g. 0x0D = 0x08 | 0x04 | 0x01. The enum has no Flags attribute,
        /// and combinations not listed, such as 0x06, have no name.
        /// </summary>
        Normal = 0x00,
        HeadOpened = 0x01,
        PaperJam = 0x02,
        PaperJamAndHeadOpened = 0x03,
        OutOfPaper = 0x04,
        OutOfPaperAndHeadOpened = 0x05,
        OutOfRibbon = 0x08,
        OutOfRibbonAndHeadOpened = 0x09,
        OutOfRibbonAndPaperJam = 0x0A,
        OutOfRibbonAndPaperJamAndHeadOpened = 0x0B,
        OutOfRibbonAndOutOfPaper = 0x0C,
        OutOfRibbonAndOutOfPaperAndHeadOpened = 0x0D,
        /// <summary>
        /// Pause, Printing and OtherError use their own bits above the four fault bits.
        /// </summary>
        Pause = 0x10,
        Printing = 0x20,
        OtherError = 0x80,
    }

    /// <summary>
    /// 某种颜色打印完成
    /// </summary>
    public delegate void ColorPrintedEventHandler(PrintTask sender, System.Drawing.Color color);

    /// <summary>
    /// 打印机状态改变
    /// </summary>
    public delegate void OnPrinterStatusChangedEventHandler(PrinterError? printerError);

    /// <summary>
    /// 打印进度改变
    /// </summary>
    public delegate void PrintProgressChangedEventHandler(PrintTask sender, int printedPageCount);

    /// <summary>
    /// 打印任务状态改变
    /// </summary>
    public delegate void PrintTaskStateChangedEventHandler(PrintTask sender, PrintTaskState newState);

    /// <summary>
    /// 插入打印机
    /// </summary>
    public delegate void PrinterInsertedEventHandler(object sender, IPrinter printer);

    /// <summary>
    /// 移除打印机
    /// </summary>
    public delegate void PrinterRemovedEventHandler(object sender, IPrinter printer);

    /// <summary>
    /// 打印机状态改变事件
    /// </summary>
    public delegate void PrinterStateChangedEventHandler(IPrinter sender, PrinterState newState);

    /// <summary>
    /// Carving打印
    /// </summary>
    /// <returns>Carving信息</returns>
    public delegate CarvingInfo GetCarvingPathsHandler(int pageNumber);

    /// <summary>
    /// 获取打印碳带颜色
    /// </summary>
    /// <returns>打印碳带颜色，返回null表示未知碳带颜色</returns>
    public delegate System.Drawing.Color? GetPrintColorHandler();

    /// <summary>
    /// 获取当前打印任务特定页的打印图像
    /// </summary>
    /// <param name="pageNumber">页序号，从1开始计数</param>
    /// <returns>打印图片</returns>
    public delegate IImage GetPrintImageHandler(int pageNumber);

    /// <summary>
    /// 获取当前打印任务特定页用作打印显示的UI
    /// </summary>
    /// <param name="pageNumber">页序号，从1开始计数</param>
    /// <param name="scale">界面显示的缩放比例，
    /// 对于标签要求界面显示大小与实际打印标签大小一致的UI，
    /// 可不用理会UI字号、描边错误引起的大小不一致情况，
    /// 在方法中使用默认缩放比例显示并首先使用RenderTargetBitmap截图为界面图片，
    /// 然后再通过ConvertImageMethod方法和scale参数转为实际打印标签大小的图片进行打印</param>
    /// <returns>界面的UIElement</returns>
    public delegate UIElement GetPrintUIHandler(int pageNumber, double scale);

    /// <summary>
    /// 获取写入RFID的数据
    /// </summary>
    /// <param name="pageNumber">页序号，从1开始计数</param>
    /// <returns>写入RFID的数据</returns>
    public delegate byte[] GetRFIDDataHandler(int pageNumber);

    /// <summary>
    /// Kept apart from IPrinter, so a printer reports its paper size only if it also implements
    /// this interface.
    /// </summary>
    public interface IGetPaperSizeEnabledPrinter
    {
        /// <summary>
        /// 获取打印机实际纸张快捷指令
        /// </summary>
        /// <returns>打印机实际纸张快捷指令，返回null表示未知纸张</returns>
        double? GetPaperSize();
    }

    /// <summary>
    /// Contract every printer object meets: identity, parameter limits, live state and print tasks.
    /// The limits are read-only except the print width limits, the default label size and the
    /// half-cut depths, which have setters.
    /// </summary>
    public interface IPrinter
    {
        #region 基本信息
        /// <summary>
        /// 打印机名
        /// 树型名，区分Network和USB
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// 打印机显示名
        /// 与NameID类似，也是树型名
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// 是否在线
        /// </summary>
        bool IsOnline { get; set; }

        /// <summary>
        /// 打印机实际名称
        /// </summary>
        string ActualName { get; set; }

        /// <summary>
        /// 用于显示的图标
        /// </summary>
        ImageSource IconSource { get; }

        /// <summary>
        /// 打印机序列
        /// </summary>
        PrinterSeriesType? SeriesType { get; }

        /// <summary>
        /// 打印接口协议类型
        /// </summary>
        PrintMode PrintMode { get; }
        #endregion

        #region 参数限制
        /// <summary>
        /// 是否启动RFID
        /// </summary>
        bool IsRFIDEnabled { get; }

        /// <summary>
        /// 是否支持多色打印
        /// </summary>
        bool IsMutilColrEnabled { get; }

        /// <summary>
        /// 是否支持打标刀
        /// </summary>
        bool IsCarvingEnabled { get; }

        /// <summary>
        /// 是否支持黑白反色打印
        /// </summary>
        bool IsReverseWhiteBlackEnabled { get; }

        /// <summary>
        /// 打印浓度参数
        /// </summary>
        int MaxDensity { get; }  //最大打印浓度
        /// <summary>
        /// GetActualPrintItem moves a density outside MinDensity..MaxDensity to the nearest allowed
        /// value. For example, a request of 5 becomes 20 when MinDensity is 20.
        /// </summary>
        int MinDensity { get; }  //最小打印浓度
        int DefaultDensity { get; } //默认打印浓度

        /// <summary>
        ///  打印速度参数(速度与cm有关，单位是:每秒打印多少cm)
        /// </summary>
        int MaxSpeed { get; } //最大打印速度
        int MinSpeed { get; } //最小打印速度
        int DefaultSpeed { get; } //默认打印速度

        /// <summary>
        /// 是否强制指定打印宽度
        /// </summary>
        bool IsForcePrintWidth { get; }

        /// <summary>
        /// 打印宽度参数
        /// -1表示无限制
        /// 针对于无限打印机，自定义打印宽度，单位：mm
        /// </summary>
        double MaxPrintWidth { get; set; }
        /// <summary>
        /// A value of -1 in either width limit means no limit, so test for it before comparing.
        /// Otherwise no positive width passes width &lt;= MaxPrintWidth.
        /// </summary>
        double MinPrintWidth { get; set; }

        /// <summary>
        /// 标签宽度限制
        /// -1表示无限制
        /// </summary>
        int MaxLabelWidth { get; }    //纸张最大宽度
        /// <summary>
        /// Same -1 rule as the print width, but these limits are ints while the default width is a
        /// double.
        /// </summary>
        int MinLabelWidth { get; }    //纸张最小宽度
        double DefaultLabelWidth { get; set; } //默认的纸张宽度

        /// <summary>
        /// 标签高度限制
        /// -1表示无限制
        /// </summary>
        int MaxLabelHeight { get; }      //纸张最大高度
        /// <summary>
        /// The same -1 rule applies to the height limits.
        /// </summary>
        int MinLabelHeight { get; }      //纸张最小高度
        double DefaultLabelHeight { get; set; } //默认的纸张高度

        /// <summary>
        /// 左页边距
        /// </summary>
        double DefaultMarginLeft { get; }

        /// <summary>
        /// 上页边距
        /// </summary>
        double DefaultMarginTop { get; }

        /// <summary>
        /// 黑标上页边距
        /// </summary>
        double? DefaultBlackLabelMarginTop { get; }

        /// <summary>
        /// 右页边距
        /// </summary>
        double DefaultMarginRight { get; }

        /// <summary>
        /// 打印方位
        /// </summary>
        PrintPosition PrintPosition { get; }

        /// <summary>
        /// 纸张类型
        /// </summary>
        List<PaperGapType> PaperTypes { get; }

        /// <summary>
        /// RFIDType类型
        /// </summary>
        List<global::RFID.RFIDType> RFIDTypes { get; }
        #endregion

        #region 动态状态
        /// <summary>
        /// 获取最后一次状态错误
        /// </summary>
        /// <returns>如果最后一次响应为WarnState位错误，返回错误代码；如果最后一次响应为正常响应，返回PrinterError.NoError；如果无响应，返回null</returns>
        PrinterError? GetLastError();

        /// <summary>
        /// 打印机当前状态
        /// </summary>
        PrinterState State { get; set; }

        /// <summary>
        /// 打印机状态改变事件
        /// </summary>
        event PrinterStateChangedEventHandler StateChanged;

        /// <summary>
        /// 图标路径
        /// </summary>
        string IconPath { get; set; }
        #endregion

        #region 基础方法
        /// <summary>
        /// 从本地加载配置
        /// </summary>
        void LoadSetting(PrinterSetting printerSetting);
        #endregion

        /// <summary>
        /// 是否为Puty原生打印机
        /// </summary>
        bool IsNorlenexPrinter { get; }

        #region 读取特殊配置

        /// <summary>
        /// 当前配置名
        /// </summary>
        string CurrentNameID { get; set; }

        /// <summary>
        /// 获取当前打印机打印的图片的长度与实际打印长度的比值
        /// 实际打印长度 = 图片长度 * PixelCountPerMM
        /// PyTouch中要求图片长度与实际标签长度相同，
        /// 但由于打印机系列的不同（例如，PT50为8像素/mm，PT66为12像素/mm）当前的高清打印机增加了一个PixelCountPerMM便于标签图片的转换
        /// </summary>
        double PixelCountPerMM { get; }

        /// <summary>
        /// 打印机显示区域DPI
        /// </summary>
        double DPI { get; }

        /// <summary>
        /// 返回打印机特定数据路径
        /// </summary>
        string VPath { get; }

        #endregion
        #region 打印机自带标识信息
        /// <summary>
        /// 获取打印机序列号
        /// </summary>
        string SerialNumber { get; set; }
        /// <summary>
        /// 打印机固件版本号
        /// </summary>
        string Version { get; set; }
        /// <summary>
        /// 获取打印机唯一ID
        /// </summary>
        string DeviceId { get; }
        #endregion

        #region 打印任务列表管理
        /// <summary>
        /// 打印任务列表
        /// </summary>
        List<PrintTask> PrintTaskList { get; }
        /// <summary>
        /// 当前打印任务
        /// </summary>
        PrintTask CurrentPrintTask { get; }
        #endregion

        #region 打印方法
        /// <summary>
        /// 打印数据
        /// </summary>
        /// <param name="imagePath">数据文件路径</param>
        /// <param name="width">宽度</param>
        /// <param name="height">高度</param>
        /// <param name="density">浓度值</param>
        /// <param name="speed">速度值</param>
        /// <param name="paperGapType">纸张类型</param>
        /// <returns>打印任务</returns>
        PrintTask Print(string imagePath, int width, int height, int density, int speed, PaperGapType paperGapType);

        /// <summary>
        /// 打印数据
        /// </summary>
        /// <param name="bitmap">打印图片数据</param>
        /// <param name="width">宽度</param>
        /// <param name="height">高度</param>
        /// <param name="density">浓度值</param>
        /// <param name="speed">打印速度值</param>
        /// <param name="paperGapType">纸张类型</param>
        /// <returns>打印任务</returns>
        PrintTask Print(Bitmap bitmap, int width, int height, int density, int speed, PaperGapType paperGapType);

        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="printItem">打印参数</param>
        /// <param name="printCount">打印份数</param>
        /// <returns>打印任务</returns>
        PrintTask Print(PrintItem printItem, int printCount);

        /// <summary>
        /// 创建打印任务
        /// </summary>
        /// <param name="printItem">打印参数</param>
        /// <param name="printCount">打印份数</param>
        /// <returns>打印任务</returns>
        PrintTask CreatePrintTask(PrintItem printItem, int printCount);

        /// <summary>
        /// 打印任务
        /// </summary>
        /// <param name="printTask">打印任务</param>
        void Do(PrintTask printTask);

        void ContinueTask(PrintTask printTask);

        /// <summary>
        /// 暂停打印任务
        /// </summary>
        void Pause();

        /// <summary>
        /// 取得输入参数在打印机上最近实际可选的值，如要求打印浓度5(但打印机最小为20),则返回20
        /// </summary>
        /// <param name="printItem">打印参数</param>
        /// <returns>可选的打印机参数</returns>
        PrintItem GetActualPrintItem(PrintItem printItem);



        /// <summary>
        /// These names are part of the interface, so renaming one means changing every implementing
        /// printer.
        /// </summary>
        List<int> GetSelectableDensitys();
        List<int> GetSelectableSpeeds();

        #endregion

        #region 打印机总页数及当前打印页数
        /// <summary>
        /// 本次打印任务设置的总页数
        /// </summary>
        int TotalPageCount { get; }

        /// <summary>
        /// 本次打印任务当前已打印的页数
        /// </summary>
        int CurrentPageIndex { get; }

        #endregion

        /// <summary>
        /// 出口角度（0是顺时针方向，单位为度）
        /// </summary>
        double OutPutAngle { get; }

        /// <summary>
        /// 左侧打印开启是的默认边距
        /// </summary>
        double DefaultMargin
        {
            get;
        }

        /// <summary>
        /// 标管打印机系列类型
        /// </summary>
        TubePrinterSeries TubePrinterSeries { get; set; }

        /// <summary>
        /// 最大切痕深度,单位：%
        /// </summary>
        int MaxHalfCutDepth
        {
            // Half-cut depths are percentages with setters, so the range can change after the
            // printer is created. Check against the current values.
            get;
            set;
        }

        /// <summary>
        /// 最小切痕深度,单位：%
        /// </summary>
        int MinHalfCutDepth
        {
            get;
            set;
        }

        /// <summary>
        /// 默认切痕深度,单位：%
        /// </summary>
        int DefaultHalfCutDepth
        {
            get;
            set;
        }
    }
}
