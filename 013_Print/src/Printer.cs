/*
 * Defines the shared behaviour of a printer: capability limits and defaults, conversion of a
 * PrintItem into printer-ready image geometry, and a task queue served by a background print
 * thread. Callers enqueue through Print, Do or ContinueTask. AddPrintTask puts the task on
 * PrintTaskList, and OnNewPrintTask makes it current and, when CanExecutePrintTask allows, calls
 * OnPrintTaskBegin and ExecutePrintTask. The print thread walks pages and copies and sends the
 * bytes from GetPrintDataList through the abstract Send. OnPrintTaskCompleted then disposes the
 * image, sets the printer idle and starts the next waiting task. Subclasses supply Send and the
 * data builders and adjust limits in InitializeDefaultProperty.
 */
using Carving;
using Common.Apps;
using Print.Carving;
using Print.Printers.Categorys;
using Print.Series;
using Print.TubeMarking;
using Norlenex.WebApi;
using Norlenex.WebApi.Model;
using RFID;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Utils;

namespace Print
{
    public abstract class Printer : IPrinter
    {
        private string _name;

        /// <summary>
        /// Cache for IconSource, filled on first read only.
        /// </summary>
        private ImageSource _iconSource;

        private PrinterState _state;

        protected Thread _messageLoopThread;

        protected Thread _printTaskThread;

        /// <summary>
        /// Replaced with a new source before each task runs from OnNewPrintTask. StopMessageLoop
        /// cancels it, which also ends the message loop's while condition.
        /// </summary>
        public CancellationTokenSource cts = new CancellationTokenSource();

        /// <summary>
        /// Backing field for LastError, whose setter also faults the current task.
        /// </summary>
        private PrinterError? lastError;

        /// <summary>
        /// 直接通过虚拟串口、USB、以太网发送数据
        /// </summary>
        /// <param name="data"></param>
        protected abstract PrinterError Send(byte[] data);

        /// <summary>
        /// DPI is set to 203 before InitializeDefaultProperty runs. An override of that method runs
        /// before the derived constructor body, so it cannot rely on anything that body assigns.
        /// </summary>
        public Printer(string vPath)
        {
            VPath = vPath;
            PrintTaskList = new List<PrintTask>();
            DPI = 203;
            InitializeDefaultProperty();
        }

        /// <summary>
        /// 只有自有品牌的打印机才有用
        /// </summary>
        public virtual bool IsNorlenexPrinter
        {
            get { return true; }
        }

        /// <summary>
        /// 打印模式
        /// </summary>
        public virtual PrintMode PrintMode
        {
            get { return PrintMode.Usb; }
        }

        #region 打印机配置文件加载
        /// <summary>
        /// Fallback returned by Name when no name has been assigned.
        /// </summary>
        public string DefaultName
        { get; set; }

        /// <summary>
        /// 在多型号打印机时是否启用默认名称策略
        /// </summary>
        public bool EnabledDefaultName
        { get; protected set; }

        public string Name
        {
            get
            {
                // A null or empty stored name falls back to DefaultName, so assigning null or
                // empty restores the fallback.
                if (string.IsNullOrEmpty(_name))
                    return DefaultName;
                return _name;
            }
            set { _name = value; }
        }

        /// <summary>
        /// 打印机显示名称
        /// </summary>
        public virtual string DisplayName
        {
            get
            {
                // With the base PrintMode of Usb and the default name, the result is PT-xxDC(USB).
                if (this.PrintMode == PrintMode.Usb)
                {
                    return Name + "(USB)";
                }
                return Name;
            }
        }

   public ImageSource IconSource
        {
            get
            {
                // Built by GetIconSource on first access and then cached, so later changes to
                // IconPath do not affect an icon already read.
                if (_iconSource == null)
                {
                    _iconSource = GetIconSource();
                }
                return _iconSource;
            }
        }

