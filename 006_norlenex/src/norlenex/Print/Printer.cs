/*
 * Defines the shared base for label printers: default hardware limits and settings, a queue of
 * print jobs, and a background thread that renders each job into byte packages and sends them.
 * Public Print overloads wrap an image or PrintItem in a PrintTask and call AddPrintTask, which
 * queues it, may make it the current task, and hands it to ExecutePrintTask. The print thread
 * walks pages and copies, reports progress, then OnPrintTaskCompleted clears the image, sets the
 * printer Idle and starts the first Waiting task left in PrintTaskList. Derived classes supply the
 * abstract Send(byte[]) and override the virtual hooks for data, paper, speed, density, readiness
 * and errors. Task list access through AddPrintTask and OnPrintTaskCompleted is guarded by
 * _objectForLockTaskList; State changes raise StateChanged on whichever thread sets them.
 */
using norlenex.USB;
using norlenex.Util;
using Avalonia.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using norlenex.Print.Series;
using norlenex.Print.TubeMarking;
using RFID;

namespace norlenex.Print;

/// <summary>
/// Derived types must implement Send(byte[]) and override GetPrintData or GetPrintDataList, because
/// the base versions return null or a list holding that null.
/// </summary>
public abstract class Printer : IPrinter
{
    /// <summary>
    /// Backing field for Name; when it is null or empty, the getter falls back to DefaultName.
    /// </summary>
    private string _name;
    /// <summary>
    /// Cache for IconSource, filled on first read and never reset, so later IconPath changes do not
    /// change an icon that was already loaded.
    /// </summary>
    private Bitmap _iconSource;
    private PrinterState _state;
    /// <summary>
    /// Loop condition for the message loop thread, set by StartMessageLoop and cleared by
    /// StopMessageLoop.
    /// </summary>
    private bool _isMessageLoopRunning;
    /// <summary>
    /// Replaced with a new source each time OnNewPrintTask starts a task, and cancelled by
    /// StopMessageLoop to end the message loop.
    /// </summary>
    public CancellationTokenSource cts = new CancellationTokenSource();
    protected Thread _messageLoopThread = null;
    protected Thread _printTaskThread = null;
    /// <summary>
    /// Lock object for the AddPrintTask and OnPrintTaskCompleted blocks that read or change
    /// PrintTaskList.
    /// </summary>
    protected object _objectForLockTaskList = new object();
    /// <summary>
    /// DPI is set to 203 before InitializeDefaultProperty runs; that method sets PixelCountPerMM to
    /// 8, close to 203 / 25.4, but the two properties are independent. InitializeDefaultProperty is
    /// a virtual call made from this constructor, so an override runs before the derived
    /// constructor body.
    /// </summary>
    public Printer(string vid, string pid)
    {
        VId = vid;
        PId = pid;
        PrintTaskList = new List<PrintTask>();
        DPI = 203;
        InitializeDefaultProperty();
    }
    /// <summary>
    /// 是否是PUTY打印机
    /// </summary>
    public virtual bool IsNorlenexPrinter
    {
        get
        {
            return true;
        }
    }
    /// <summary>
    /// Besides choosing the DisplayName suffix, this value has no other use in this class; modes
    /// other than Usb and NetWork get no suffix.
    /// </summary>
    public virtual PrintMode PrintMode
    {
        get { return PrintMode.Usb; }
    }
    public string DefaultName
    {
        get;
        set;
    }
    public bool EnabledDefaultName
    {
        get;
        protected set;
    }
    /// <summary>
    /// Returns _name when it holds text; otherwise returns DefaultName, which is "PT-xxDC" after
    /// InitializeDefaultProperty.
    /// </summary>
    public string Name
    {
        get
        {
            if (string.IsNullOrEmpty(_name))
            {
                return DefaultName;
            }
            return _name;
        }
        set
        {
            _name = value;
        }
    }
    /// <summary>
    /// For example, Name "T3200" gives "T3200(USB)" in Usb mode and "T3200(Net)" in NetWork mode.
    /// </summary>
    public virtual string DisplayName
    {
        get
        {
            if (this.PrintMode == PrintMode.Usb)
            {
                return $"{Name}(USB)";
            }
            if (this.PrintMode == PrintMode.NetWork)
            {
                return $"{Name}(Net)";
            }
            return Name;
        }
    }
    public Bitmap IconSource
    {
        get
        {
            if (_iconSource == null)
            {
                _iconSource = GetIconSource();
            }
            return _iconSource;
        }
    }
    /// <summary>
    /// Loads from IconPath, whose default is an avares resource URI set in
    /// InitializeDefaultProperty.
    /// </summary>
    protected virtual Bitmap GetIconSource()
    {
        return PrinterIconLoader.Load(IconPath);
    }

    /// <summary>
    /// Identity mapping by default; GetActualPrintItem uses it to turn a requested speed into the
    /// value stored on the item that gets printed.
    /// </summary>
    public virtual int GetActualSpeed(int speed)
    {
        return speed;
    }
    public virtual int GetActualDensity(int density)
    {
        return density;
    }

    /// <summary>
    /// 获取打印机详细信息 速度、浓度
    /// </summary>
    /// <returns></returns>
    public virtual PrinterDetail? GetDetail()
    {
        // Returning null means no detail is available; PrinterDetail holds the actual speed and
        // density, each of which may also be null.
        return null;
    }

    /// <summary>
    /// 打印机系列Y/H/D/T
    /// </summary>
    public PrinterSeriesType? SeriesType
    {
        get;
        protected set;
    }

    public double DefaultLabelWidth
    {
        get;
        set;
    }

    public double DefaultLabelHeight
    {
        get;
        set;
    }

    public string ActualName
    {
        get;
        set;
    }

