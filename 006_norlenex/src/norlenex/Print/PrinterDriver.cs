/*
 * Represents a printer reached through the operating system's driver, and runs its print jobs one
 * at a time. The constructor fills in identity fields and then calls the virtual
 * InitializeDefaultProperty, which sets the speed, density, size and paper ranges that LoadSetting
 * may later narrow. The Print overloads, Do and ContinueTask wrap content in a PrintTask and hand
 * it to AddPrintTask, which stores it in PrintTaskList under a lock and starts it if nothing else
 * is current. ExecutePrintTask runs each task on its own thread: readiness check, DoPrint, then
 * OnPrintTaskCompleted, which sets the printer Idle and starts the first Waiting task left in the
 * list. Subclasses change behaviour by overriding the virtual hooks and value mappers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Media;
using norlenex.Print.Series;
using Avalonia.Layout;
using System.Threading;
using Avalonia.Controls;
using norlenex.Util;
using norlenex.Print.TubeMarking;
using RFID;
using System.Runtime.InteropServices;
using SixLabors.ImageSharp.PixelFormats;

namespace norlenex.Print
{
    /// <summary>
    /// 通用打印机
    /// </summary>
    public class PrinterDriver : IPrinter
    {
        #region 构造函数

        /// <summary>
        /// 默认构造函数
        /// </summary>
        /// <param name="name">驱动打印机的名称</param>
        public PrinterDriver(string name)
        {
            // Name, DriverName and VPath all start as the same string. VPath has a private setter,
            // so this constructor is the only place that sets it.
            Name = name;
            DriverName = name;
            this.VPath = name;
            // InitializeDefaultProperty is virtual, so a subclass override runs here, before that
            // subclass's own constructor body has run.
            IsOnline = true;
            // The list must exist before any Print or Do call reaches AddPrintTask, which adds to
            // it without a null check.
            this.PrintTaskList = new List<PrintTask>();
            this.InitializeDefaultProperty();
        }
        #endregion

        #region IPrinter 实现
        /// <summary>
        /// 是否为 Norlenex 打印机：基类实现返回 false，具体打印机类重写为 true
        /// </summary>
        public virtual bool IsNorlenexPrinter => false;

        /// <summary>
        /// 打印模式：基类实现返回 Driver
        /// </summary>
        public virtual PrintMode PrintMode => PrintMode.Driver;

        public string DriverName { get; set; }

        /// <summary>
        /// 打印机名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 打印机系列类型
        /// </summary>
        public PrinterSeriesType? SeriesType { get; protected set; }

        /// <summary>
        /// The base returns the speed unchanged. GetActualPrintItem passes every item's speed
        /// through this method, so an override changes the speed of every actual print item.
        /// </summary>
        public virtual int GetActualSpeed(int speed)
        {
            return speed;
        }

        /// <summary>
        /// Same pattern as GetActualSpeed. GetActualPrintItem sends the item's density through this
        /// mapping.
        /// </summary>
        public virtual int GetActualDensity(int density)
        {
            return density;
        }

        /// <summary>
        /// Only values the setting really supplies replace the defaults from
        /// InitializeDefaultProperty. A null or zero MaxPrintWidth keeps the default of 50, a
        /// missing icon file keeps the current IconPath, and a null or empty gap list keeps all
        /// four gap types. printerSetting itself is read without a null check.
        /// </summary>
        public virtual void LoadSetting(PrinterSetting printerSetting)
        {
            if (printerSetting.MaxPrintWidth.HasValue)
            {
                if (printerSetting.MaxPrintWidth.Value > 0)
                {
                    this.MaxPrintWidth = printerSetting.MaxPrintWidth.Value;
                }
            }
            if (!string.IsNullOrEmpty(printerSetting.Icon))
            {
                if (System.IO.File.Exists(printerSetting.Icon))
                {
                    this.IconPath = printerSetting.Icon;
                }
            }
            // Unlike the other fields, both offsets are always copied, so a setting with no
            // offsets resets them to whatever the setting holds, such as 0.
            OffsetX = printerSetting.OffsetX;
            OffsetY = printerSetting.OffsetY;
            if (printerSetting.PaperGapTypes != null)
            {
                if (printerSetting.PaperGapTypes.Count > 0)
                {
                    this.PaperTypes = printerSetting.PaperGapTypes;
                }
            }

        }

        /// <summary>
        /// 打印间隔时间
        /// </summary>
        public int PrintInterval { get; set; }

        /// <summary>
        /// 标签默认宽度
        /// </summary>
        public double DefaultLabelWidth { get; set; }


        /// <summary>
        /// 标签默认高度
        /// </summary>
        public double DefaultLabelHeight { get; set; }

        /// <summary>
        /// 打印机的实际名称
        /// </summary>
        public string ActualName { get; set; }

        /// <summary>
        /// 显示名称
        /// </summary>
        public string DisplayName
        {
            // The base PrintMode is Driver, so for this class the result is always the bare name.
            // A subclass that reports Usb turns "PT20" into "PT20(USB)".
            get
            {
                if (this.PrintMode == PrintMode.Usb)
                {
                    return Name + "(USB)";
                }
                else
                    return Name;
            }
        }

        /// <summary>
        /// Cache for IconSource, filled on first read.
        /// </summary>
        private Avalonia.Media.Imaging.Bitmap _iconSource;

        /// <summary>
        /// 打印机图标资源
        /// </summary>
        public Avalonia.Media.Imaging.Bitmap IconSource {
            get
            {
                // The cache is tested for null, so if GetIconSource returns null it is called
                // again on the next read instead of caching the failure.
                if (_iconSource == null)
                {
                    _iconSource = GetIconSource();
                }
                return _iconSource;
            }
        }

        /// <summary>
        /// 根据系列类型获取打印机图标资源
        /// </summary>
        /// <returns></returns>
        protected virtual Avalonia.Media.Imaging.Bitmap GetIconSource()
        {
            // Driver-series printers ask PrinterDriverManager for a system icon. Other series load
            // IconPath, which InitializeDefaultProperty and LoadSetting set.
            if (this.SeriesType == PrinterSeriesType.DriverSeries)
            {
                var p = PrinterDriverManager.GetPrinterIcon(this.Name);
                // This fallback is used when GetPrinterIcon returns null, for example when loading
                // its icon threw.
                return p ?? PrinterIconLoader.Load($"{"avares://norlenex.Print/"}{Util.AppResHelper.CombinePathWithAttachAppCode("Images/", "DefaultPrinter.png")}");
            }
            else
                return PrinterIconLoader.Load(IconPath);
        }

        /// <summary>
        /// 是否联机
        /// </summary>
        public virtual bool IsOnline { get; set; }

        /// <summary>
        /// 当前正在使用什么 设备Id
        /// </summary>
        public string CurrentNameID { get; set; }

        /// <summary>
        /// 打印机固件版本号
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// 机器编号
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// 打印机虚拟路径
        /// </summary>
        public string VPath { get; private set; }

        /// <summary>
        /// 打印机图标
        /// </summary>
        public string IconPath { get; set; }

        /// <summary>
        /// 是否支持RFID
        /// </summary>       
        public bool IsRFIDEnabled { get; protected set; }
        /// <summary>
        /// 是否支持彩色
        /// </summary>
        public bool IsMutilColrEnabled { get; protected set; }
        /// <summary>
        /// 是否支持雕刻
        /// </summary>
        public bool IsCarvingEnabled { get; protected set; }

        /// <summary>
        ///  是否支持反黑白
        /// </summary>
        public bool IsReverseWhiteBlackEnabled { get; protected set; }

        /// <summary>
        /// 打印方向
        /// </summary>
        public PrintPosition PrintPosition { get; protected set; }

        /// <summary>
        /// Backing field for State. The setter compares against it so that repeated identical
        /// values raise no event.
        /// </summary>
        private PrinterState _state;

        /// <summary>
        /// 当前打印机状态
        /// </summary>
        public PrinterState State
        {
            get { return _state; }
            set {
                // StateChanged fires only on a real change. ExecutePrintTask sets Printing on the
                // thread that queued the task, but OnPrintTaskCompleted sets Idle on the print
                // worker thread, so handlers can run on either thread.
                if (_state != value)
                {
                    _state = value;
                    if (StateChanged != null)
                    {
                        StateChanged(this, value);
                    }
                }
            }
        }

        /// <summary>
        /// 打印机状态变化事件
        /// </summary>
        public event PrinterStateChangedEventHandler StateChanged;

        /// <summary>
        /// 打印机最大打印宽度
        /// </summary>
        public double MaxPrintWidth { get; set; }

        /// <summary>
        /// 打印机最大打印高度
        /// </summary>
        public double MaxPrintHeight { get; set; }

        /// <summary>
        /// 打印机最小打印宽度
        /// </summary>
        public double MinPrintWidth { get; set; }

        /// <summary>
        /// 标签最大宽度（mm）
        /// </summary>
        public int MaxLabelWidth { get; protected set; }

        /// <summary>
        /// 标签最大高度（mm）
        /// </summary>
        public int MaxLabelHeight { get; protected set; }


        /// <summary>
        /// 标签最小宽度（mm）
        /// </summary>
        public int MinLabelWidth { get; protected set; }

        /// <summary>
        /// 标签最小高度（mm）
        /// </summary>
        public int MinLabelHeight { get; protected set; }
        /// <summary>
        /// 强制打印宽度
        /// </summary>
        public bool IsForcePrintWidth { get; protected set; }

        /// <summary>
        /// 默认打印速度
        /// </summary>
        public int DefaultSpeed { get; protected set; }

        /// <summary>
        /// 最小打印速度
        /// </summary>
        public int MinSpeed { get; protected set; }

        /// <summary>
        /// 最大打印速度
        /// </summary>
        public int MaxSpeed { get; protected set; }

        /// <summary>
        /// 默认打印浓度
        /// </summary>
        public int DefaultDensity { get; protected set; }

        /// <summary>
        /// 最小打印浓度
        /// </summary>
        public int MinDensity { get; protected set; }

        /// <summary>
        /// 最大打印浓度
        /// </summary>
        public int MaxDensity { get; protected set; }

        /// <summary>
        /// 每mm的像素数
        /// </summary>
        public double PixelCountPerMM { get; protected set; }


        /// <summary>
        /// 默认打印左边距
        /// </summary>
        public double DefaultMarginLeft { get; protected set; }

        /// <summary>
        /// 默认打印上边距
        /// </summary>
        public double DefaultMarginTop { get; protected set; }

        /// <summary>
        /// 默认打印背标上边距
        /// </summary>
        public double? DefaultBlackLabelMarginTop { get; protected set; }


        /// <summary>
        /// 默认打印右边距
        /// </summary>
        public double DefaultMarginRight { get; protected set; }

        /// <summary>
        /// 打印任务列表
        /// </summary>
        public List<PrintTask> PrintTaskList { get; protected set; }

        /// <summary>
        /// 当前打印任务
        /// </summary>
        public PrintTask CurrentPrintTask { get; protected set; }

        /// <summary>
        /// 总打印页数
        /// </summary>
        public int TotalPageCount { get; protected set; }

        /// <summary>
        /// 当前打印页数的索引
        /// </summary>
        public int CurrentPageIndex { get; protected set; }

        /// <summary>
        /// 打印角度
        /// </summary>
        public double OutPutAngle { get; protected set; }

        /// <summary>
        /// 打印向右偏移
        /// </summary>
        public double OffsetX { get; protected set; }

        /// <summary>
        /// 打印向下偏移
        /// </summary>
        public double OffsetY { get; protected set; }

        /// <summary>
        /// 初始化默认属性
        /// </summary>
        protected virtual void InitializeDefaultProperty()
        {
            // At 8 pixels per mm, DoPrint sends lp ppi = round(8 × 25.4) = round(203.2) = 203.
            this.PixelCountPerMM = 8;
            this.SeriesType = PrinterSeriesType.DriverSeries;
            this.PrintPosition = PrintPosition.Left;
            // Height has no practical limit by default; width is limited to 5–50.
            MaxPrintHeight = double.MaxValue;
            MaxPrintWidth = 50;
            MinPrintWidth = 5;
            MinLabelWidth = 10;
            MinLabelHeight = 10;
            MaxLabelHeight = 999;
            MaxLabelWidth = 999;
            // Speeds run from 1 to 5 with a default of 3, and densities from 1 to 15 with a
            // default of 6. GetSelectableSpeeds and GetSelectableDensitys build their lists from
            // these bounds.
            MinSpeed = 1;
            MaxSpeed = 5;
            DefaultSpeed = 3;
            MinDensity = 1;
            MaxDensity = 15;
            DefaultDensity = 6;
            PrintInterval = 100;
            // For the DriverSeries type set just above, GetIconSource does not read IconPath. It
            // matters only for subclasses that change SeriesType.
            IconPath = $"{"avares://norlenex.Print/"}Images/norlenex.png";
            // All four gap types are offered by default. LoadSetting replaces the whole list when
            // a setting supplies a non-empty one.
            PaperTypes = new List<PaperGapType>();
            PaperTypes.Add(PaperGapType.None);
            PaperTypes.Add(PaperGapType.Gap);
            PaperTypes.Add(PaperGapType.Black);
            PaperTypes.Add(PaperGapType.Hole);
            this.IsRFIDEnabled = false;
            // RFID is off, with an empty type list, unless a subclass enables it.
            this.RFIDTypes = new System.Collections.Generic.List<RFIDType>();
            IsReverseWhiteBlackEnabled = true;
        }

        /// <summary>
        /// 支持的间隙类型
        /// </summary>
        public List<PaperGapType> PaperTypes { get; protected set; }

        /// <summary>
        /// 支持的RFID类型
        /// </summary>
        public List<RFIDType> RFIDTypes { get; protected set; }

        /// <summary>
        /// 获取可用的打印速度
        /// </summary>
        public virtual List<int> GetSelectableSpeeds()
        {
            // Builds the inclusive range MinSpeed..MaxSpeed. The defaults give [1, 2, 3, 4, 5]. If
            // MinSpeed is greater than MaxSpeed, the list is empty.
            List<int> list = new List<int>();
            for (int i = this.MinSpeed; i <= this.MaxSpeed; i++)
            {
                list.Add(i);
            }
            return list;
        }

        /// <summary>
        /// 获取可用的打印浓度
        /// </summary>
        public virtual List<int> GetSelectableDensitys()
        {
            // Inclusive range MinDensity..MaxDensity. With the defaults this gives 15 entries, 1
            // through 15.
            List<int> list = new List<int>();
            for (int i = this.MinDensity; i <= this.MaxDensity; i++)
            {
                list.Add(i);
            }
            return list;
        }
        /// <summary>
        /// 获取标签种类
        /// </summary>
        private byte GetPaperType(PaperGapType paperGapType)
        {
            // Maps a gap type to a byte code: None 0, Black 1, Gap 2, Hole 3. Any other enum value
            // gets 2, the same code as Gap.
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
                default:
                    return 2;
            }
        }

        /// <summary>
        /// Called first on the worker thread, before WaitForPrinterReady.
        /// </summary>
        protected virtual void OnPrintTaskBegin(PrintTask printTask) { }

        /// <summary>
        /// Called last on the worker thread, after OnPrintTaskCompleted. By then that method may
        /// already have started the thread for the next waiting task.
        /// </summary>
        protected virtual void OnPrintTaskEnd(PrintTask printTask) 
        {

        }

        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="bitmap">要打印的图像</param>
        /// <param name="width">宽度（mm）</param>
        /// <param name="height">高度（mm）</param>
        /// <param name="density">浓度</param>
        /// <param name="speed">速度</param>
        /// <param name="paperGapType">间隙类型</param>
        /// <returns></returns>
        public PrintTask Print(Avalonia.Media.Imaging.Bitmap bitmap, int width, int height, int density, int speed, PaperGapType paperGapType)
        {
            // Builds a single-page item, since no start or end page is set. PrintCount is left as
            // PrintTask sets it; ExecutePrintTask and DoPrint count anything below 1 as one copy.
            PrintItem printItem = new PrintItem();
            printItem.Density = density;
            printItem.Speed = speed;
            printItem.Width = width;
            printItem.Height = height;
            printItem.PagerGapType = paperGapType;
            // The Avalonia bitmap is wrapped in a FastBitmap before being stored on the item.
            printItem.Image = new FastBitmap(bitmap);
            PrintTask printTask = new PrintTask();
            printTask.SelectedPrinter = this;
            printTask.PrintItem = printItem;
            // Queuing may start the task at once, so the returned task can already be in the
            // Printing state.
            this.AddPrintTask(printTask);
            return printTask;
        }


        /// <summary>
        /// 等待打印机准备就绪
        /// </summary>
        /// <param name="timeOut">最大等待时间</param>
        /// <returns></returns>
        public virtual bool WaitForPrinterReady(int timeOut = 60000)
        {
            // The base class is always ready. An override that returns false makes
            // ExecutePrintTask fault the task with GetLastError's value and skip DoPrint.
            return true;
        }




        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="imagePath">图片路径</param>
        /// <param name="width">宽度（mm）</param>
        /// <param name="height">高度（mm）</param>
        /// <param name="density">浓度</param>
        /// <param name="speed">速度</param>
        /// <param name="paperGapType">间隙类型</param>
        /// <returns></returns>
        public PrintTask Print(string imagePath, int width, int height, int density, int speed, PaperGapType paperGapType)
        {
            // The image file is loaded on the calling thread, so a load failure surfaces here,
            // before anything is queued.
            Avalonia.Media.Imaging.Bitmap bitmap = new Avalonia.Media.Imaging.Bitmap(imagePath);
            return this.Print(bitmap, width, height, density, speed, paperGapType);
        }

        /// <summary>
        /// 新建一个打印任务并执行
        /// </summary>
        public PrintTask Print(PrintItem printItem, int printCount)
        {
            // Same construction as CreatePrintTask, except that the task is queued immediately and
            // IsChangePrint is not set.
            PrintTask printTask = new PrintTask();
            printTask.PrintCount = printCount;
            printTask.SelectedPrinter = this;
            printTask.PrintItem = printItem;
            // A page range is used only when both ends are present. With only a start page,
            // CurrentPageNumber keeps its default and ExecutePrintTask prints page 1 only.
            if (printItem.StartPageNumber.HasValue &&
                printItem.EndPageNumber.HasValue)
            {
                printTask.CurrentPageNumber = printItem.StartPageNumber.Value;
            }
            this.AddPrintTask(printTask);
            return printTask;
        }

        /// <summary>
        /// 是否载入图片进行打印
        /// </summary>
        protected virtual bool IsPrintImage
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 获取实际打印项，根据实际打印机的支持重构打印项
        /// </summary>
        public virtual PrintItem GetActualPrintItem(PrintItem printItem)
        {
            // Copies only the fields listed below onto a new item. Direction, page numbers and the
            // image are not copied, so they keep PrintItem's defaults. Density and Speed are
            // copied and then overwritten with the mapped values two lines later.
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
            newPrintItem.Density = GetActualDensity(printItem.Density);
            newPrintItem.Speed = GetActualSpeed(printItem.Speed);

            // A quarter-turn swaps the physical size. For example, a 50 × 30 item rotated 90°
            // becomes 30 × 50, which GetBitmap uses as the paper size while the content keeps its
            // original 50 × 30 before rotation.
            if (printItem.Direction == PrintDirection.Rotate270 ||
                printItem.Direction == PrintDirection.Rotate90)
            {
                newPrintItem.Width = printItem.Height;
                newPrintItem.Height = printItem.Width;
            }

            return newPrintItem;
        }

        /// <summary>
        /// 打印机器出错后，继续执行任务
        /// </summary>
        /// <returns></returns>
        public virtual void ContinueTask(PrintTask printTask)
        {
            // A task that is still current is only unpaused. Any other task is marked Waiting and
            // queued again: it starts at once if no task is running, or is later picked by
            // OnPrintTaskCompleted, which only selects Waiting tasks.
            if (this.CurrentPrintTask == printTask)
            {
                printTask.IsPaused = false;
            }
            else
            {
                printTask.State = PrintTaskState.Waiting;
                this.AddPrintTask(printTask);
            }
        }

        /// <summary>
        /// The lock covers only the list insert. OnNewPrintTask runs outside it and may start the
        /// worker thread.
        /// </summary>
        protected void AddPrintTask(PrintTask printTask)
        {
            lock (_objectForLockTaskList)
            {
                PrintTaskList.Add(printTask);
            }

            OnNewPrintTask(printTask);
        }

        /// <summary>
        /// 增加打印任务
        /// </summary>
        private void OnNewPrintTask(PrintTask printTask)
        {
            // A new task starts only when there is no current task or the current one has reached
            // Canceled, Completed or Fault. The same task being current runs it again. Otherwise
            // the task stays in PrintTaskList until OnPrintTaskCompleted finds it Waiting.
            if (this.CurrentPrintTask == null ||
                this.CurrentPrintTask.State == PrintTaskState.Canceled || this.CurrentPrintTask.State == PrintTaskState.Completed
                || this.CurrentPrintTask.State == PrintTaskState.Fault)
            {
                this.CurrentPrintTask = printTask;
                this.ExecutePrintTask(printTask);
            }
            else if (this.CurrentPrintTask == printTask)//如果正在打印这个任务，继续执行
            {
                this.ExecutePrintTask(printTask);
            }
        }

        /// <summary>
        /// 获取角度
        /// </summary>
        /// <param name="printItem">打印对象</param>
        /// <returns></returns>
        protected double GetAngle(PrintItem printItem)
        {
            // Converts the item's direction to degrees for the RotateTransform in GetBitmap. Any
            // direction other than the three quarter-turns gives 0.
            int angle = 0;
            switch (printItem.Direction)
            {
                case PrintDirection.Rotate90:
                    angle = 90;
                    break;
                case PrintDirection.Rotate180:
                    angle = 180;
                    break;
                case PrintDirection.Rotate270:
                    angle = 270;
                    break;
                default:
                    angle = 0;
                    break;
            }

            return angle;
        }

        /// <summary>
        /// 获取图片左边界
        /// </summary>
        /// <param name="printItem">打印项</param>
        /// <returns></returns>
        protected virtual Avalonia.Thickness GetMargin(PrintItem printItem)
        {
            // The item's offset is measured from the paper edge, and the printer's default margin
            // is subtracted. For example, OffsetX 5 with DefaultMarginLeft 2 gives a left margin
            // of 3. The result can be negative, and the right and bottom margins are always 0.
            double left = printItem.OffsetX - DefaultMarginLeft;
            double top = printItem.OffsetY - DefaultMarginTop;
            return new Avalonia.Thickness(left, top, 0, 0);
        }

        /// <summary>
        /// 创建新的打印任务，并执行
        /// </summary>
        /// <param name="printItem">打印的内容</param>
        /// <param name="printCount">打印份数</param>
        /// <returns></returns>
        public PrintTask CreatePrintTask(PrintItem printItem, int printCount)
        {
            // Builds a task without queuing it; pass the result to Do to run it. With a full page
            // range it also sets IsChangePrint, which the Print(PrintItem, int) overload does not.
            PrintTask printTask = new PrintTask();
            printTask.PrintCount = printCount;
            printTask.SelectedPrinter = this;
            printTask.PrintItem = printItem;
            if (printItem.StartPageNumber.HasValue &&
                printItem.EndPageNumber.HasValue)
            {
                printTask.CurrentPageNumber = printItem.StartPageNumber.Value;
                printTask.IsChangePrint = true;
            }
            return printTask;
        }

        /// <summary>
        /// 执行打印任务
        /// </summary>
        /// <param name="printTask"></param>
        public void Do(PrintTask printTask)
        {
            // Goes through the same queue as the Print overloads, so the task starts now or waits
            // behind the current one.
            AddPrintTask(printTask);
        }

        #endregion

        #region 辅助方法
        /// <summary>
        /// The base uses no border. GetBitmap applies this thickness in black to the white paper
        /// area, so an override can draw a frame.
        /// </summary>
        protected virtual Avalonia.Thickness GetBorderThickness()
        {
            return new Avalonia.Thickness(0);
        }

        /// <summary>
        /// 继续执行打印任务
        /// On Linux each page goes to the CUPS queue of this name as a PNG at the printer's
        /// resolution, its copies in one lp job; lp's refusal throws. Other systems print nothing.
        /// </summary>
        protected virtual PrinterError DoPrint(PrintTask printTask, int startPageNumber, int endPageNumber, int count)
        {
            // Other systems return NoError without printing. The task is then marked Completed.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return PrinterError.NoError;
            }
            int printedCount = 0;
            // Cancellation is checked before each page, so a page already handed to lp is not
            // withdrawn. Pages after it are skipped, and NoError is still returned.
            for (int page = startPageNumber; page <= endPageNumber && printTask.State != PrintTaskState.Canceled; page++)
            {
                string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"norlenex-{Guid.NewGuid()}.png");
                // A page with no image throws. The exception reaches ExecutePrintTask's catch,
                // which faults the task with UnknowError.
                using (var image = printTask.GetBitmap(page) ?? throw new InvalidOperationException($"No image of page {page}"))
                using (var png = new SixLabors.ImageSharp.Image<Rgba32>(image.Width, image.Height))
                {
                    // Each pixel's RGBA channels are copied one by one into an ImageSharp image,
                    // which is then encoded as PNG.
                    for (int y = 0; y < image.Height; y++)
                        for (int x = 0; x < image.Width; x++)
                        {
                            var color = image.GetColor(x, y);
                            png[x, y] = new Rgba32(color.R, color.G, color.B, color.A);
                        }
                    SixLabors.ImageSharp.ImageExtensions.SaveAsPng(png, file);
                }
                try
                {
                    // With ArgumentList each argument reaches lp on its own, so a printer name
                    // containing spaces is not split.
                    var startInfo = new System.Diagnostics.ProcessStartInfo("lp") { RedirectStandardError = true, UseShellExecute = false };
                    // A count of 0 or less becomes a single copy. The ppi option tells CUPS the
                    // bitmap's pixel density, so the page prints at its physical size.
                    foreach (var argument in new[] { "-d", Name, "-n", Math.Max(count, 1).ToString(), "-o", $"ppi={Math.Round(PixelCountPerMM * 25.4)}", file })
                    {
                        startInfo.ArgumentList.Add(argument);
                    }
                    using var process = System.Diagnostics.Process.Start(startInfo);
                    // Standard error is read to the end before WaitForExit, so lp cannot block on
                    // a full pipe while this thread waits for it to exit.
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    // A non-zero exit throws with lp's own message. ExecutePrintTask logs it and
                    // faults the task with UnknowError, and the remaining pages are not sent.
                    if (process.ExitCode != 0)
                    {
                        throw new InvalidOperationException(error.Trim());
                    }
                }
                finally
                {
                    // The temporary PNG is deleted whether lp succeeded or threw.
                    System.IO.File.Delete(file);
                }
                // Progress counts copies, not pages. For pages 3 to 5 with a count of 2, it
                // reports 2, 4 and 6, which matches the TotalPageCount set by ExecutePrintTask.
                printedCount += Math.Max(count, 1);
                printTask.UpdateProgress(printedCount);
            }
            return PrinterError.NoError;
        }

        /// <summary>
        /// 获取打印图片
        /// </summary>
        /// <param name="printTask">打印任务</param>
        /// <param name="printItem">原生打印项</param>
        /// <param name="actualPrintItem">实际打印项</param>
        /// <param name="margin">边边距</param>
        /// <param name="scale">放大倍数</param>
        /// <param name="currrentPageNumber">当前打印的页码</param>
        /// <returns></returns>
        protected Avalonia.Media.Imaging.Bitmap GetBitmap(PrintTask printTask, PrintItem printItem, PrintItem actualPrintItem, Avalonia.Thickness margin, double scale, int currrentPageNumber)
        {
            // The outer border has the actual (rotation-adjusted) size scaled and rounded up. For
            // example, 50 mm at scale 8 gives 400 px, and 50.1 mm gives ceil(400.8) = 401 px.
            Avalonia.Controls.Border printerUIBorder = new Avalonia.Controls.Border();
            printerUIBorder.Width = (int)Math.Ceiling(actualPrintItem.Width * scale);
            printerUIBorder.Height = (int)Math.Ceiling(actualPrintItem.Height * scale);
            Avalonia.Controls.Border backPaperBorder = new Avalonia.Controls.Border();
            backPaperBorder.BorderBrush = Brushes.Black;
            backPaperBorder.BorderThickness = this.GetBorderThickness();
            backPaperBorder.Background = Brushes.White;
            // Margins are in millimetres, like the item sizes, so they are scaled by the same
            // factor as the page.
            Avalonia.Thickness realMargin = new Avalonia.Thickness(margin.Left * scale, margin.Top * scale, margin.Right * scale, margin.Bottom * scale);
            backPaperBorder.Width = printerUIBorder.Width;
            backPaperBorder.Height = printerUIBorder.Height;
            var ui = printTask.GetPrintUI(currrentPageNumber, scale);
            // The content is sized to the original, unrotated item and rotated by the layout
            // transform. After a quarter-turn it fills the swapped actual size of the outer
            // border.
            backPaperBorder.Child = new Avalonia.Controls.LayoutTransformControl()
            {
                Child = ui,
                Width = printItem.Width * scale,
                Height = printItem.Height * scale,
                LayoutTransform = new RotateTransform()
                {
                    Angle = GetAngle(printItem)
                }
            };

            backPaperBorder.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
            backPaperBorder.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top;
            backPaperBorder.Margin = realMargin;
            printerUIBorder.Child = backPaperBorder;
            // These controls are never placed in a window, so they are arranged explicitly at
            // their own size before capture. Without this, ImageUtil.GetImage would render an
            // unlaid-out tree.
            printerUIBorder.Arrange(new Avalonia.Rect(0, 0, printerUIBorder.Width, printerUIBorder.Height));
            printerUIBorder.UpdateLayout();

            var bitmap= norlenex.util.ImageUtil.GetImage(printerUIBorder);
            // The page UI is disposed only after the bitmap has been captured from it.
            if (ui is IDisposable disposable)
            {
                disposable.Dispose();
            }

            return bitmap;
        }

        /// <summary>
        /// Each task gets a new thread. It is background so it does not keep the process alive, and
        /// STA where the system has apartments (Windows; elsewhere setting one threw) so it can
        /// build Avalonia controls. _printTaskThread keeps only the latest thread.
        /// </summary>
        protected virtual void ExecutePrintTask(PrintTask printTask)
        {
            // The task leaves the list before it runs, so OnPrintTaskCompleted cannot pick it
            // again as the next Waiting task.
            lock (_objectForLockTaskList)
            {
                PrintTaskList.Remove(printTask);
            }
            // Both states are set on the calling thread before the worker starts, so a caller of
            // Print sees Printing as soon as the call returns.
            printTask.State = PrintTaskState.Printing;
            this.State = PrinterState.Printing;
            _printTaskThread = new Thread(() =>
            {
                try
                {
                    OnPrintTaskBegin(printTask);
                    var isReady = this.WaitForPrinterReady();
                    // A printer that is not ready faults the task, which is then completed and
                    // ended before returning, so the next waiting task can start.
                    if (!isReady)
                    {
                        printTask.PrinterError = this.GetLastError();
                        printTask.State = PrintTaskState.Fault;
                        this.OnPrintTaskCompleted(printTask);
                        OnPrintTaskEnd(printTask);
                        return;
                    }
                    // Without a complete page range the task prints only page 1.
                    int startPageNumber = 1;
                    int endPageNumber = 1;
                    if (printTask.PrintItem.StartPageNumber.HasValue &&
                        printTask.PrintItem.EndPageNumber.HasValue)
                    {
                        startPageNumber = printTask.PrintItem.StartPageNumber.Value;
                        endPageNumber = printTask.PrintItem.EndPageNumber.Value;
                    }

                    //如果存在分页，
                    int totalCount = Math.Max(printTask.PrintCount, 1) * (endPageNumber - startPageNumber + 1);
                    // Total output is copies × pages. For example, PrintCount 2 over pages 3–5
                    // gives 2 × 3 = 6, and a PrintCount of 0 counts as 1 copy.
                    TotalPageCount = totalCount;
                    // The raw PrintCount is passed on; DoPrint applies its own minimum of one
                    // copy.
                    var printError = this.DoPrint(printTask, startPageNumber, endPageNumber, printTask.PrintCount);
                    // The task is marked Completed unless DoPrint throws or returns an error.
                    if (printError != PrinterError.NoError)
                    {
                        printTask.PrinterError = printError;
                        printTask.State = PrintTaskState.Fault;
                    }
                    else
                    {
                        printTask.State = PrintTaskState.Completed;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including one from DoPrint or from a hook, ends in Fault with
                    // UnknowError. The completion steps below still run.
                    Util.Log.Error($"Error:{ex}");
                    printTask.PrinterError = PrinterError.UnknowError;
                    printTask.State = PrintTaskState.Fault;
                }
                // Completion runs on this worker thread. If a Waiting task exists, its thread is
                // started here, before OnPrintTaskEnd runs for the finished task.
                this.OnPrintTaskCompleted(printTask);
                OnPrintTaskEnd(printTask);
            });
            _printTaskThread.TrySetApartmentState(ApartmentState.STA);
            _printTaskThread.IsBackground = true;
            _printTaskThread.Start();
        }

        #region 错误信息处理
        /// <summary>
        /// 上次发生的错误
        /// </summary>
        public PrinterError? LastError { get; protected set; }

        /// <summary>
        /// 获取打印机的错误
        /// </summary>
        public virtual PrinterError? GetLastError()
        {
            // Nothing in this class assigns LastError, so the base returns null unless a subclass
            // records an error.
            return LastError;
        }

        #endregion
        /// <summary>
        /// 当前打印任务的线程
        /// </summary>
        private System.Threading.Thread _printTaskThread;

        /// <summary>
        /// Guards only reads and writes of PrintTaskList. CurrentPrintTask and State are read and
        /// written outside it.
        /// </summary>
        private object _objectForLockTaskList = new object();

        /// <summary>
        /// 当前打印任务完成后执行
        /// </summary>
        protected virtual void OnPrintTaskCompleted(PrintTask printTask)
        {
            // The current task is cleared only if it is still this task, so completing a task that
            // is not current leaves the current one alone.
            if (this.CurrentPrintTask == printTask)
            {
                this.CurrentPrintTask = null;
            }
            PrintTask task = null;
            // The printer goes Idle before the next task is chosen. When one is found,
            // ExecutePrintTask sets Printing again, so StateChanged fires Idle and then Printing.
            this.State = PrinterState.Idle;
            lock (_objectForLockTaskList)
            {
                // Takes the first Waiting task in list order. Tasks in any other state stay in the
                // list and are never started from here.
                task = this.PrintTaskList.FirstOrDefault(t => t.State == PrintTaskState.Waiting);
            }
            if (task != null)
            {
                this.CurrentPrintTask = task;
                this.ExecutePrintTask(task);
            }
        }

        /// <summary>
        /// 当前打印任务取消的时候执行
        /// </summary>
        protected virtual void OnPrintTaskCancel(PrintTask printTask)
        {

        }

        /// <summary>
        /// 当前打印任务失败的时候执行
        /// </summary>
        protected virtual void OnPrintTaskFault(PrintTask printTask)
        {

        }


        #endregion

        /// <summary>
        /// 获取打印机详细信息
        /// </summary>
        /// <returns></returns>
        public PrinterDetail GetDetail()
        {
            // Always returns null here; callers must handle a null detail.
            return null;
        }

        /// <summary>
        /// 暂停打印
        /// </summary>
        public virtual void Pause()
        {

        }

        /// <summary>
        /// 打印机默认打印边距
        /// </summary>
        public double DefaultMargin { get; protected set; }

        /// <summary>
        /// 打印机打印分辨率
        /// </summary>
        public virtual double DPI { get; set; }

        public TubePrinterSeries TubePrinterSeries { get; set; }

        /// <summary>
        /// 半切最大深度
        /// </summary>
        public int MaxHalfCutDepth { get; set; }
        /// <summary>
        /// 半切最小深度
        /// </summary>
        public int MinHalfCutDepth { get; set; }
        /// <summary>
        /// 默认半切深度
        /// </summary>
        public int DefaultHalfCutDepth { get; set; }
        /// <summary>
        /// USB设备唯一标识/序列号
        /// </summary>
        public string DeviceId { get; set; }
    }
}