        protected virtual ImageSource GetIconSource()
        {
            // IconPath may be the default pack URI or a file path from LoadSetting, which is why
            // the kind is RelativeOrAbsolute.
            return new BitmapImage(new Uri(IconPath, UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// 返回打印机实际的速度值
        /// </summary>
        /// <param name="speed"></param>
        /// <returns></returns>
        public virtual int GetActualSpeed(int speed)
        {
            // The base mapping is identity. Overrides translate the selected speed step into the
            // device value used by GetActualPrintItem.
            return speed;
        }

        /// <summary>
        /// 返回打印机实际的浓度值
        /// </summary>
        /// <param name="density"></param>
        /// <returns></returns>
        public virtual int GetActualDensity(int density)
        {
            return density;
        }
        #endregion

        public virtual PrinterDetail GetDetail()
        {
            // The base has no detail to give and returns null.
            return null;
        }

        public PrinterSeriesType? SeriesType { get; protected set; }

        public double DefaultLabelWidth
        { get; set; }

        public double DefaultLabelHeight
        { get; set; }

        public string ActualName
        { get; set; }

        public virtual bool IsOnline
        { get; set; }

        /// <summary>
        /// 打印机当前的名称ID
        /// </summary>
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

        public string VPath
        {
            get;
            private set;
        }

        /// <summary>
        /// 打印机USB端口标识符
        /// </summary>
        public string DeviceId
        {
            get;
            set;
        }

        /// <summary>
        /// 打印机图标路径
        /// </summary>
        public string IconPath
        {
            get;
            set;
        }

        /// <summary>
        /// 是否支持RFID功能
        /// </summary>
        public bool IsRFIDEnabled
        {
            get;
            protected set;
        }

        /// <summary>
        /// 是否支持打印套多色功能
        /// </summary>
        public bool IsMutilColrEnabled
        {
            get;
            protected set;
        }

        /// <summary>
        /// 是否带有雕刻功能
        /// </summary>
        public bool IsCarvingEnabled
        {
            get;
            protected set;
        }

        /// <summary>
        /// 是否支持反黑白
        /// </summary>
        public bool IsReverseWhiteBlackEnabled
        {
            get;
            protected set;
        }

        /// <summary>
        /// 打印位置
        /// </summary>
        public PrintPosition PrintPosition
        {
            get;
            protected set;
        }

        public PrinterState State
        {
            get
            {
                return _state;
            }
            set
            {
                // StateChanged is raised only on a real change and runs synchronously on the
                // setting thread. OnPrintTaskCompleted sets Idle from the print thread, so
                // handlers may run there.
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
        /// 打印机状态更改
        /// </summary>
        public event PrinterStateChangedEventHandler StateChanged;

        /// <summary>
        /// 使用的打印命令类型
        /// </summary>
        public PrintCmdMode PrintCmdMode
        {
            get;
            protected set;
        }

        public virtual double MaxPrintWidth
        { set; get; }

        public double MaxPrintHeight
        { set; get; }

        public double MinPrintWidth
        { set; get; }

        public int MaxLabelWidth
        { protected set; get; }

        public int MaxLabelHeight
        { protected set; get; }

        public int MinLabelWidth
        { protected set; get; }

        public int MinLabelHeight
        { protected set; get; }

        /// <summary>
        /// 是否强制使用打印机最大打印宽度
        /// </summary>
        public bool IsForcePrintWidth
        {
            get;
            protected set;
        }

        public int DefaultSpeed
        {
            get;
            protected set;
        }

        public int MinSpeed
        {
            get;
            protected set;
        }

        public int MaxSpeed
        {
            get;
            protected set;
        }

        public int DefaultDensity
        { get; protected set; }

        public int MinDensity
        { get; set; }

        public int MaxDensity
        {
            get;
            set;
        }

        /// <summary>
        /// 每毫米所占像素个数
        /// </summary>
        public virtual double PixelCountPerMM
        {
            // Scale from millimetres to dots. The default of 8 matches 203 DPI, since 203 / 25.4
            // is about 8.
            get;
            protected set;
        }

        public double DefaultMarginLeft
        { get; protected set; }

        public double DefaultMarginTop
        { get; protected set; }

        /// <summary>
        /// When set, this replaces DefaultMarginTop for black-mark media in CutNoPrintArea.
        /// </summary>
        public double? DefaultBlackLabelMarginTop
        { get; protected set; }

        /// <summary>
        /// Printer-wide calibration in millimetres, set by LoadSetting and added in CutNoPrintArea
        /// on top of the item's own offset.
        /// </summary>
        public double OffsetX
        {
            get; protected set;
        }

        public double OffsetY
        { get; protected set; }

        public double DefaultMarginRight
        { get; protected set; }

        public List<PrintTask> PrintTaskList
        { get; protected set; }

        public PrintTask CurrentPrintTask
        {
            get;
            protected set;
        }

        /// <summary>
        /// Set by the print thread to copies times pages for the running task.
        /// </summary>
        public int TotalPageCount
        {
            get;
            protected set;
        }

        /// <summary>
        /// Count of copies already finished across the whole task, set just before each copy is
        /// sent.
        /// </summary>
        public int CurrentPageIndex
        { get; protected set; }

        public virtual void LoadSetting(PrinterSetting printerSetting)
        {
            // Values are overridden only when present: MaxPrintWidth when above zero, the icon
            // when the file exists, and paper types when the list is non-empty. The offsets are
            // always copied.
            if (printerSetting.MaxPrintWidth.HasValue && printerSetting.MaxPrintWidth.Value > 0)
            {
                MaxPrintWidth = printerSetting.MaxPrintWidth.Value;
            }
            if (!string.IsNullOrEmpty(printerSetting.Icon) && File.Exists(printerSetting.Icon))
            {
                IconPath = printerSetting.Icon;
            }
            OffsetX = printerSetting.OffsetX;
            OffsetY = printerSetting.OffsetY;
            if (printerSetting.PaperGapTypes != null && printerSetting.PaperGapTypes.Count > 0)
            {
                PaperTypes = printerSetting.PaperGapTypes;
            }
        }

        /// <summary>
        /// 输出角度
        /// </summary>
        public double OutPutAngle { get; protected set; }

        /// <summary>
        /// Pause in milliseconds after each copy, before waiting for the printer to be ready again.
        /// </summary>
        public int PrintTimeSpan
        {
            get;
            protected set;
        }


        public int ReadTimeSpan
        { get; protected set; }

        protected virtual void InitializeDefaultProperty()
        {
       
            // Defaults describe a 50 mm head: 50 × 8 gives 400 dots. Speed runs 1 to 5 with
            // default 3, and density runs 1 to 15 with default 6.
            PixelCountPerMM = 8;
            PrintTimeSpan = 100;
            ReadTimeSpan = 100;
            PrintCmdMode = PrintCmdMode.ESC;
            PrintPosition = PrintPosition.Left;
            MaxPrintHeight = double.MaxValue; //没有限制
            MaxPrintWidth = 50;
            MinPrintWidth = 5;
            MinLabelWidth = 10;
            MinLabelHeight = 10;
            MaxLabelHeight = 999;
            MaxLabelWidth = 999;
            MinSpeed = 1;
            MaxSpeed = 5;
            DefaultSpeed = 3;
            MinDensity = 1;
            MaxDensity = 15;
            DefaultDensity = 6;
            IconPath = string.Format("pack://application:,,,/Print;component/{0}", AppResHelper.CombinePathWithAttachAppCode("Images/", "T3200.png", "App", true));
            DefaultName = "PT-xxDC";
            // All four media types are allowed unless LoadSetting supplies a non-empty list.
            PaperTypes = new List<PaperGapType>();
            PaperTypes.Add(PaperGapType.None);
            PaperTypes.Add(PaperGapType.Gap);
            PaperTypes.Add(PaperGapType.Black);
            PaperTypes.Add(PaperGapType.Hole);
            IsRFIDEnabled = false;
            RFIDTypes = new List<RFIDType>();
            IsReverseWhiteBlackEnabled = true;
        }

        /// <summary>
        /// 该打印机支持的介质类型
        /// </summary>
        public List<PaperGapType> PaperTypes
        { get; protected set; }

        /// <summary>
        /// 打印机支持的RFID类型
        /// </summary>
        public List<RFIDType> RFIDTypes
        {
            get;
            protected set;
        }

        /// <summary>
        /// 获取打印机可以选择的速度列表
        /// </summary>
        /// <returns></returns>
        public virtual List<int> GetSelectableSpeeds()
        {
            // The range is inclusive, so the defaults give 1, 2, 3, 4, 5. The list is empty if
            // MinSpeed exceeds MaxSpeed.
            List<int> speeds = new List<int>();
            for (int i = MinSpeed; i <= MaxSpeed; ++i)
            {
                speeds.Add(i);
            }
            return speeds;
        }

        /// <summary>
        /// 获取打印机可以选择的浓度列表
        /// </summary>
        /// <returns></returns>
        public virtual List<int> GetSelectableDensitys()
        {
            // The defaults yield the fifteen values 1 to 15.
            List<int> densitys = new List<int>();
            for (int i = MinDensity; i <= MaxDensity; ++i)
            {
                densitys.Add(i);
            }
            return densitys;
        }

        private byte GetPaperType(PaperGapType paperGapType)
        {
            // Device code for the media: None 0, Black 1, Gap 2, Hole 3. Any other value falls
            // back to the gap code 2.
            switch (paperGapType)
            {
                case PaperGapType.None: return (byte)0;
                case PaperGapType.Black: return (byte)1;
                case PaperGapType.Gap: return (byte)2;
                case PaperGapType.Hole: return (byte)3;
                default: return (byte)2;
            }
        }

        protected virtual void OnPrintTaskBegin(PrintTask printTask)
        {
            // Pushes media, density and speed to the device in that order before the print thread
            // starts, then calls the DoSomething hook. These are the item's raw values, not the
            // GetActual results.
            SetPaperType(printTask.PrintItem.PagerGapType);
            SetPrintDensity(printTask.PrintItem.Density);
            SetPrintSpeed(printTask.PrintItem.Speed);
            DoSomething(printTask);
        }

        protected virtual void DoSomething(PrintTask printTask)
        {
        }

        public virtual byte[] GetPrintData(PrintItem printItem)
        {
            // The base builds no data and returns null. Printing subclasses override this method
            // or one of the list variants.
            return null;
        }

        public virtual byte[] GetPrintDataWithCopy(PrintItem printItem, int copy)
        {
            return null;
        }

        public virtual List<byte[]> GetPrintDataList(PrintItem printItem)
        {
            // Wraps the single-buffer result so Send(List) can also serve devices that need
            // several packages.
            return new List<byte[]>() { GetPrintData(printItem) };
        }

        public virtual List<byte[]> GetPrintDataListWithCopy(PrintItem printItem, int copy)
        { return new List<byte[]>() { GetPrintDataWithCopy(printItem, copy) }; }

        public virtual byte[] GetPrintDataWithoutListCopy(PrintItem printItem, int copy)
        { return GetPrintDataWithCopy(printItem, copy); }

        protected virtual PrinterError Send(List<byte[]> packages)
        {
            // Packages are sent in order, and sending stops at the first error, which is returned
            // without sending the rest. An empty list yields NoError.
            foreach (byte[] bytes in packages)
            {
                PrinterError printerError = Send(bytes);
                if (printerError != PrinterError.NoError)
                {
                    return printerError;
                }
            }
            return PrinterError.NoError;
        }

        /// <summary>
        /// 执行打印任务
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="density"></param>
        /// <param name="speed"></param>
        /// <param name="paperGapType"></param>
        public PrintTask Print(System.Drawing.Bitmap bitmap, int width, int height, int density, int speed, PaperGapType paperGapType)
        {
            // Builds a minimal item with no page range, wraps the bitmap in FastBitmap and queues
            // it. OnPrintTaskCompleted disposes that wrapper when the task ends.
            PrintItem printItem = new PrintItem();
            printItem.Density = density;
            printItem.Speed = speed;
            printItem.Width = width;
            printItem.Height = height;
            printItem.PagerGapType = paperGapType;

            FastBitmap fastBitmap = new FastBitmap(bitmap);
            printItem.Image = fastBitmap;
            PrintTask task = new PrintTask();
            task.SelectedPrinter = this;
            task.PrintItem = printItem;

            AddPrintTask(task);
            return task;
        }

        public virtual bool WaitForPrinterReady(int timeOut = 60000)
        {
            // The base only pauses 300 ms and reports ready without using timeOut. A false return
            // faults the task with GetLastError.
            Thread.Sleep(300);
            return true;
        }

        /// <summary>
        /// 执行打印任务
        /// </summary>
        public PrintTask Print(string imagePath, int width, int height, int density, int speed, PaperGapType paperGapType)
        {
            // Loads the file into a Bitmap and forwards it to the bitmap overload.
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(imagePath);
            return Print(bitmap, width, height, density, speed, paperGapType);
        }

        /// <summary>
        /// 设置打印机介质类型
        /// </summary>
        /// <param name="paperType"></param>
        public virtual void SetPaperType(PaperGapType paperType)
        {
        }

        /// <summary>
        /// 设置打印机打印速度
        /// </summary>
        /// <param name="speed"></param>
        public virtual void SetPrintSpeed(int speed)
        {
        }

        /// <summary>
        /// 设置打印浓度
        /// </summary>
        /// <param name="density"></param>
        public virtual void SetPrintDensity(int density)
        {
        }

        /// <summary>
        /// 将打印选项转换成针对该打印机的实际值
        /// </summary>
        public virtual PrintItem GetActualPrintItem(PrintItem printItem)
        {
            // Builds a new item instead of changing the caller's. Only colour, carving, density,
            // speed, media, size and offsets are copied, so Direction, RFID and page range stay at
            // their defaults on the result.
            PrintItem actualPrintItem = new PrintItem();
            actualPrintItem.ColorInfos = printItem.ColorInfos;
            actualPrintItem.CarvingInfo = printItem.CarvingInfo;

            actualPrintItem.Density = printItem.Density;
            actualPrintItem.Speed = printItem.Speed;
            actualPrintItem.PagerGapType = printItem.PagerGapType;
            
            actualPrintItem.Width = printItem.Width;
            actualPrintItem.OffsetX = printItem.OffsetX;
            actualPrintItem.OffsetY = printItem.OffsetY;
            actualPrintItem.Height = printItem.Height;

            //根据打印机特征计算实际浓度和速度
            actualPrintItem.Density = GetActualDensity(printItem.Density);
            actualPrintItem.Speed = GetActualSpeed(printItem.Speed);

            //将打印选项转换为实际值 end
            TransformImage transformImage
                = new TransformImage(printItem.Image);
            // Wraps the source image; its direction, offset and size are set below and then
            // trimmed by CutNoPrintArea.
            actualPrintItem.Image = transformImage;
            //进到这里的width和height是基于打印头的实际值，而不是设计选项中的width和height
            switch (printItem.Direction)
            {
                // Quarter turns swap width and height so the sizes follow the head's axes, for
                // example a 30 × 50 mm label at 90 degrees becomes 50 wide and 30 high. The
                // direction passes to ImageDirection through its numeric value.
                case PrintDirection.Rotate90:
                case PrintDirection.Rotate270:
                    actualPrintItem.Width = printItem.Height;
                    actualPrintItem.Height = printItem.Width;
                    transformImage.Direction = (ImageDirection)printItem.Direction.GetHashCode();
                    break;

                case PrintDirection.Rotate180:
                    transformImage.Direction = ImageDirection.Rotate180;
                    break;
            }
            //计算偏移量 
            double leftOffset = 0;
            // A right-aligned head needs blank dots on the left. With MaxPrintWidth 50, width 30
            // and 8 dots per mm, the pad is ceil(20 × 8) = 160 dots. Labels at or above the head
            // width get no pad.
            if (PrintPosition == PrintPosition.Right)
            {
                if (actualPrintItem.Width < MaxPrintWidth)
                {
                    leftOffset = Math.Ceiling((MaxPrintWidth - actualPrintItem.Width) * PixelCountPerMM);
                }
            }
            // Offsets are added into the size so the image area covers them. With a 160-dot pad,
            // OffsetX 2 mm and width 30 mm, offsetX = 160 + 16 = 176 and width = 176 + 240 = 416
            // dots.
            int offsetX = (int)(leftOffset + actualPrintItem.OffsetX * PixelCountPerMM);
            int offsetY = (int)Math.Ceiling(actualPrintItem.OffsetY * PixelCountPerMM);
            int width = offsetX + (int)Math.Ceiling(actualPrintItem.Width * PixelCountPerMM);
            int height = offsetY + (int)Math.Ceiling(actualPrintItem.Height * PixelCountPerMM);

            transformImage.OffsetX = offsetX;
            transformImage.OffsetY = offsetY;
            transformImage.Width = width;
            transformImage.Height = height;

            // Passes actualPrintItem.Width, which is already swapped for rotated labels.
            actualPrintItem.Image = CutNoPrintArea(transformImage, printItem.PagerGapType, actualPrintItem.Width);

            return actualPrintItem;
        }

        protected virtual TransformImage CutNoPrintArea(TransformImage image, PaperGapType paperGapType, double actualWidth)
        {
            // Margins are negative dot counts that both shrink the image size and shift its
            // offset. For example, DefaultMarginLeft 2 mm gives marginLeft −16, so 16 dots leave
            // the width and OffsetX drops by 16.
            double marginLeft = -DefaultMarginLeft * PixelCountPerMM;
            double marginRight = -DefaultMarginRight * PixelCountPerMM;
            double marginTop = 0;
            // Continuous media has no top margin. Gap, black-mark and hole media use
            // DefaultMarginTop, and black-mark media uses DefaultBlackLabelMarginTop instead when
            // it is set.
            if (paperGapType != PaperGapType.None)
            {
                marginTop = -DefaultMarginTop * PixelCountPerMM;
            }
            if (paperGapType == PaperGapType.Black && DefaultBlackLabelMarginTop.HasValue)
            {
                marginTop = -DefaultBlackLabelMarginTop.Value * PixelCountPerMM;
            }
            // On gap media wider than 50 mm (400 dots at 8 per mm), one millimetre is given back
            // on the print-position side. On continuous media one more millimetre is cut there
            // instead. Center position gets neither change.
            if (paperGapType == PaperGapType.Gap)
            {
                //这时候标签一定大于50mm
                if (image.Width > 50 * PixelCountPerMM)
                {
                    if (PrintPosition == PrintPosition.Left)
                    {
                        marginLeft += (int)(1 * PixelCountPerMM);
                    }
                    else if (PrintPosition == PrintPosition.Right)
                    {
                        marginRight += (int)(1 * PixelCountPerMM);
                    }
                }
            }
            else if (paperGapType == PaperGapType.None)
            {
                if (PrintPosition == PrintPosition.Left)
                {
                    marginLeft -= (int)(1 * PixelCountPerMM);
                }
                else if (PrintPosition == PrintPosition.Right)
                {
                    marginRight -= (int)(1 * PixelCountPerMM);
                }
            }
            // Width loses both side margins, while height only loses the top margin.
            double width = image.Width + +marginLeft + marginRight;
            double height = image.Height + marginTop;

            // A centred head clamps to the head width and splits the overflow. For example, width
            // 480 with a 400-dot head becomes 400, and marginLeft drops by 40 so the excess is
            // taken evenly from both sides.
            if (PrintPosition == PrintPosition.Center)
            {
                double maxWidth = this.PixelCountPerMM * this.MaxPrintWidth;

                if (width > maxWidth)
                {
                    //因为实际标签宽度已经转换为打印宽度，所以如果大于最长打印宽度时，是不准确的。
                    // 如果width大于最长打印宽度时
                    // 得到打印的标签宽度应该以最长打印宽度为准
                    // 剩余的部分应该对称分布在左右两边
                    double oldWidth = width;
                    width = maxWidth;
                    marginLeft -= (oldWidth - maxWidth) / 2;
                }
            }

            // The printer's calibration offsets in millimetres are added after the margin logic,
            // so they shift the image without changing its size.
            int cutMarginLeft = (int)(this.OffsetX * this.PixelCountPerMM + marginLeft);
            int cutMarginTop = (int)(this.OffsetY * this.PixelCountPerMM + marginTop);
            image.OffsetX = image.OffsetX + cutMarginLeft;
            image.OffsetY = image.OffsetY + cutMarginTop;

            // This model replaces the computed width and overwrites OffsetX with minus half the
            // trimmed amount. image.Width still holds the width before cutting here. With
            // actualWidth 60 on continuous media, (60 − 46) × 8 = 112 dots are removed and OffsetX
            // becomes −56; below 50 mm a fixed 4 mm (32 dots) is removed. On other media, only
            // labels of 50 mm or more are trimmed, by (actualWidth − 48) mm.
            if (this is Print.Printers.PT20Pro)
            {
                //对于PT-20Pro。
                if (paperGapType == PaperGapType.None)
                {
                    if (actualWidth >= 50)
                    {
                        width = (image.Width -
                           Convert.ToInt32((actualWidth - 46) * PixelCountPerMM));
                        image.OffsetX = (0 - Convert.ToInt32((actualWidth - 46) * PixelCountPerMM)) / 2;
                    }
                    else
                    {
                        width = image.Width -
                            4 * PixelCountPerMM;
                        image.OffsetX = (0 - Convert.ToInt32(4 * PixelCountPerMM)) / 2;
                    }
                }
                else
                {
                    if (actualWidth >= 50)
                    {
                        width = (image.Width -
                            Convert.ToInt32((actualWidth - 48) * PixelCountPerMM));
                        image.OffsetX = (0 - Convert.ToInt32((actualWidth - 48) * PixelCountPerMM)) / 2;
                    }
                }
            }

            // Sizes are rounded up to whole dots.
            image.Width = (int)Math.Ceiling(width);
            image.Height = (int)Math.Ceiling(height);

            return image;
        }

        public virtual void ContinueTask(PrintTask printTask)
        {
            // A paused current task resumes in place by setting Printing and clearing IsPaused,
            // without queuing it again.
            if (CurrentPrintTask == printTask && CurrentPrintTask.IsPaused)
            {
                printTask.State = PrintTaskState.Printing;
                printTask.IsPaused = false;
            }
            else
            {
                //不是当前任务(或当前任务不是暂停状态)--重新打印
                printTask.PrinterError = PrinterError.NoError;//需要重置
                printTask.IsPaused = false;
                printTask.State = PrintTaskState.Waiting;
                AddPrintTask(printTask);
            }
        }

        /// <summary>
        /// 返回调整图片之后的图片
        /// </summary>
        /// <returns></returns>
        protected virtual IImage GetActualPrintBitmap(PrintItem printItem)
        {
            // Runs the whole conversion and keeps only the resulting image.
            printItem = GetActualPrintItem(printItem);
            return printItem.Image;
        }

        /// <summary>
        /// 执行打印任务
        /// </summary>
        public PrintTask Print(PrintItem printItem, int printCount)
        {
            // Queues immediately. The first page is StartPageNumber only when both page bounds are
            // set.
            PrintTask task = new PrintTask();
            task.PrintCount = printCount;
            task.SelectedPrinter = this;
            task.PrintItem = printItem;
            if (printItem.StartPageNumber != null && printItem.EndPageNumber != null)
            {
                task.CurrentPageNumber = printItem.StartPageNumber.Value;
            }
            AddPrintTask(task);
            return task;
        }

        public virtual PrintTask CreatePrintTask(PrintItem printItem, int printCount)
        {
            // Builds the task but does not queue it; Do queues it. IsChangePrint is true only when
            // the range spans more than one page, so pages 3 to 3 give false.
            PrintTask task = new PrintTask();
            task.PrintCount = printCount;
            task.SelectedPrinter = this;
            task.PrintItem = printItem;
            task.IsHeightGreatEqualThan70 = printItem.Height >= 70;
            if (printItem.StartPageNumber != null && printItem.EndPageNumber != null)
            {
                task.IsChangePrint = printItem.StartPageNumber.Value != printItem.EndPageNumber.Value;
                task.CurrentPageNumber = printItem.StartPageNumber.Value;
            }
            return task;
        }

        public void Do(PrintTask printTask)
        {
            // Queues only if CheckedPrinterStatus allows; otherwise the task is dropped without
            // notice.
            if (CheckedPrinterStatus())
            {
                AddPrintTask(printTask);
            }
        }

        //加锁
        protected object _objectForLockTaskList = new object();

        protected void AddPrintTask(PrintTask printTask)
        {
            // Removing first keeps a task in the list at most once and moves a re-queued task to
            // the end.
            lock (_objectForLockTaskList)
            {
                PrintTaskList.Remove(printTask);
                PrintTaskList.Add(printTask);
            }
            OnNewPrintTask(printTask);
        }

        private void OnNewPrintTask(PrintTask printTask)
        {
            // The new task becomes current only when there is none, or the current one has
            // completed, been cancelled or faulted.
            if (CurrentPrintTask == null || CurrentPrintTask.State == PrintTaskState.Canceled || CurrentPrintTask.State == PrintTaskState.Completed
                || CurrentPrintTask.State == PrintTaskState.Fault)
            {
                CurrentPrintTask = printTask;
            }

            bool canExecute;
            // The base allows every task. An override can leave the task in PrintTaskList, where
            // OnPrintTaskCompleted later picks the first Waiting entry.
            CanExecutePrintTask(printTask, out canExecute);
            if (canExecute)
            {
                OnPrintTaskBegin(printTask);

                // USBPrinter subclasses get OnPrinterDeviceListenStart before the print thread
                // starts.
                if (this is USBPrinter)
                {
                    (this as USBPrinter).OnPrinterDeviceListenStart();
                }

                // A fresh token source is created for each task because a cancelled source cannot
                // be reset.
                cts = new CancellationTokenSource();

                ExecutePrintTask(printTask);
            }
        }

        protected virtual void CanExecutePrintTask(PrintTask printTask, out bool canExecute)
        {
            canExecute = true;
        }

        private bool _isMessageLoopRunning = false;

        private void StartMessageLoop()
        {
            // Calls ProcessMessageLoop until StopMessageLoop clears the flag or cancels cts. When
            // the out flag is true the loop sleeps 500 ms, and the base ProcessMessageLoop sets it
            // true, so without an override the loop runs once per 500 ms.
            _messageLoopThread = new Thread(() =>
            {
                bool isSendError;
                while (_isMessageLoopRunning && !cts.Token.IsCancellationRequested)
                {
                    ProcessMessageLoop(out isSendError);
                    if (isSendError)
                    {
                        Thread.Sleep(500);
                    }
                }
            });
            _messageLoopThread.IsBackground = true;
            // The flag is set before Start so the loop condition holds on its first check.
            _isMessageLoopRunning = true;
            _messageLoopThread.Start();
        }

        protected virtual void ProcessMessageLoop(out bool isSuccess)
        {
            isSuccess = true;
        }

        protected void StopMessageLoop()
        {
            // Clears the flag, cancels cts, then waits for the loop thread to exit. The Join sits
            // in finally so the thread is still awaited if Cancel throws from a registered
            // callback.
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

        protected virtual PrinterError Print(PrintItem printItem)
        {
            // Sends one copy: builds the item's packages, then sends them in order.
            var sendPackages = GetPrintDataList(printItem);
            return Send(sendPackages);
        }

        protected PrinterError PrintWithCopy(PrintItem printItem, int copy)
        {
            // Same as Print, but passes a copy count to the data builder.
            var sendPackages = GetPrintDataListWithCopy(printItem, copy);
            return Send(sendPackages);
        }

        protected byte[] GetPrintDataCopy(PrintItem printItem, int copy)
        {
            var sendPackages = GetPrintDataWithoutListCopy(printItem, copy);
            return sendPackages;
        }


        protected virtual void ExecutePrintTask(PrintTask printTask)
        {
            // Marks the task and the printer as printing on the caller's thread, then runs the
            // page and copy loops on a background thread. Each early return inside calls
            // OnPrintTaskCompleted itself, and the normal and exception paths reach the call after
            // the catch.
            PrintTaskList.Remove(printTask);
            printTask.State = PrintTaskState.Printing;
            State = PrinterState.Printing;
            _printTaskThread = new Thread(() =>
            {
                try
                {
                    // Starts from copies already done so progress carries on after a resume.
                    int finishCount = printTask.PrintedCount;
                    Initalize(1);
                    if (!WaitForPrinterReady(60000))
                    {
                        printTask.PrinterError = GetLastError();
                        printTask.State = PrintTaskState.Fault;
                        OnPrintTaskCompleted(printTask);
                        return;
                    }
                    // Without a full page range, both bounds are 1.
                    int startPageNumber = 1;
                    int endPageNumber = 1;
                    if (printTask.PrintItem.StartPageNumber.HasValue && printTask.PrintItem.EndPageNumber.HasValue)
                    {
                        startPageNumber = printTask.PrintItem.StartPageNumber.Value;
                        endPageNumber = printTask.PrintItem.EndPageNumber.Value;

                        // Counts copies finished before a resume. With 3 copies per page, start
                        // page 2, current page 4 and 1 copy done, the result is 3 × 2 + 1 = 7.
                        finishCount = printTask.PrintCount * (printTask.CurrentPageNumber - startPageNumber) + printTask.PrintedCount;
                    }
                    // A PrintCount of 0 still counts as one per page in the total. Pages 2 to 5
                    // with 3 copies give 3 × 4 = 12.
                    int totalPageCount = Math.Max(printTask.PrintCount, 1) * (endPageNumber - startPageNumber + 1);
                    TotalPageCount = totalPageCount;
                    
                    for (int i = printTask.CurrentPageNumber; i <= endPageNumber; ++i)
                    {
                        //修改当前页序号
                        printTask.CurrentPageNumber = i;
                        //获取对应页码的裁切信息和位图信息
                        printTask.PrintItem.Image = printTask.GetBitmap(i);
                        // The item's image and carving data are replaced for each page before its
                        // copies are sent.
                        printTask.PrintItem.CarvingInfo = printTask.GetCarvingPaths(i);

                        // Starts at PrintedCount so a resumed task skips copies already printed on
                        // its current page.
                        for (int j = printTask.PrintedCount; j < printTask.PrintCount; ++j)
                        {
                            // Cancel or fault, whether set by another thread or by the LastError
                            // setter, is checked before every copy.
                            if (printTask.State == PrintTaskState.Canceled || printTask.State == PrintTaskState.Fault)
                            {
                                OnPrintTaskCompleted(printTask);
                                return;
                            }
                            else
                            {
                                printTask.State = PrintTaskState.Printing;

                                // RFID content is fetched again for each copy of the page.
                                if (printTask.PrintItem.WriteRFID)
                                {
                                    printTask.PrintItem.RFIDData = printTask.GetRFIDContent(i);
                                }
                                // A missing image ends the task with UnknowError, except on
                                // carving devices.
                                if (printTask.PrintItem.Image == null && !(this is ICarvingDevice))
                                {
                                    //这个判断不准确，刻绘不需要图片数据。现在简化处理，当图片为null并且不是刻绘打印机，则报错。
                                    if (printTask.State == PrintTaskState.Printing)
                                    {
                                        printTask.PrinterError = PrinterError.UnknowError;
                                        printTask.State = PrintTaskState.Fault;
                                        OnPrintTaskCompleted(printTask);
                                        return;
                                    }
                                }
                                // Equals the number of copies finished so far, which is the
                                // zero-based index of the copy about to be sent.
                                CurrentPageIndex = finishCount;
                                var printError = Print(printTask.PrintItem);//执行打印
                                if (printError != PrinterError.NoError)
                                {
                                    // IsEndPrintTask decides whether an error ends the task. When
                                    // it returns false, the copy still advances PrintedCount below
                                    // but not progress.
                                    if (IsEndPrintTask(printError, printTask))
                                    {
                                        printTask.PrinterError = printError;
                                        printTask.State = PrintTaskState.Fault;
                                        OnPrintTaskCompleted(printTask);
                                        return;
                                    }
                                    //else 忽略打印机信息
                                }
                                else
                                {
                                    ++finishCount;
                                    printTask.UpdateProgress(finishCount);
                                }
                                // Waits PrintTimeSpan, then waits until the device is ready before
                                // the next copy; a timeout faults the task.
                                Thread.Sleep(PrintTimeSpan);
                                if (!WaitForPrinterReady(60000))
                                {
                                    printTask.PrinterError = GetLastError();
                                    printTask.State = PrintTaskState.Fault;
                                    OnPrintTaskCompleted(printTask);
                                    return;
                                }
                            }
                            printTask.PrintedCount = printTask.PrintedCount + 1;
                        }
                        // When a page is done, the copy count restarts at zero and the next page
                        // number is reported through UpdatePageNumber.
                        printTask.PrintedCount = 0;
                        
                        //修改 当前页序号
                        printTask.CurrentPageNumber = printTask.CurrentPageNumber + 1;
                        printTask.UpdatePageNumber(printTask.CurrentPageNumber);
                    }

                    printTask.State = PrintTaskState.Completed;
                }
                catch (Exception ex)
                {
                    // Any exception faults the task as UnknowError, and the completion call after
                    // the catch still runs.
                    LogUtil.Log(ex, "");
                    printTask.PrinterError = PrinterError.UnknowError;
                    printTask.State = PrintTaskState.Fault;
                }
                OnPrintTaskCompleted(printTask);
            });
            _printTaskThread.IsBackground = true;
            _printTaskThread.Name = "打印线程";
            _printTaskThread.Start();
        }

        /// <summary>
        /// 判断发生此种打印机状态时，打印任务是否直接结束
        /// 由于新系统的不具备状态机制的打印机设备类型也使用该方法
        /// 为了区分这两种情况，将不具备状态机制的打印机的所有情况都认为是需要结束打印
        /// 需要为MP16重写这个方法
        /// </summary>
        /// <param name="printerError"></param>
        /// <returns></returns>
        protected virtual bool IsEndPrintTask(PrinterError printerError, PrintTask printTask)
        {
            // The base treats every error as ending the task.
            return true;
        }

        /// <summary>
        /// 打印机最后一次的错误信息
        /// </summary>
        public PrinterError? LastError
        {
            protected set
            {
                // Null or NoError is only stored. For any other error, the current task receives
                // it and OnPrintTaskFault runs. Offlined leaves the task state untouched, while
                // every other error marks the task Fault, which stops the print loop before its
                // next copy.
                lastError = value;
                if (value != null && value.Value != PrinterError.NoError)
                {
                    if (lastError == PrinterError.Offlined)
                    {
                    }
                    else
                    {
                        if (CurrentPrintTask != null)
                        {
                            CurrentPrintTask.State = PrintTaskState.Fault;
                        }
                    }

                    if (CurrentPrintTask != null)
                    {
                        CurrentPrintTask.PrinterError = value;
                        OnPrintTaskFault(CurrentPrintTask);
                    }
                }
            }
            get
            {
                return lastError;
            }
        }

        public virtual PrinterError? GetLastError()
        {
            // The base returns the last value recorded through LastError.
            return LastError;
        }

        /// <summary>
        /// 检查打印机的状态是否允许执行新任务
        /// 比如只允许个工作时间范围内才能打印
        /// </summary>
        /// <returns></returns>
        protected virtual bool CheckedPrinterStatus()
        {
            return true;
        }

        /// <summary>
        /// 某个打印任务已经执行结束，可能是成功，也可能失败了
        /// </summary>
        protected virtual void OnPrintTaskCompleted(PrintTask printTask)
        {
            try
            {
                // Disposal errors are logged and ignored so queue handling still continues.
                if (printTask.PrintItem.Image != null)
                    printTask.PrintItem.Image.Dispose();
            }
            catch (Exception e)
            {
                LogUtil.Log(e, "");

            }

            PrintTask newPrintTask = null;

            // Idle is set before the next task starts, and ExecutePrintTask sets Printing again
            // right away, so listeners can see a brief Idle between tasks.
            State = PrinterState.Idle;

            lock (_objectForLockTaskList)
            {
                // Only the first task in Waiting state is chosen, in list order.
                newPrintTask = PrintTaskList.FirstOrDefault(t => t.State == PrintTaskState.Waiting);
            }
            if (newPrintTask != null)
            {
                ExecutePrintTask(newPrintTask);
            }

            // Runs after any next task has been started and cancels the current cts.
            StopMessageLoop();
        }

        protected virtual void OnPrintTaskCancel(PrintTask printTask)
        {
        }

        protected virtual void OnPrintTaskFault(PrintTask printTask)
        {
        }

        public virtual void Pause()
        {
        }

        protected virtual void Initalize(int printCount)
        {
        }

        public double DefaultMargin
        { get; protected set; }

        /// <summary>
        /// Set to 203 by the constructor. PixelCountPerMM is set separately and is not derived from
        /// this value.
        /// </summary>
        public virtual double DPI
        { get; set; }

        /// <summary>
        /// 此印机使用的耗材系列
        /// </summary>
        public TubePrinterSeries TubePrinterSeries
        { get; set; }

        protected virtual void OnPrintTaskEnd(PrintTask printTask)
        {
        }

        /// <summary>
        /// Bounds for PrintItem.HalfCutDepth. The base neither sets nor checks them.
        /// </summary>
        public int MaxHalfCutDepth
        { get; set; }

        public int MinHalfCutDepth
        { get; set; }

        public int DefaultHalfCutDepth
        { get; set; }
    }
}