    public virtual bool IsOnline
    {
        get;
        set;
    }

    public string CurrentNameID
    {
        get;
        set;
    }

    public string Version
    {
        get;
        set;
    }

    public string SerialNumber
    {
        get;
        set;
    }
    /// <summary>
    /// 打印机 虚拟驱动的路径
    /// </summary>
    public string VPath { get; private set; }
    /// <summary>
    /// 打印机的VID
    /// </summary>
    public string VId { get; private set; }
    /// <summary>
    /// 打印机的PID
    /// </summary>
    public string PId { get; private set; }

    /// <summary>
    /// 唯一的id
    /// </summary>
    public string DeviceId
    {
        get;
        set;
    }
    /// <summary>
    /// 图标地址
    /// </summary>
    public string IconPath
    {
        get;
        set;
    }
    /// <summary>
    /// 该机器是否支持RFID打印
    /// </summary>
    public bool IsRFIDEnabled
    {
        get;
        protected set;
    }
    /// <summary>
    /// 支持的RFID类型 (set by the RFID models, as PrinterDriver's)
    /// </summary>
    public List<RFIDType> RFIDTypes { get; protected set; }
    /// <summary>
    /// 该机器是否支持多色打印
    /// </summary>
    public bool IsMutilColrEnabled
    {
        get;
        protected set;
    }
    /// <summary>
    /// 是否支持雕刻
    /// </summary>
    public bool IsCarvingEnabled
    {
        get;
        protected set;
    }
    /// <summary>
    /// 是否支持切换黑白方向
    /// </summary>
    public bool IsReverseWhiteBlackEnabled
    {
        get;
        protected set;
    }
    public PrintPosition PrintPosition
    {
        get;
        protected set;
    }
    /// <summary>
    /// 打印机状态改变事件
    /// </summary>
    public event PrinterStateChangedEventHandler StateChanged;

    /// <summary>
    /// 打印机状态
    /// </summary>
    public PrinterState State
    {
        get
        {
            return _state;
        }
        set
        {
            // Only a real change raises StateChanged, so setting Idle twice notifies once.
            // Handlers run synchronously on the caller's thread, which is often the print thread.
            if (_state != value)
            {
                _state = value;
                if (this.StateChanged != null)
                {
                    this.StateChanged(this, value);
                }
            }

        }
    }
    /// <summary>
    /// 打印指令模式 ESC指令集还是TSPL等等
    /// </summary>
    public PrintCmdMode PrintCmdMode
    {
        get;
        protected set;
    }
    /// <summary>
    /// 最大打印宽度
    /// </summary>
    public virtual double MaxPrintWidth
    {
        get;
		set;
    }
    /// <summary>
    /// 最大打印高度
    /// </summary>
    public double MaxPrintHeight
    {
        get;
        set;
    }
    /// <summary>
    /// 最小打印宽度
    /// </summary>
    public double MinPrintWidth
    {
        get;
        set;
    }
	/// <summary>
	/// 最大标签宽度
	/// </summary>
	public int MaxLabelWidth
	{
		get;
		protected set;
	}
	/// <summary>
	/// 最大标签高度
	/// </summary>
	public int MaxLabelHeight
	{
		get;
		protected set;
	}
	/// <summary>
	/// 最小标签宽度
	/// </summary>
	public int MinLabelWidth
	{
		get;
		protected set;
	}	
	/// <summary>
	/// 最小标签高度
	/// </summary>
	public int MinLabelHeight
	{
		get;
		protected set;
	}
	/// <summary>
	/// 打印的图片是否按照设定的尺寸强制打印 默认是false
	/// </summary>
	public bool IsForcePrintWidth
	{
		get;
		protected set;
	}
	/// <summary>
	/// 默认打印速度
	/// </summary>
	public int DefaultSpeed
    {
        get;
        protected set;
    }
    /// <summary>
    /// 最小速度
    /// </summary>
    public int MinSpeed
    {
        get;
        protected set;
    }
    /// <summary>
    /// 最大打印速度
    /// </summary>
    public int MaxSpeed
    {
        get;
        protected set;
    }
    /// <summary>
    /// 默认打印浓度
    /// </summary>
    public int DefaultDensity
    {
        get;
        protected set;
    }
    /// <summary>
    /// 最小浓度
    /// </summary>
    public int MinDensity
    {
        get;
		set;
    }
    /// <summary>
    /// 最大打印浓度
    /// </summary>
    public int MaxDensity
    {
        get;
		set;
    }

    /// <summary>
    /// 每毫米点数
    /// </summary>
    public virtual double PixelCountPerMM
    {
        get;
        protected set;
    }
    /// <summary>
    /// 默认左边距
    /// </summary>
    public double DefaultMarginLeft
    {
        get;
        protected set;
    }
    /// <summary>
    /// 默认上边距
    /// </summary>
    public double DefaultMarginTop
    {
        get;
        protected set;
    }

    public double? DefaultBlackLabelMarginTop
    {
        get;
        protected set;
    }
    public double OffsetX
    {
        get;
        protected set;
    }
    public double OffsetY
    {
        get;
        protected set;
    }
    /// <summary>
    /// 默认右边距
    /// </summary>
    public double DefaultMarginRight
    {
        get;
        protected set;
    }
    /// <summary>
    /// 打印切片
    /// </summary>
    public List<PrintTask> PrintTaskList
    {
        get;
        protected set;
    }
    /// <summary>
    /// 当前打印任务
    /// </summary>
    public PrintTask CurrentPrintTask
    {
        get;
        protected set;
    }
    /// <summary>
    /// 总共打印的页数
    /// </summary>
    public int TotalPageCount
    {
        get;
        protected set;
    }
    /// <summary>
    /// 当前正在打印的页数
    /// </summary>
    public int CurrentPageIndex
    {
        get;
        protected set;
    }
    /// <summary>
    /// 打印出纸角度 内测标签从上往下打印-180 从下往上打印180
    /// </summary>
    public double OutPutAngle
    {
        get;
        protected set;
    }
    /// <summary>
    /// 发送打印命令的频率
    /// </summary>
    public int PrintTimeSpan
    {
        get;
        protected set;
    }
    /// <summary>
    /// 读取打印机回复数据的频率
    /// </summary>
    public int ReadTimeSpan
    {
        get;
        protected set;
    }

    /// <summary>
    /// Applies only the values a setting actually provides: MaxPrintWidth must be above zero, the
    /// icon path must exist as a local file, and PaperGapTypes must be non-empty. OffsetX and
    /// OffsetY are always overwritten, even when they are 0.
    /// </summary>
    public virtual void LoadSetting(PrinterSetting printerSetting)
    {
        if (printerSetting.MaxPrintWidth != null)
        {
            if (printerSetting.MaxPrintWidth.Value > 0)
            {
                MaxPrintWidth = printerSetting.MaxPrintWidth.Value;
            }
        }
        if (!string.IsNullOrEmpty(printerSetting.Icon))
        {
            if (System.IO.File.Exists(printerSetting.Icon))
            {
                IconPath = printerSetting.Icon;
            }
        }
        OffsetX = printerSetting.OffsetX;
        OffsetY = printerSetting.OffsetY;
        if (printerSetting.PaperGapTypes != null && printerSetting.PaperGapTypes.Count > 0)
        {
            // Assigns the setting's list reference, so PaperTypes and the setting share one list
            // from here on.
            PaperTypes = printerSetting.PaperGapTypes;
        }
    }
    /// <summary>
    /// Sets the base defaults before any derived constructor body runs. Overrides can call this
    /// method and then change individual values.
    /// </summary>
    protected virtual void InitializeDefaultProperty()
    {
        this.PixelCountPerMM = 8;
        PrintTimeSpan = 100;
        this.ReadTimeSpan = 100;
        this.PrintCmdMode = PrintCmdMode.ESC;
        PrintPosition = PrintPosition.Left;
        this.MaxPrintHeight = double.MaxValue;
        // In millimetres; CutNoPrintArea multiplies it by PixelCountPerMM, so the default gives 50
        // × 8 = 400 dots.
        this.MaxPrintWidth = 50; //最大50mm
        this.MinPrintWidth = 5;
        this.MinLabelWidth = 10;
        this.MinLabelHeight = 10;
        this.MaxLabelHeight = 999;
        this.MaxLabelWidth = 999;
        this.MinSpeed = 1;
        this.MaxSpeed = 5;
        this.DefaultSpeed = 3;
        this.MinDensity = 1;
        this.MaxDensity = 15;
        this.DefaultDensity = 6;
        // Concatenates two literals into an Avalonia resource URI, which GetIconSource resolves
        // through PrinterIconLoader.
        this.IconPath = $@"{"avares://norlenex.Print/Images/"}{"T3200.png"}";
        this.DefaultName = "PT-xxDC";
        // Lists all four gap types by default; LoadSetting may replace the list.
        this.PaperTypes = new List<PaperGapType>();
        this.PaperTypes.Add(PaperGapType.None);
        this.PaperTypes.Add(PaperGapType.Gap);
        this.PaperTypes.Add(PaperGapType.Black);
        this.PaperTypes.Add(PaperGapType.Hole);
        this.IsRFIDEnabled = false;
        IsReverseWhiteBlackEnabled = true;
    }

    /// <summary>
    /// 支持的纸张类型
    /// </summary>
    public List<PaperGapType> PaperTypes
    {
        get;
        protected set;
    }

    /// <summary>
    /// 获取可选速度列表
    /// </summary>
    /// <returns></returns>
    public virtual List<int> GetSelectableSpeeds()
    {
        // The range is inclusive: the defaults 1 to 5 give [1,2,3,4,5], and MinSpeed greater than
        // MaxSpeed gives an empty list.
        List<int> speeds = new List<int>();
        for (int i = this.MinSpeed; i <= this.MaxSpeed; i++)
        {
            speeds.Add(i);
        }
        return speeds;
    }
    /// <summary>
    /// The range is inclusive like GetSelectableSpeeds, so the defaults 1 to 15 give fifteen
    /// entries.
    /// </summary>
    public virtual List<int> GetSelectableDensitys()
    {
        List<int> densities = new List<int>();
        for (int i = this.MinDensity; i <= this.MaxDensity; i++)
        {
            densities.Add(i);
        }
        return densities;
    }
    /// <summary>
    /// Maps each gap type to a byte code; any value not listed falls through to 2, the same code as
    /// Gap.
    /// </summary>
    private byte GetPaperType(PaperGapType paperGapType)
    {
        switch (paperGapType)
        {
            case PaperGapType.None:
                return 0;
            case PaperGapType.Black:
                return 1;
            case PaperGapType.Gap:
                return 2;
            case PaperGapType.Hole:
                return 3;
        }
        return 2;
    }

    /// <summary>
    /// Runs once per task, before its thread starts, with the item's raw density and speed. The
    /// paper, density, speed and DoSomething hooks run in this order.
    /// </summary>
    protected virtual void OnPrintTaskBegin(PrintTask printTask)
    {
        SetPaperType(printTask.PrintItem.PagerGapType);
        SetPrintDensity(printTask.PrintItem.Density);
        SetPrintSpeed(printTask.PrintItem.Speed);
        DoSomething(printTask);
    }
    /// <summary>
    /// Empty hook, called last in OnPrintTaskBegin, for per-task setup in derived printers.
    /// </summary>
    protected virtual void DoSomething(PrintTask printTask)
    {
    }

    #region 打印相关方法  
    /// <summary>
    /// 获取打印数据
    /// </summary>
    /// <param name="printItem"></param>
    /// <returns></returns>
    public virtual byte[] GetPrintData(PrintItem printItem)
    {
        // The base has no encoding, so a derived printer must override this or GetPrintDataList
        // for anything to be sent.
        return null;
    }

    public virtual byte[] GetPrintDataWithCopy(PrintItem printItem, int copy)
    {
        return null;
    }
    /// <summary>
    /// Wraps the single buffer in a one-item list, so Print(PrintItem) always sends through
    /// Send(List&lt;byte[]&gt;).
    /// </summary>
    public virtual List<byte[]> GetPrintDataList(PrintItem printItem)
    {
        return new List<byte[]>() { this.GetPrintData(printItem) };
    }
    public virtual List<byte[]> GetPrintDataListWithCopy(PrintItem printItem, int copy)
    {
        return new List<byte[]>() { this.GetPrintDataWithCopy(printItem, copy) };
    }
    /// <summary>
    /// Passes straight through to GetPrintDataWithCopy; GetPrintDataCopy reaches the encoder
    /// through this path.
    /// </summary>
    public virtual byte[] GetPrintDataWithoutListCopy(PrintItem printItem, int copy)
    {
        return this.GetPrintDataWithCopy(printItem, copy);
    }
    /// <summary>
    /// Sends packages in order and stops at the first one that fails, so the packages after it are
    /// never sent; an empty list returns NoError.
    /// </summary>
    protected virtual PrinterError Send(List<byte[]> packages)
    {
        foreach (var i in packages)
        {
            var lastError = this.Send(i);
            if (lastError != PrinterError.NoError)
            {
                return lastError;
            }
        }
        return PrinterError.NoError;
    }
    /// <summary>
    /// Transport-specific write of one buffer; its result decides whether ExecutePrintTask counts
    /// the copy as printed.
    /// </summary>
    protected abstract PrinterError Send(byte[] data);

    /// <summary>
    /// 添加打印任务
    /// </summary>
    /// <param name="bitmap"></param>
    /// <returns></returns>
    public PrintTask Print(Bitmap bitmap, int width, int height, int density, int speed, PaperGapType paperGapType)
    {
        // Builds an item with no direction, pages or RFID set, so ExecutePrintTask prints one page
        // with this image.
        PrintItem item = new PrintItem();
        item.Density = density;
        item.Speed = speed;
        item.Width = width;
        item.Height = height;
        item.PagerGapType = paperGapType;
        // Wraps the Avalonia bitmap in FastBitmap, which becomes the item's Image.
        FastBitmap fastBitmap = new FastBitmap(bitmap);
        item.Image = fastBitmap;
        PrintTask task = new PrintTask();
        task.SelectedPrinter = this;
        task.PrintItem = item;
        // Queues the task, which may start printing right away, before the task is returned to the
        // caller.
        AddPrintTask(task);
        return task;
    }
    /// <summary>
    /// The base version ignores timeOut, pauses 300 ms and reports ready. ExecutePrintTask faults
    /// the task with GetLastError() whenever an override returns false.
    /// </summary>
    public virtual bool WaitForPrinterReady(int timeOut = 60000)
    {
        Thread.Sleep(300);
        return true;
    }
    /// <summary>
    /// 添加打印任务
    /// </summary>
    /// <param name="imagePath"></param>
    /// <returns></returns>
    public PrintTask Print(string imagePath, int width, int height, int density, int speed, PaperGapType paperGapType)
    {
        // Loads the file into an Avalonia Bitmap and goes through the bitmap overload.
        Bitmap bitmap = new Bitmap(imagePath);
        return Print(bitmap, width, height, density, speed, paperGapType);
    }

    /// <summary>
    /// Empty hooks; OnPrintTaskBegin calls them with the item's paper type, density and speed
    /// before the print thread starts.
    /// </summary>
    public virtual void SetPaperType(PaperGapType paperType)
    {
    }

    public virtual void SetPrintSpeed(int speed)
    {
    }

    public virtual void SetPrintDensity(int density)
    {

    }
    #region 打印模式
    /// <summary>
    /// 方式2：把所有的调整都由PC端来进行运算得到真正的打印图片打印图片方式
    /// </summary>
    /// <param name="printItem"></param>
    /// <returns></returns>
    public virtual PrintItem GetActualPrintItem(PrintItem printItem)
    {
        // Builds a new item rather than changing the caller's. Image and ColorInfos are assigned
        // by reference, and fields not listed here, such as Direction and the page numbers, keep
        // their defaults on the copy.
        PrintItem newPrintItem = new PrintItem();
        newPrintItem.ColorInfos = printItem.ColorInfos;
        newPrintItem.CarvingInfo = printItem.CarvingInfo;
        newPrintItem.Density = printItem.Density;
        newPrintItem.Speed = printItem.Speed;
        newPrintItem.PagerGapType = printItem.PagerGapType;
        newPrintItem.Width = printItem.Width;
        newPrintItem.OffsetX = printItem.OffsetX;
        newPrintItem.OffsetY = printItem.OffsetY;
        newPrintItem.Height = printItem.Height;
        // Overwrites the raw density and speed copied above with the mapped values.
        newPrintItem.Density = GetActualDensity(printItem.Density);
        newPrintItem.Speed = GetActualSpeed(printItem.Speed);
        newPrintItem.Image = printItem.Image;
        // For a quarter turn the page size swaps: a 40 × 30 item becomes 30 × 40. Other directions
        // keep the size.
        switch (printItem.Direction)
        {
            case PrintDirection.Rotate90:
            case PrintDirection.Rotate270:
                newPrintItem.Width = printItem.Height;
                newPrintItem.Height = printItem.Width;
                break;
        }
        return newPrintItem;
    }
    /// <summary>
    /// 裁剪不需要打印的部分
    /// </summary>
    /// <param name="image"></param>
    /// <param name="paperGapType"></param>
    /// <returns></returns>
    protected virtual TransformImage CutNoPrintArea(TransformImage image, PaperGapType paperGapType, double actualWidth)
    {
        //被减去部分是没办法打印的
        var actualLeftNoPrintWidth = -DefaultMarginLeft * PixelCountPerMM;
        // Margins are in mm and become negative dot counts, so adding them to the image width
        // removes the area the head cannot print. For example, a 2 mm margin at 8 dots/mm gives
        // -16.
        var actualRightNoPrintWidth = -DefaultMarginRight * PixelCountPerMM;
        double actualMarginTop = 0;
        // Continuous paper (None) keeps the top edge; every other gap type trims DefaultMarginTop,
        // and Black uses DefaultBlackLabelMarginTop instead when one is set.
        if (paperGapType != PaperGapType.None)
        {
            actualMarginTop = -DefaultMarginTop * PixelCountPerMM;
        }
        if (paperGapType == PaperGapType.Black)
        {
            if (this.DefaultBlackLabelMarginTop != null)
            {
                actualMarginTop = -this.DefaultBlackLabelMarginTop.Value * PixelCountPerMM;
            }
        }
        if (paperGapType == PaperGapType.Gap)
        {
            // On gap paper wider than 50 mm, the trim on the content side drops by one mm. At 8
            // dots/mm, a 480-dot image with a 16-dot left margin trims only 8 dots on the left
            // when PrintPosition is Left.
            if (image.Width > 50 * PixelCountPerMM)
            {
                //内容块在左边时 左边缺失1mm
                if (this.PrintPosition == PrintPosition.Left)
                {
                    actualLeftNoPrintWidth += (int)(1 * PixelCountPerMM);
                }
                //内容块在右边时 右边缺失1mm
                else if (this.PrintPosition == PrintPosition.Right)
                {
                    actualRightNoPrintWidth += (int)(1 * PixelCountPerMM);
                }
            }
        }
        else if (paperGapType == PaperGapType.None)
        {
            // On continuous paper the content side loses one more mm, so a -16 left trim becomes
            // -24 at 8 dots/mm.
            if (this.PrintPosition == PrintPosition.Left)
            {
                actualLeftNoPrintWidth -= (int)(1 * PixelCountPerMM);
            }
            else if (this.PrintPosition == PrintPosition.Right)
            {
                actualRightNoPrintWidth -= (int)(1 * PixelCountPerMM);
            }
        }

        // For example, 480 + (-8) + (-16) gives 456 printable dots.
        double actualPrintWidth = image.Width + actualLeftNoPrintWidth + actualRightNoPrintWidth;
        double actualPrintHeight = image.Height + actualMarginTop;
        if (PrintPosition == PrintPosition.Center)
        {
            // Only centred printers clamp to MaxPrintWidth, and the overflow is split evenly. A
            // width of 448 against 400 gives an excess of 48, so 24 more dots come off the left
            // and the left trim goes from -16 to -40.
            double maxPrintWidth = this.PixelCountPerMM * this.MaxPrintWidth;
            if (actualPrintWidth > maxPrintWidth)
            {
                var oldWidth = actualPrintWidth;
                actualPrintWidth = maxPrintWidth;
                actualLeftNoPrintWidth = actualLeftNoPrintWidth - (oldWidth - maxPrintWidth) / 2;
            }
        }
        //调整偏移
        int offsetx = 0;
        int offsety = 0;
        // The configured mm offset is added to the left trim in dots, and the cast truncates
        // toward zero. OffsetX 1 with left trim -40 gives 8 - 40 = -32.
        offsetx = (int)(OffsetX * PixelCountPerMM + actualLeftNoPrintWidth);
        offsety = (int)(OffsetY * PixelCountPerMM + actualMarginTop);
        image.OffsetX += offsetx;
        image.OffsetY += offsety;
        // Partial dots round up, so a width of 455.5 becomes 456.
        image.Width = (int)Math.Ceiling(actualPrintWidth);
        image.Height = (int)Math.Ceiling(actualPrintHeight);
        return image;
    }

    #endregion
    /// <summary>
    /// 继续打印任务
    /// </summary>
    /// <param name="printTask"></param>
    public virtual void ContinueTask(PrintTask printTask)
    {
        // A paused current task resumes in place. Any other task has its error cleared and is
        // queued again as Waiting through AddPrintTask.
        if (CurrentPrintTask == printTask && CurrentPrintTask.IsPaused)
        {
            printTask.State = PrintTaskState.Printing;
            printTask.IsPaused = false;
        }
        else
        {
            printTask.PrinterError = PrinterError.NoError;
            printTask.IsPaused = false;
            printTask.State = PrintTaskState.Waiting;
            this.AddPrintTask(printTask);
        }
    }
    protected virtual IImage GetActualPrintBitmap(PrintItem printItem)
    {
        // Converts the item first, so overrides of GetActualPrintItem change the bitmap returned
        // here.
        printItem = GetActualPrintItem(printItem);
        return printItem.Image;
    }
    /// <summary>
    /// 多色打印 自定义黑白位图
    /// </summary>
    /// <param name="printItem"></param>
    /// <returns></returns>
    public PrintTask Print(PrintItem printItem, int printCount)
    {
        PrintTask printTask = new PrintTask();
        printTask.PrintCount = printCount;
        printTask.SelectedPrinter = this;
        printTask.PrintItem = printItem;
        // CurrentPageNumber is set only when both page bounds are present; otherwise the task
        // keeps its default page number.
        if (printItem.StartPageNumber != null)
        {
            if (printItem.EndPageNumber != null)
            {
                printTask.CurrentPageNumber = printItem.StartPageNumber.Value;
            }
        }
        AddPrintTask(printTask);
        return printTask;
    }

    /// <summary>
    /// Unlike Print(PrintItem, int), this only builds the task and does not queue it; pass the
    /// result to Do to run it.
    /// </summary>
    public virtual PrintTask CreatePrintTask(PrintItem printItem, int printCount)
    {
        PrintTask printTask = new PrintTask();
        printTask.PrintCount = printCount;
        printTask.SelectedPrinter = this;
        printTask.PrintItem = printItem;
        // Compares the item height, in the item's own units, with 70; the inclusive test means
        // exactly 70 sets the flag.
        printTask.IsHeightGreatEqualThan70 = printItem.Height >= 70;
        if (printItem.StartPageNumber != null)
        {
            if (printItem.EndPageNumber != null)
            {
                // IsChangePrint is true only for a real range. Start 3 with end 3 gives false, and
                // start 1 with end 4 gives true.
                printTask.IsChangePrint = printItem.StartPageNumber.Value != printItem.EndPageNumber.Value;
                printTask.CurrentPageNumber = printItem.StartPageNumber.Value;
            }
        }
        return printTask;
    }
    public void Do(PrintTask printTask)
    {
        // When CheckedPrinterStatus returns false, the task is dropped without being queued or
        // reported.
        if (CheckedPrinterStatus())
        {
            AddPrintTask(printTask);
        }
    }

    /// <summary>
    /// 添加任务并运行
    /// </summary>
    /// <param name="printTask"></param>
    protected void AddPrintTask(PrintTask printTask)
    {
        // Removing first means a task queued twice appears only once, at the end of the list.
        // Other threads may read the list, so the change happens under the lock.
        lock (_objectForLockTaskList)
        {
            PrintTaskList.Remove(printTask);
            PrintTaskList.Add(printTask);
        }
        OnNewPrintTask(printTask);
    }

    private void OnNewPrintTask(PrintTask printTask)
    {
        // The new task becomes current only when there is none or the current one has ended, so a
        // running task stays current.
        if (CurrentPrintTask == null || CurrentPrintTask.State == PrintTaskState.Canceled ||
            CurrentPrintTask.State == PrintTaskState.Completed ||
            CurrentPrintTask.State == PrintTaskState.Fault)
        {
            CurrentPrintTask = printTask;
        }
        bool canExecute;
        // Gate for derived printers; the base always allows execution, so the task starts at once.
        CanExecutePrintTask(printTask, out canExecute);
        if (canExecute)
        {
            OnPrintTaskBegin(printTask);
            // USB printers also start listening to their device before the print thread begins.
            if (this is USBPrinter)
			{
				((USBPrinter)this).OnPrinterDeviceListenStart();
			}
			// Creates a fresh token source for each task, so a cancel from a previous
			// StopMessageLoop does not stop the new message loop.
			cts = new CancellationTokenSource();
            ExecutePrintTask(printTask);
        }
    }
    #region 消息循环
    /// <summary>
    /// Sets canExecute to true unconditionally in the base; an override that returns false leaves
    /// the task queued as it is.
    /// </summary>
    protected virtual void CanExecutePrintTask(PrintTask printTask, out bool canExecute)
    {
        canExecute = true;
    }

    private void StartMessageLoop()
    {
        // The loop keeps going while the flag is set and the token is not cancelled. It waits 500
        // ms after a successful pass and repeats at once after a failed one.
        _messageLoopThread = new Thread(() =>
        {
            while (_isMessageLoopRunning && !cts.Token.IsCancellationRequested)
            {
                ProcessMessageLoop(out bool isSuccess);
                if (isSuccess)
                {
                    Thread.Sleep(500);
                }
            }
        });
        _messageLoopThread.IsBackground = true;
        // The flag is raised before Start, so the thread's first condition check sees true.
        _isMessageLoopRunning = true;
        _messageLoopThread.Start();
    }
    /// <summary>
    /// 多色打印  
    /// </summary>
    protected virtual void ProcessMessageLoop(out bool isSuccess)
    {
        // Base pass does nothing and reports success, so the loop only sleeps in 500 ms steps.
        isSuccess = true;
    }
    /// <summary>
    /// Clears the flag, cancels the token and blocks until the loop thread exits. The finally block
    /// makes the join and reset run even if Cancel throws.
    /// </summary>
    protected void StopMessageLoop()
    {
        _isMessageLoopRunning = false;

        if (_messageLoopThread != null)
        {
			try
			{
				cts?.Cancel();
			}
			finally
			{
				_messageLoopThread.Join();
				_messageLoopThread = null;
			}

		}
	}
    #endregion
    /// <summary>
    /// 打印切片
    /// </summary>
    /// <param name="printItem">打印的行数据</param>
    /// <returns></returns>
    protected virtual PrinterError Print(PrintItem printItem)
    {
        // Renders the item to packages with GetPrintDataList and sends them in order, returning
        // the first error.
        var actualPrintItem = GetPrintDataList(printItem);
        return Send(actualPrintItem);
    }
    /// <summary>
    /// 打印多个份数
    /// </summary>
    /// <param name="printItem"></param>
    /// <param name="copy"></param>
    /// <returns></returns>
    protected PrinterError PrintWithCopy(PrintItem printItem, int copy)
    {
        // Same as Print(PrintItem) but asks the encoder for the given copy count in one request.
        var buffer = GetPrintDataListWithCopy(printItem, copy);
        return Send(buffer);
    }
    /// <summary>
    /// Returns one buffer for the copy count without sending it.
    /// </summary>
    protected byte[] GetPrintDataCopy(PrintItem printItem, int copy)
    {
        return GetPrintDataWithoutListCopy(printItem, copy);
    }
    /// <summary>
    /// 打印任务
    /// </summary>
    /// <param name="printTask"></param>
    protected virtual void ExecutePrintTask(PrintTask printTask)
    {
        // The task leaves the waiting list before it starts, so OnPrintTaskCompleted cannot pick
        // it again as the next task.
        this.PrintTaskList.Remove(printTask);
        printTask.State = PrintTaskState.Printing;
        this.State = PrinterState.Printing;
        // All printing runs on a background thread, so this method returns at once; every exit
        // path from the thread ends in one call to OnPrintTaskCompleted.
        _printTaskThread = new Thread(() =>
        {
            try
            {
                // Starts progress from the copies already printed, so a resumed task counts on
                // from where it stopped.
                int index = printTask.PrintedCount;
                Initalize(1);
                if (!WaitForPrinterReady())
                {
                    printTask.PrinterError = this.GetLastError();
                    printTask.State = PrintTaskState.Fault;
                    OnPrintTaskCompleted(printTask);
                    return;
                }
                // Without a page range the task prints page 1 only.
                var currentPageNumber = 1;//打印开始页码
                var endPageNumber = 1;//打印结束页码
                if (printTask.PrintItem.StartPageNumber != null)
                {
                    if (printTask.PrintItem.EndPageNumber != null)
                    {
                        currentPageNumber = printTask.PrintItem.StartPageNumber.Value;
                        endPageNumber = printTask.PrintItem.EndPageNumber.Value;
                        // Global index of the next copy. PrintCount 3, start page 2, current page
                        // 4 and PrintedCount 1 give 3 × 2 + 1 = 7.
                        index = printTask.PrintCount * (printTask.CurrentPageNumber - currentPageNumber) +
                                printTask.PrintedCount;
                    }
                }
                // A copy count of zero still counts as one per page here. Three copies over pages
                // 2 to 5 give 3 × 4 = 12.
                int totalCopy = Math.Max(printTask.PrintCount, 1) * (endPageNumber - currentPageNumber + 1);
                TotalPageCount = totalCopy;
                // Starts at the task's CurrentPageNumber instead of the range start, so a resumed
                // task skips pages it already finished.
                for (int page = printTask.CurrentPageNumber; page <= endPageNumber; page++)
                {
                    printTask.CurrentPageNumber = page;
                    // Each page's image and carving paths are fetched before its copies, so every
                    // copy of a page prints the same content.
                    printTask.PrintItem.Image = printTask.GetBitmap(page);
                    printTask.PrintItem.CarvingInfo = printTask.GetCarvingPaths(page);
                    // Inner copy loop resumes at PrintedCount; Canceled or Fault state is checked
                    // before every copy, so a cancel takes effect between copies.
                    for (var i = printTask.PrintedCount; i < printTask.PrintCount; i++)
                    {
                        if (printTask.State == PrintTaskState.Canceled || printTask.State == PrintTaskState.Fault)
                        {
                            OnPrintTaskCompleted(printTask);
                            return;
                        }
                        printTask.State = PrintTaskState.Printing;
                        // RFID content is fetched again for each copy of the page.
                        if (printTask.PrintItem.WriteRFID)
                        {
                            printTask.PrintItem.RFIDData = printTask.GetRFIDContent(page);
                        }
                        // A missing image faults the task unless this printer implements
                        // ICarvingDevice, which can work from carving paths alone.
                        if (printTask.PrintItem.Image == null  && !(this is ICarvingDevice))
                        {
                            if (printTask.State == PrintTaskState.Printing)
                            {
                                printTask.PrinterError = PrinterError.UnknowError;
                                printTask.State = PrintTaskState.Fault;
                                OnPrintTaskCompleted(printTask);
                                return;
                            }
                        }

                        // CurrentPageIndex is set before the send, so readers see the copy that is
                        // in progress.
                        this.CurrentPageIndex = index;
						PrinterError error = Print(printTask.PrintItem);
                        if (error != PrinterError.NoError)
                        {
                            // When IsEndPrintTask returns false, the error is ignored: progress is
                            // not advanced, but PrintedCount still increases below, so that copy
                            // is not retried.
                            if (IsEndPrintTask(error, printTask))
                            {
                                printTask.PrinterError = error;
                                printTask.State = PrintTaskState.Fault;
                                OnPrintTaskCompleted(printTask);
                                return;
                            }
                        }
                        else
                        {
                            // The pre-increment reports the copy just finished; with index 7
                            // before the send, UpdateProgress receives 8.
                            printTask.UpdateProgress(++index);
                        }
                        // Waits PrintTimeSpan ms (100 by default) between sends, then checks
                        // readiness before counting the copy.
                        Thread.Sleep(this.PrintTimeSpan);
                        if (!WaitForPrinterReady())
                        {
                            printTask.PrinterError = GetLastError();
                            printTask.State = PrintTaskState.Fault;
                            OnPrintTaskCompleted(printTask);
                            return;
                        }

                        printTask.PrintedCount++;
                    }
                    // PrintedCount is reset because it counts copies within one page; the next
                    // page starts again at copy zero.
                    printTask.PrintedCount = 0;//如果是连续打印多份 要重置已打印份数
                    printTask.CurrentPageNumber++;
                    printTask.UpdatePageNumber(printTask.CurrentPageNumber);
                }

                // Reached only after every page, so a task whose start page is past endPageNumber
                // completes at once without printing.
                printTask.State = PrintTaskState.Completed;
            }
            catch (Exception ex)
            {
                // Any exception, including from the hooks or the encoder, becomes UnknowError and
                // a faulted task; the thread then reaches the completion call below.
                norlenex.Util.Log.Error($"Error :{ex}");
                printTask.PrinterError = PrinterError.UnknowError;
                printTask.State = PrintTaskState.Fault;
            }
            OnPrintTaskCompleted(printTask);
        });
        // A background thread does not keep the process alive, so an unfinished job stops if the
        // application exits.
        _printTaskThread.IsBackground = true;
        _printTaskThread.Name = "打印线程";
        _printTaskThread.Start();
    }
    /// <summary>
    /// 是不是真正取消打印任务了
    /// </summary>
    /// <param name="printerError"></param>
    /// <returns></returns>
    protected virtual bool IsEndPrintTask(PrinterError printerError, PrintTask printTask)
    {
        // The default ends the task on any error; overrides can return false to keep printing
        // after errors they treat as recoverable.
        return true;
    }
    /// <summary>
    /// Backing field for LastError; null means no error has been recorded yet.
    /// </summary>
    private PrinterError? lastError = null;
    public PrinterError? LastError
    {
        get { return lastError; }
        // Assigning a real error pushes it onto the current task and calls OnPrintTaskFault.
        // Offlined records the error but leaves the task state alone, so the task can continue
        // after the printer reconnects.
        protected set
        {
            lastError = value;
            if (value != null)
            {
                if (value != PrinterError.NoError)
                {
                    if (value != PrinterError.Offlined)
                    {
                        if (CurrentPrintTask != null)
                        {
                            this.CurrentPrintTask.State = PrintTaskState.Fault;
                        }
                    }
                    if (this.CurrentPrintTask != null)
                    {
                        this.CurrentPrintTask.PrinterError = value;
                        this.OnPrintTaskFault(CurrentPrintTask);
                    }
                }
            }
        }
    }
    /// <summary>
    /// 获得上一个报错
    /// </summary>
    /// <returns></returns>
    public virtual PrinterError? GetLastError()
    {
        // Returns LastError; ExecutePrintTask stores this value on the task when
        // WaitForPrinterReady fails.
        return LastError;
    }

    /// <summary>
    /// Guard for Do; the base always lets tasks through.
    /// </summary>
    protected virtual bool CheckedPrinterStatus()
    {
        return true;
    }
    /// <summary>
    /// Runs on the print thread at the end of every task. It frees the image, sets the printer Idle
    /// and starts the first Waiting task, then stops the message loop.
    /// </summary>
    protected virtual void OnPrintTaskCompleted(PrintTask printTask)
    {
        try
        {
            // Clears the reference so the page bitmap is not kept alive by the finished task.
            if (printTask.PrintItem.Image != null)
            {
                printTask.PrintItem.Image = null;
            }
        }
        catch (Exception ex)
        {
            norlenex.Util.Log.Error($"Error: {ex}");
        }
        //如果还有待打印任务则继续执行
        PrintTask nextTask = null;
        // Set to Idle before the next task is chosen; if one is found, ExecutePrintTask sets the
        // printer back to Printing.
        State = PrinterState.Idle;
        lock (_objectForLockTaskList)
        {
            // Picks the first Waiting task in queue order; tasks in any other state stay in the
            // list.
            nextTask = this.PrintTaskList.FirstOrDefault(t => t.State == PrintTaskState.Waiting);
        }
        if (nextTask != null)
        {
            // Starts the next task on its own thread and returns, so StopMessageLoop below runs
            // after it starts.
            ExecutePrintTask(nextTask);
        }
        StopMessageLoop();
    }
    /// <summary>
    /// Empty hooks for derived printers; OnPrintTaskFault is called from the LastError setter when
    /// a real error is recorded.
    /// </summary>
    protected virtual void OnPrintTaskCancel(PrintTask printTask)
    {

    }
    protected virtual void OnPrintTaskFault(PrintTask printTask)
    {

    }
    #endregion
    #region 暂停等命令
    /// <summary>
    /// The base does nothing; pausing depends on the derived printer.
    /// </summary>
    public virtual void Pause()
    {

    }
    #endregion
    /// <summary>
    /// Called once per task with 1 at the start of the print thread, before the first readiness
    /// check.
    /// </summary>
    protected virtual void Initalize(int printCount)
    {
    }

    /// <summary>
    /// 默认打印的边距
    /// </summary>
    public double DefaultMargin { get; protected set; }

    /// <summary>
    /// Virtual and set to 203 in the constructor; it is not used in any calculation in this class.
    /// </summary>
    public virtual double DPI { get; set; }

    /// <summary>
    /// Settable series descriptor; this class only stores it.
    /// </summary>
    public TubePrinterSeries TubePrinterSeries { get; set; }

    /// <summary>
    /// Empty hook that is not called within this class.
    /// </summary>
    protected virtual void OnPrintTaskEnd(PrintTask printTask)
    {
    }
    /// <summary>
    /// 打印片状标签刀深度
    /// </summary>
    public int MaxHalfCutDepth
    {
        get;
        set;
    }
    /// <summary>
    /// Together with MaxHalfCutDepth and DefaultHalfCutDepth, this forms a plain range; this class
    /// does not check these values against each other.
    /// </summary>
    public int MinHalfCutDepth
    {
        get;
        set;
    }
    public int DefaultHalfCutDepth
    {
        get;
        set;
    }
}

/// <summary>
/// Holds what GetDetail reports as the printer's actual speed and density; either value may be null
/// when it is unknown.
/// </summary>
public class PrinterDetail
{
	/// <summary>
	/// 实际打印速度
	/// </summary>
	public int? Speed
	{
		get; set;
	}
	/// <summary>
	/// 实际打印浓度
	/// </summary>
	public int? Density
	{
		get; set;
	}
}
