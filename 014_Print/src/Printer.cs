/*
 * Defines the common behaviour of a printer. It holds capability ranges and defaults set in
 * InitializeDefaultProperty, which LoadSetting can partly replace, and converts a PrintItem into a
 * rotated, offset and trimmed TransformImage. Print, Do and ContinueTask all go through
 * AddPrintTask, which queues the task under a lock and starts it only when no other task is
 * active. ExecutePrintTask runs one task on a background thread, looping over pages and copies and
 * sending each copy through GetPrintDataList and Send, which subclasses supply.
 * OnPrintTaskCompleted clears the current task, sets the printer idle and starts the first queued
 * task still in Waiting state, so tasks run one after another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Utils;
using Print.Carving;
using RFID;
using System.Windows;
using Print.MutilColorPrint;
using Carving;
namespace Print
{
	/// <summary>
	/// 表示打印机对象。
	/// </summary>
    public abstract class Printer : IPrinter
    {
		/// <summary>
		/// 初始化 <see cref="Printer"/> 类的新实例。
		/// </summary>
		/// <param name="vPath">打印机的资源路径。</param>
        public Printer(string vPath)
        {
            // The constructor calls the virtual InitializeDefaultProperty, so a subclass override
            // runs before the subclass's own constructor body, which can still replace the values
            // set there.
            this.VPath = vPath;
            this.PrintTaskList = new List<PrintTask>();
            this.InitializeDefaultProperty();
        }

		public bool IsNorlenexPrinter
		{
			get
			{
				return true;
			}
		}

		private string _name;

		/// <summary>
		/// 获取打印模式。
		/// </summary>
		public virtual PrintMode PrintMode
		{
			get { return PrintMode.Usb; }
		}

		/// <summary>
		/// 获取或设置默认名字。
		/// </summary>
		public string DefaultName { get; set; }

		/// <summary>
		/// 获取名字。
		/// </summary>
		public string Name
		{
			// An unset or empty name falls back to DefaultName, so with the base defaults Name
			// reads "PT-xxDC" until something assigns it.
			get { if (string.IsNullOrEmpty(_name)) return DefaultName; else return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// 获取显示的名字。
		/// </summary>
		public virtual string DisplayName
		{
			get
			{
				// With the base PrintMode of Usb this yields, for example, "PT-xxDC (USB)";
				// subclasses that report another mode get the bare name.
				if (this.PrintMode == PrintMode.Usb)
				{
					return this.Name + " (USB)";
				}
				else
				{
					return this.Name;
				}
			}
		}

		private System.Windows.Media.ImageSource _iconSource;

		/// <summary>
		/// 获取图标源。
		/// </summary>
		public System.Windows.Media.ImageSource IconSource
		{
			get
			{
				// The image source is built from IconPath on first access and then cached, so
				// changing IconPath later, for example through LoadSetting, does not affect an
				// icon that is already loaded.
				if (_iconSource == null)
				{
					_iconSource = GetIconSource();
				}

				return _iconSource;
			}
		}

		/// <summary>
		/// 获取图标源。
		/// </summary>
		/// <returns>图标源。</returns>
		protected virtual System.Windows.Media.ImageSource GetIconSource()
		{
			// IconPath may be a pack URI or a file path; UriKind.RelativeOrAbsolute accepts both
			// forms.
			return new System.Windows.Media.Imaging.BitmapImage(new Uri(IconPath, UriKind.RelativeOrAbsolute));
		}

		/// <summary>
		/// 获取针对打印机的实际速度。
		/// </summary>
		/// <param name="speed">外部传入的速度。</param>
		/// <returns>针对打印机的实际速度。</returns>
		public virtual int GetActualSpeed(int speed)
		{
			return speed;
		}

		/// <summary>
		/// 获取针对打印机的实际浓度。
		/// </summary>
		/// <param name="density">外部传入的浓度。</param>
		/// <returns>针对打印机的实际浓度。</returns>
		public virtual int GetActualDensity(int density)
		{
			return density;
		}

		/// <summary>
		/// 获取打印机的详细信息。
		/// </summary>
		/// <returns>打印机的详细信息</returns>
		public virtual PrinterDetail GetDetail()
		{
			return null;
		}

        /// <summary>
        /// 获取打印机系列。
        /// </summary>
        public Series.PrinterSeriesType? SeriesType { get; protected set; }

        /// <summary>
        /// 获取打印机的默认标签宽度。
        /// </summary>
		public double DefaultLabelWidth { get; set; }

        /// <summary>
        /// 获取打印机的默认标签高度。
        /// </summary>
		public double DefaultLabelHeight { get; set; }

        /// <summary>
        /// 重新设置名字。
        /// </summary>
		public string ActualName { get; set; }

        /// <summary>
        /// 获取是否联机。
        /// </summary>
        public virtual bool IsOnline { get; set; }

        /// <summary>
        /// 获取当前设置的语言。
        /// </summary>
		public string CurrentNameID { get; set; }

        /// <summary>
        /// 获取打印机的软件版本。
        /// </summary>
		public string Version { get; set; }

        /// <summary>
        /// 获取打印机的序列码。
        /// </summary>
		public string SerialNumber { get; set; }

        /// <summary>
        /// 获取打印机的资源路径。
        /// </summary>
        public string VPath { get; private set; }

        /// <summary>
        /// 获取图标路径。
        /// </summary>
		public string IconPath { get; set; }

        /// <summary>
        /// 获取是否支持RFID。
        /// </summary>
        public bool IsRFIDEnabled { get; protected set; }

        /// <summary>
        /// 获取是否支持双色。
        /// </summary>
		public bool IsMutilColrEnabled { get; protected set; }

        /// <summary>
        /// 获取是否支持雕刻功能。
        /// </summary>
		public bool IsCarvingEnabled { get; protected set; }

        /// <summary>
        /// 获取是否支持黑白色反转。
        /// </summary>
		public bool IsReverseWhiteBlackEnabled { get; protected set; }

        /// <summary>
        /// 获取打印位置。
        /// </summary>
        public PrintPosition PrintPosition { get; protected set; }

        private PrinterState _state;

        /// <summary>
        /// 获取或设置打印机的状态。
        /// </summary>
        public PrinterState State
        {

            get { return _state; }

            set
            {
                // StateChanged is raised only when the value actually changes, so assigning
                // Printing twice in a row fires a single event.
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
        /// 表示打印机状态发送变化的事件。
        /// </summary>
        public event PrinterStateChangedEventHandler StateChanged;

        /// <summary>
        /// 获取打印机命令模式。
        /// </summary>
        public PrintCmdMode PrintCmdMode { get; protected set; }

        /// <summary>
        /// 获取或设置打印机最大的打印宽度。
        /// </summary>
        public double MaxPrintWidth { get; set; }

        /// <summary>
        /// 获取或设置打印机最大的打印高度。
        /// </summary>
        public double MaxPrintHeight { get; set; }

        /// <summary>
        /// 获取或设置打印机最小的打印宽度。
        /// </summary>
        public double MinPrintWidth { get; set; }

        /// <summary>
        /// 获取打印机支持的标签最大宽度。
        /// </summary>
        public int MaxLabelWidth { get; protected set; }

        /// <summary>
        /// 获取打印机支持的标签最大高度。
        /// </summary>
        public int MaxLabelHeight { get; protected set; }

        /// <summary>
        /// 获取打印机支持的标签最小宽度。
        /// </summary>
        public int MinLabelWidth { get; protected set; }

        /// <summary>
        /// 获取打印机支持的标签最小高度。
        /// </summary>
        public int MinLabelHeight { get; protected set; }

        /// <summary>
        /// 获取打印机是否强制标签打印宽度。
        /// </summary>
        public bool IsForcePrintWidth { get; protected set; }

        /// <summary>
        /// 获取默认打印速度。
        /// </summary>
        public int DefaultSpeed { get; protected set; }

        /// <summary>
        /// 获取打印机的最小打印速度。
        /// </summary>
        public int MinSpeed { get; protected set; }

        /// <summary>
        /// 获取打印机的最大打印速度。
        /// </summary>
        public int MaxSpeed { get; protected set; }

        /// <summary>
        /// 获取默认浓度。
        /// </summary>
        public int DefaultDensity { get; protected set; }

        /// <summary>
        /// 获取打印机的最小浓度。
        /// </summary>
        public int MinDensity { get; protected set; }

        /// <summary>
        /// 获取打印机的最大浓度。
        /// </summary>
        public int MaxDensity { get; protected set; }

        /// <summary>
        /// 获取或设置打印机每毫米打印点数。
        /// </summary>
        public double PixelCountPerMM { get; protected set; }

        /// <summary>
        /// 获取或设置打印机的打印左边距。
        /// </summary>
        public double DefaultMarginLeft { get; protected set; }

        /// <summary>
        /// 获取或设置打印机的打印上边距。
        /// </summary>
        public double DefaultMarginTop { get; protected set; }

        /// <summary>
        /// When set, this replaces DefaultMarginTop as the top trim for black-mark paper in
        /// CutNoPrintArea; when null the ordinary top margin applies.
        /// </summary>
        public double? DefaultBlackLabelMarginTop { get; protected set; }

        /// <summary>
        /// 获取或设置打印机的横向偏移。
        /// </summary>
        public double OffsetX { get; protected set; }

        /// <summary>
        /// 获取或设置打印机的纵向偏移。
        /// </summary>
        public double OffsetY { get; protected set; }

        /// <summary>
        /// 获取或设置打印机的打印右边距。
        /// </summary>
        public double DefaultMarginRight { get; protected set; }

        /// <summary>
        /// 获取打印任务列表。
        /// </summary>
        public List<PrintTask> PrintTaskList { get; protected set; }

        /// <summary>
        /// 获取当前正在执行的任务。
        /// </summary>
        public PrintTask CurrentPrintTask { get; protected set; }

        /// <summary>
        /// 获取当前打印的总页数
        /// </summary>
        public int TotalPageCount { get; protected set; }


        /// <summary>
        /// 获取打印页码
        /// </summary>
        public int CurrentPageIndex { get; protected set; }

        /// <summary>
        /// 获取打印顶纸器角度。
        /// </summary>
        public double OutPutAngle { get; protected set; }

        /// <summary>
        /// 获取或设置打印的间隔时间.
        /// </summary>
        public int PrintTimeSpan { get; protected set; }

        /// <summary>
        /// 加载参数设置。
        /// </summary>
        /// <param name="printerSetting">参数设置。</param>
        public virtual void LoadSetting(PrinterSetting printerSetting)
        {
            // Only a positive width replaces the current maximum; a missing or zero value keeps
            // the previous one, 50 mm by default.
            if (printerSetting.MaxPrintWidth.HasValue && printerSetting.MaxPrintWidth.Value > 0)
            {
                this.MaxPrintWidth = printerSetting.MaxPrintWidth.Value;
            }
            // The icon is taken only when the file exists on disk; otherwise the pack URI set in
            // InitializeDefaultProperty stays.
            if (!string.IsNullOrEmpty(printerSetting.Icon) && System.IO.File.Exists(printerSetting.Icon))
            {
                this.IconPath = printerSetting.Icon;
            }
            // Offsets are always overwritten, even when the setting holds zero.
            this.OffsetX = printerSetting.OffsetX;
            this.OffsetY = printerSetting.OffsetY;
            // A null or empty list keeps the printer's current paper types.
            if (printerSetting.PaperGapTypes != null && printerSetting.PaperGapTypes.Count > 0)
            {
                this.PaperTypes = printerSetting.PaperGapTypes;
            }
        }

        /// <summary>
        /// 初始化默认参数设置。
        /// </summary>
        protected virtual void InitializeDefaultProperty()
        {
            // Every millimetre value in the geometry methods is multiplied by this, so at 8 a 50
            // mm print width becomes 400 dots.
            this.PixelCountPerMM = 8.0;
            // Milliseconds slept between copies in ExecutePrintTask.
            this.PrintTimeSpan = 100;
            this.PrintCmdMode = global::Print.PrintCmdMode.ESC;
            this.PrintPosition = global::Print.PrintPosition.Left;
            this.MaxPrintHeight = Double.MaxValue;
            this.MaxPrintWidth = 50;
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
            this.IconPath = string.Format("{0}{1}", "pack://application:,,,/Print;component/", Common.Apps.AppResHelper.CombinePathWithAttachAppCode("Images/", "T3200.png", "App", true));
            this.DefaultName = "PT-xxDC";
            // The base offers all four paper types; series and subclasses replace this list.
            this.PaperTypes = new List<PaperGapType>();
            this.PaperTypes.Add(PaperGapType.None);
            this.PaperTypes.Add(PaperGapType.Gap);
            this.PaperTypes.Add(PaperGapType.Black);
            this.PaperTypes.Add(PaperGapType.Hole);
            this.IsRFIDEnabled = false;
            this.RFIDTypes = new List<RFIDType>();
            this.IsReverseWhiteBlackEnabled = true;
        }

        #region PaperType

        /// <summary>
        /// 获取或设置打印机可选择的纸张类型。
        /// </summary>
        public List<PaperGapType> PaperTypes
        {
            get;
            protected set;

        }
        public List<RFIDType> RFIDTypes
        {
            get;
            protected set;
        }

        #endregion PaperType


        /// <summary>
        /// 获取可选择的打印速度。
        /// </summary>
        /// <returns>可选择的打印速度。</returns>
        public virtual List<int> GetSelectableSpeeds()
        {
            List<int> speeds = new List<int>();
            // Builds the inclusive range, e.g. MinSpeed 1 and MaxSpeed 5 give 1, 2, 3, 4, 5; if
            // the minimum exceeds the maximum the list is empty.
            for (int i = this.MinSpeed; i <= this.MaxSpeed; i++)
            {
                speeds.Add(i);
            }
            return speeds;
        }

        /// <summary>
        /// 获取可选择的打印浓度。
        /// </summary>
        /// <returns>可选择的浓度速度。</returns>
        public virtual List<int> GetSelectableDensitys()
        {
            List<int> densitys = new List<int>();
            // Same inclusive range for densities: the base defaults 1 to 15 give fifteen entries.
            for (int i = this.MinDensity; i <= this.MaxDensity; i++)
            {
                densitys.Add(i);
            }
            return densitys;
        }

        /// <summary>
        /// 获取纸张类型投影值。
        /// </summary>
        /// <param name="paperGapType">纸张类型。</param>
        /// <returns>纸张类型投影值。</returns>
        private byte GetPaperType(PaperGapType paperGapType)
        {
            // Maps the paper type to a byte: None 0, Black 1, Gap 2, Hole 3; any other value falls
            // back to 2, the same as Gap.
            switch (paperGapType)
            {
                case PaperGapType.None:
                    return (byte)0;
                case PaperGapType.Black:
                    return (byte)1;
                case PaperGapType.Gap:
                    return (byte)2;
                case PaperGapType.Hole:
                    return (byte)3;
                default:
                    return (byte)2;

            }
        }

        protected virtual void OnPrintTaskBegin(PrintTask printTask)
        {
            // Sends the task's paper type, density and speed through virtual setters that are
            // empty in this class; the raw PrintItem values are passed, not the ones from
            // GetActualDensity or GetActualSpeed.
            this.SetPaperType(printTask.PrintItem.PagerGapType);
            this.SetPrintDensity(printTask.PrintItem.Density);
            this.SetPrintSpeed(printTask.PrintItem.Speed);
        }

        /// <summary>
        /// 获取打印数据。
        /// </summary>
        /// <param name="printItem">指定的打印参数。</param>
        /// <returns>打印数据。</returns>
        public virtual byte[] GetPrintData(PrintItem printItem)
        {
            return null;
        }

        /// <summary>
        /// 获取打印数据列表。
        /// </summary>
        /// <param name="printItem">指定的打印参数。</param>
        /// <returns>打印数据列表。</returns>
        public virtual List<byte[]> GetPrintDataList(PrintItem printItem)
        {
            // Wraps the single GetPrintData result in a one-element list; subclasses that produce
            // several packages override this instead.
            return new List<byte[]>() { this.GetPrintData(printItem) };
        }

        /// <summary>
        /// 发送打印数据到打印机。
        /// </summary>
        /// <param name="packages">要打印的数据包列表。</param>
        /// <returns>错误代码。</returns>
        protected virtual PrinterError Send(List<byte[]> packages)
        {
            // Packages go out in order and sending stops at the first error, so the remaining
            // packages are not sent; an empty list reports NoError.
            foreach (byte[] data in packages)
            {
                PrinterError error = this.Send(data);
                if (error != PrinterError.NoError)
                {
                    return error;
                }
            }
            return PrinterError.NoError;
        }

        /// <summary>
        /// 发送打印数据到打印机。
        /// </summary>
        /// <param name="data">要打印的数据包。</param>
        /// <returns>错误代码。</returns>
        protected abstract PrinterError Send(byte[] data);

        /// <summary>
        /// 打印图片流。
        /// </summary>
        /// <param name="bitmap">图片流。</param>
        /// <param name="width">标签纸张宽度。</param>
        /// <param name="height">标签纸张高度。</param>
        /// <param name="density">标签打印浓度。</param>
        /// <param name="speed">标签打印速度。</param>
        /// <param name="paperGapType">标签纸张类型。</param>
        public PrintTask Print(System.Drawing.Bitmap bitmap, int width, int height, int density, int speed, PaperGapType paperGapType)
        {
            // Builds a PrintItem from the bitmap and label settings, wraps it in a new task bound
            // to this printer and queues it; the returned task is the queued object itself.
            PrintItem printItem = new PrintItem();
            printItem.Density = density;
            printItem.Speed = speed;
            printItem.Width = width;
            printItem.Height = height;
            printItem.PagerGapType = paperGapType;
            FastBitmap fast = new FastBitmap(bitmap);
            printItem.Image = fast;
            PrintTask printTask = new PrintTask();
            printTask.SelectedPrinter = this;
            printTask.PrintItem = printItem;
            AddPrintTask(printTask);
            return printTask;
        }




        /// <summary>
        /// 等待打印机打印就绪。
        /// </summary>
        /// <param name="timeOut">等待超时。（毫秒）</param>
        /// <returns>是否成功等待。</returns>
        public virtual bool WaitForPrinterReady(int timeOut = 60000)
        {
            // Always reports ready after a fixed 300 ms pause; subclasses that query the device
            // override it, and ExecutePrintTask faults the task whenever it returns false.
            Thread.Sleep(300);
            return true;
        }

        /// <summary>
        /// 打印图片。
        /// </summary>
        /// <param name="imagePath">图片路径。</param>
        /// <param name="width">标签纸张宽度。</param>
        /// <param name="height">标签纸张高度。</param>
        /// <param name="density">标签打印浓度。</param>
        /// <param name="speed">标签打印速度。</param>
        /// <param name="paperGapType">标签纸张类型。</param>
        public PrintTask Print(string imagePath, int width, int height, int density, int speed, PaperGapType paperGapType)
        {
            // Loads the bitmap from the path and hands it to the bitmap overload.
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(imagePath);
            return this.Print(bitmap, width, height, density, speed, paperGapType);
        }

        /// <summary>
        /// 设置打印纸类型。
        /// </summary>
        /// <param name="paperType"></param>
        public virtual void SetPaperType(PaperGapType paperType)
        {
        }

        /// <summary>
        /// 设置打印速度。
        /// </summary>
        /// <param name="speed"></param>
        public virtual void SetPrintSpeed(int speed)
        {
        }

        /// <summary>
        /// 设置打印浓度。
        /// </summary>
        /// <param name="density"></param>
        public virtual void SetPrintDensity(int density)
        {
        }

        /// <summary>
        /// 获取当前的打印任务。
        /// </summary>
        /// <param name="printItem">外部传入的打印参数。</param>
        /// <returns></returns>
        public virtual PrintItem GetActualPrintItem(PrintItem printItem)
        {
            // Only the listed fields are copied into a new item, so the caller's PrintItem is left
            // unchanged and fields such as RFID data, Direction or Margin are not carried over.
            PrintItem resultItem = new PrintItem();
            resultItem.ColorInfos = printItem.ColorInfos;
            resultItem.CarvingInfo = printItem.CarvingInfo;
            resultItem.Density = printItem.Density;
            resultItem.Speed = printItem.Speed;
            resultItem.PagerGapType = printItem.PagerGapType;
            resultItem.Width = printItem.Width;
            resultItem.OffsetX = printItem.OffsetX;
            resultItem.OffsetY = printItem.OffsetY;
            resultItem.Height = printItem.Height;
            // Replaces the raw density and speed copied above with the printer-specific values
            // from the virtual converters.
            resultItem.Density = this.GetActualDensity(printItem.Density);
            resultItem.Speed = this.GetActualSpeed(printItem.Speed);
            TransformImage tsImage = new TransformImage(printItem.Image);
            resultItem.Image = tsImage;
            // For 90 and 270 degrees the image is rotated and width and height are swapped, so a
            // 40 x 30 mm label becomes 30 mm wide and 40 mm high for the device; 180 degrees keeps
            // the size.
            if (printItem.Direction == PrintDirection.Rotate270)
            {
                tsImage.Direction = ImageDirection.Deg270;
                //确保在逆时针打印时只旋转纸张、不旋转内容，并且角度限定为90度或270度
                resultItem.Width = printItem.Height;
                resultItem.Height = printItem.Width;
            }
            else if (printItem.Direction == PrintDirection.Rotate90)
            {
                tsImage.Direction = ImageDirection.Deg90;
                //确保在顺时针打印时只旋转纸张、不旋转内容，并且角度限定为90度或270度
                resultItem.Width = printItem.Height;
                resultItem.Height = printItem.Width;
            }
            else if (printItem.Direction == PrintDirection.Rotate180)
            {
                tsImage.Direction = ImageDirection.Deg180;
            }

            int widthOffset = 0;//内容偏移
            // A right-aligned printer pads the content on the left so a narrow label lands at the
            // right edge of the print head.
            if (this.PrintPosition == global::Print.PrintPosition.Right)
            {
                if (resultItem.Width < this.MaxPrintWidth)
                {
                    // Example: MaxPrintWidth 50 and a 40 mm label at 8 dots per mm give ceil(10 ×
                    // 8) = 80 dots of padding.
                    widthOffset = (int)Math.Ceiling((this.MaxPrintWidth - resultItem.Width) * PixelCountPerMM);
                }
            }

            // The image size includes the offsets: continuing the example with OffsetX 1.5 mm,
            // offsetX = (int)(80 + 12) = 92 and width = 92 + 320 = 412; OffsetX is truncated while
            // OffsetY and the sizes round up.
            int offsetX = (int)(widthOffset + resultItem.OffsetX * PixelCountPerMM);
            int offsetY = (int)Math.Ceiling(resultItem.OffsetY * PixelCountPerMM);
            int width = offsetX + (int)Math.Ceiling(resultItem.Width * PixelCountPerMM);
            int height = offsetY + (int)Math.Ceiling(resultItem.Height * PixelCountPerMM);

            tsImage.OffsetX = offsetX;
            tsImage.OffsetY = offsetY;
            tsImage.Width = width;
            tsImage.Height = height;

            // Trims the device's non-printable margins and applies the printer-level offsets
            // before the item is returned.
            resultItem.Image = this.CutNoPrintArea(tsImage, printItem.PagerGapType);
            return resultItem;
        }



        /// <summary>
        /// 移除不能打印的区域，只保留左边距和右边距的内容。
        /// </summary>
        /// <param name="image">旋转后的图片。</param>
        /// <param name="paperGapType">纸张类型。</param>
        /// <returns>切除后的图片信息。</returns>
        protected virtual TransformImage CutNoPrintArea(TransformImage image, PaperGapType paperGapType)
        {
            // Margins become negative shifts in dots: a 2 mm left margin at 8 dots per mm gives
            // -16, which moves the content left and narrows the image.
            double offsetLeft = -this.DefaultMarginLeft * PixelCountPerMM;
            double offsetRight = -this.DefaultMarginRight * PixelCountPerMM;

            double offsetTop = 0;
            // Continuous paper (None) keeps its top edge; every other paper type trims
            // DefaultMarginTop.
            if (paperGapType != PaperGapType.None)
            {
                offsetTop = -this.DefaultMarginTop * PixelCountPerMM;
            }

            // Black-mark paper uses its own top margin when the printer defines one, replacing the
            // value just set.
            if (paperGapType == PaperGapType.Black && this.DefaultBlackLabelMarginTop.HasValue)
            {
                offsetTop = -this.DefaultBlackLabelMarginTop.Value * PixelCountPerMM;
            }

            if (paperGapType == PaperGapType.Gap)
            {
                // Gap paper wider than 400 dots at 8 per mm gets 1 mm back on the aligned side:
                // with a 2 mm left margin, a 480-dot image and Left position, offsetLeft = -16 + 8
                // = -8.
                if (image.Width > (50.0 * PixelCountPerMM))//当内容的宽度为50mm时不进行额外的边距处理
                {
                    if (this.PrintPosition == global::Print.PrintPosition.Left)
                    {
                        offsetLeft += (int)(1.0 * PixelCountPerMM);
                    }
                    else if (this.PrintPosition == global::Print.PrintPosition.Right)
                    {
                        offsetRight += (int)(1.0 * PixelCountPerMM);
                    }
                }
            }
            else if (paperGapType == PaperGapType.None)
            {
                // Continuous paper instead loses one more millimetre on the aligned side.
                if (this.PrintPosition == global::Print.PrintPosition.Left)
                {
                    offsetLeft -= (int)(1.0 * PixelCountPerMM);
                }
                else if (this.PrintPosition == global::Print.PrintPosition.Right)
                {
                    offsetRight -= (int)(1.0 * PixelCountPerMM);
                }
            }

            // Width shrinks by both side offsets: in the example with a 2 mm right margin, 480 - 8
            // - 16 = 456 dots.
            double newWidth = image.Width + offsetLeft + offsetRight;
            double newHeight = image.Height + offsetTop;

            if (this.PrintPosition == global::Print.PrintPosition.Center)
            {
                // A centred printer clamps to the printable width and shifts left by half the
                // excess: with MaxPrintWidth 50 (400 dots) and 456 dots, offsetLeft drops by 28 so
                // equal amounts are cut from both sides.
                double w = this.PixelCountPerMM * this.MaxPrintWidth;
                if (newWidth > w)
                {
                    double tempWidth = newWidth;
                    newWidth = w;
                    offsetLeft -= (tempWidth - w) / 2;
                }
            }

            // The printer-level OffsetX and OffsetY from LoadSetting are added on top of the
            // per-item offsets already stored in the image.
            int left = (int)(this.OffsetX * PixelCountPerMM + offsetLeft);
            int top = (int)(this.OffsetY * PixelCountPerMM + offsetTop);
            image.OffsetX += left;
            image.OffsetY += top;
            // Fractional sizes round up to whole dots.
            image.Width = (int)Math.Ceiling(newWidth);
            image.Height = (int)Math.Ceiling(newHeight);
            return image;
        }

        /// <summary>
        /// 重新继续执行该打印任务。
        /// </summary>
        /// <param name="printTask">打印任务对象。</param>
        public virtual void ContinueTask(PrintTask printTask)
        {
            // A paused task that is still current is only switched back to Printing; any other
            // task has its error cleared and is requeued as Waiting, starting at once if the
            // printer is free. PrintedCount and CurrentPageNumber are kept, so execution resumes
            // where it stopped.
            if (this.CurrentPrintTask == printTask && this.CurrentPrintTask.IsPaused)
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


        /// <summary>
        /// 获取实际打印图片。
        /// </summary>
        /// <param name="printItem">打印参数。</param>
        /// <returns>实际打印图片。</returns>
        protected virtual IImage GetActualPrintBitmap(PrintItem printItem)
        {
            // The parameter is replaced by the converted copy, so the caller's item is not
            // modified.
            printItem = this.GetActualPrintItem(printItem);
            return printItem.Image;
        }

        /// <summary>
        /// 打印。
        /// </summary>
        /// <param name="printItem">打印参数</param>
        /// <param name="printCount">打印张数</param>
        /// <returns>打印任务</returns>
		public PrintTask Print(PrintItem printItem, int printCount)
		{
			// When both start and end page are set the task begins at StartPageNumber; otherwise
			// CurrentPageNumber stays at the 1 set by the PrintTask constructor.
			PrintTask printTask = new PrintTask();
			printTask.PrintCount = printCount;
			printTask.SelectedPrinter = this;
			printTask.PrintItem = printItem;
			if (printItem.StartPageNumber.HasValue && printItem.EndPageNumber.HasValue)
			{
				printTask.CurrentPageNumber = printItem.StartPageNumber.Value;
			}
			AddPrintTask(printTask);
			return printTask;
		}

		/// <summary>
		/// Builds the task exactly as Print does but does not queue it; passing it to Do starts it.
		/// </summary>
		public PrintTask CreatePrintTask(PrintItem printItem, int printCount)
		{
			PrintTask printTask = new PrintTask();
			printTask.PrintCount = printCount;
			printTask.SelectedPrinter = this;
			printTask.PrintItem = printItem;
			if (printItem.StartPageNumber.HasValue && printItem.EndPageNumber.HasValue)
			{
				printTask.CurrentPageNumber = printItem.StartPageNumber.Value;
			}
			return printTask;
		}

		/// <summary>
		/// 打印。
		/// </summary>
		/// <param name="printTask">打印任务</param>
		public void Do(PrintTask printTask)
		{
			AddPrintTask(printTask);
		}

		/// <summary>
		/// 打印任务列表锁
		/// </summary>
		protected object _objectForLockTaskList = new object();

		/// <summary>
		/// Removing before adding keeps a task in the list at most once and moves a re-submitted
		/// task to the end. Only the list change is under the lock; the start decision in
		/// OnNewPrintTask runs after it is released.
		/// </summary>
		protected void AddPrintTask(PrintTask printTask)
		{
			lock (_objectForLockTaskList)
			{
				PrintTaskList.Remove(printTask);
				PrintTaskList.Add(printTask);
			}
			OnNewPrintTask(printTask);
		}

		/// <summary>
		/// A current task that is not Canceled, Completed or Fault blocks others: a different task
		/// stays queued until OnPrintTaskCompleted picks it up, while re-submitting the current
		/// task runs it again. Otherwise the new task becomes current and starts immediately.
		/// </summary>
		private void OnNewPrintTask(PrintTask printTask)
		{
			//如果CurrentPrintTask为空或者已经完结，或者状态为失败，那么执行打印任务
			if ((CurrentPrintTask != null && CurrentPrintTask.State != PrintTaskState.Canceled && CurrentPrintTask.State != PrintTaskState.Completed) && CurrentPrintTask.State != PrintTaskState.Fault)
			{
				if (CurrentPrintTask == printTask)
				{
					this.ExecutePrintTask(printTask);
				}
			}
			else
			{
				CurrentPrintTask = printTask;
				this.ExecutePrintTask(printTask);
			}
		}

		/// <summary>
		/// 执行打印任务。
		/// </summary>
		/// <param name="printItem">打印参数。</param>
		protected virtual PrinterError Print(PrintItem printItem)
		{
			List<byte[]> packages = this.GetPrintDataList(printItem);
			return Send(packages);
		}

		/// <summary>
		/// 执行打印任务。
		/// </summary>
		/// <param name="printTask">打印任务</param>
		protected virtual void ExecutePrintTask(PrintTask printTask)
		{
			// Taken out of the queue so OnPrintTaskCompleted cannot pick it again as a waiting
			// task.
			PrintTaskList.Remove(printTask);
			// PrintTask.State ignores changes once Canceled, so a task cancelled before this point
			// stays Canceled and the loop below stops at its first check.
			printTask.State = PrintTaskState.Printing;
			State = PrinterState.Printing;
			// All device work happens on this thread; the caller returns as soon as it is started.
			_printTaskThread = new Thread(delegate()
				{
					try
					{
						// Outside a page range, progress continues from copies already printed,
						// e.g. a resumed task with PrintedCount 2 reports 3 after its next copy.
						int printedCount = printTask.PrintedCount;

						this.Initalize(1);

						this.OnPrintTaskBegin(printTask);

						// If the printer is not ready before anything is sent, the task faults
						// with the printer's last error.
						if (!this.WaitForPrinterReady())
						{
							printTask.PrinterError = this.GetLastError();
							printTask.State = PrintTaskState.Fault;
							this.OnPrintTaskCompleted(printTask);
							return;
						}

						int startPageNumber = 1;
						int endPageNumber = 1;

						if (printTask.PrintItem.StartPageNumber.HasValue && printTask.PrintItem.EndPageNumber.HasValue)
						{
							startPageNumber = printTask.PrintItem.StartPageNumber.Value;
							endPageNumber = printTask.PrintItem.EndPageNumber.Value;
							// For a page range, progress also counts copies of earlier pages:
							// PrintCount 3, StartPageNumber 2, CurrentPageNumber 4 and
							// PrintedCount 1 give 3 × 2 + 1 = 7.
							printedCount = (printTask.PrintCount * (printTask.CurrentPageNumber - startPageNumber)) + printTask.PrintedCount;
						}

						//总页数：打印数 * 页码数
						int totalPageCount = Math.Max(printTask.PrintCount, 1) * (endPageNumber - startPageNumber + 1);
						// Total is copies times pages with at least one copy: PrintCount 3 over
						// pages 2 to 5 gives 3 × 4 = 12.
						this.TotalPageCount = totalPageCount;
						// Starts at CurrentPageNumber rather than startPageNumber, so a resumed
						// task skips pages it already finished.
						for (int pageNumber = printTask.CurrentPageNumber; pageNumber <= endPageNumber; pageNumber++)
						{
							printTask.CurrentPageNumber = pageNumber;
							// Image and carving info are fetched through the task's handlers once
							// per page, before its copies, and overwrite the item's previous
							// values.
							printTask.PrintItem.Image = printTask.GetBitmap(pageNumber);
							printTask.PrintItem.CarvingInfo = printTask.GetCarvingPaths(pageNumber);
							// Copies start from PrintedCount, so a resumed task does not repeat
							// copies of the current page; the counter is reset to 0 after each
							// page.
							for (int i = printTask.PrintedCount; i < printTask.PrintCount; i++)
							{
								// Cancellation or a fault set elsewhere is checked before each
								// copy, so a copy already being sent finishes first.
								if (printTask.State == PrintTaskState.Canceled || printTask.State == PrintTaskState.Fault)
								{
									this.OnPrintTaskCompleted(printTask);
									return;
								}

								printTask.State = PrintTaskState.Printing;
								if (printTask.PrintItem.WriteRFID)
								{
									// RFID data is fetched per copy: from the handler when a page
									// range is set or the item has no image, otherwise the item's
									// fixed RFIDData.
									printTask.PrintItem.RFIDData = printTask.GetRFIDContent(pageNumber);
								}
								// Carving devices may run without an image; any other printer
								// faults the task with UnknowError.
								if (printTask.PrintItem.Image == null && !(this is ICarvingDevice))
								{
									if (printTask.State == PrintTaskState.Printing)
									{
										printTask.PrinterError = PrinterError.UnknowError;
										printTask.State = PrintTaskState.Fault;
										this.OnPrintTaskCompleted(printTask);
										return;
									}
								}

								// Zero-based position of the copy about to print within
								// TotalPageCount.
								this.CurrentPageIndex = printedCount;

								PrinterError error = this.Print(printTask.PrintItem);

								// IsEndPrintTask returns true in this class, so any error faults
								// and stops the task; an override returning false lets the loop
								// continue without counting the copy in progress, while
								// PrintedCount below still advances.
								if (error != PrinterError.NoError)
								{
									if (IsEndPrintTask(error, printTask))
									{
										printTask.PrinterError = error;
										printTask.State = PrintTaskState.Fault;
										this.OnPrintTaskCompleted(printTask);
										return;
									}
								}
								else
								{
									printedCount++;
									printTask.UpdateProgress(printedCount);
								}

								// Fixed pause between copies, 100 ms by default.
								System.Threading.Thread.Sleep(PrintTimeSpan);

								if (!this.WaitForPrinterReady())
								{
									printTask.PrinterError = this.GetLastError();
									printTask.State = PrintTaskState.Fault;
									this.OnPrintTaskCompleted(printTask);
									return;
								}

								printTask.PrintedCount++;
							}
							// Copy counting restarts for the next page.
							printTask.PrintedCount = 0;
							printTask.CurrentPageNumber++;
							// The event fires after the increment, so after the last page it
							// reports endPageNumber + 1.
							printTask.UpdatePageNumber(printTask.CurrentPageNumber);
						}
						// Completed is reached only when every page loop finishes without an early
						// return.
						printTask.State = PrintTaskState.Completed;
					}
					catch (Exception ex)
					{
						// Any exception is logged and reported on the task as Offlined.
						Utils.LogUtil.Log(ex, "");
						printTask.PrinterError = PrinterError.Offlined;
						printTask.State = PrintTaskState.Fault;
					}
					// Reached after normal completion or an exception; the early returns above
					// call OnPrintTaskCompleted themselves, so it runs once per execution.
					this.OnPrintTaskCompleted(printTask);
				});

			// A background thread does not keep the process alive if it exits during a job.
			_printTaskThread.IsBackground = true;
			_printTaskThread.Name = "打印线程";
			_printTaskThread.Start();

		}

        /// <summary>
        /// 判断于该错误码是否是打印机不可恢复的错误。
        /// </summary>
        /// <param name="printerError">打印机错误码。</param>
        /// <param name="printTask">当前打印任务。</param>
        /// <returns></returns>
		protected virtual bool IsEndPrintTask(PrinterError printerError, PrintTask printTask)
		{
			// Every error is treated as final in this class.
			return true;
		}

		public PrinterError? LastError { get; protected set; }

		public virtual PrinterError? GetLastError()
		{
			// Returns LastError, which only subclasses can set.
			return LastError;
		}

		/// <summary>
		/// 打印任务完成时处理。
		/// </summary>
		/// <param name="printTask">完成的任务。</param>
		protected virtual void OnPrintTaskCompleted(PrintTask printTask)
		{
			try
			{
				// Disposal errors are logged and swallowed so the queue still advances.
				if (printTask.PrintItem.Image != null)
					printTask.PrintItem.Image.Dispose();
			}
			catch (Exception ex)
			{
				Utils.LogUtil.Log(ex, "");
			}
			// Cleared only when the finishing task is still the current one.
			if (CurrentPrintTask == printTask)
			{
				CurrentPrintTask = null;
			}
			PrintTask waitingTask = null;
			// Set to Idle before the next task is chosen; if one is waiting, ExecutePrintTask sets
			// Printing again right away.
			State = PrinterState.Idle;
			lock (_objectForLockTaskList)
			{
				// Takes the first task in list order that is still Waiting; entries in any other
				// state are skipped.
				waitingTask = PrintTaskList.FirstOrDefault(t => t.State == PrintTaskState.Waiting);
			}
			if (waitingTask != null)
			{
				CurrentPrintTask = waitingTask;
				// The next task is started from the finishing print thread, which creates a new
				// thread and then ends.
				ExecutePrintTask(waitingTask);
			}
		}

		/// <summary>
		/// 打印任务取消时的处理。
		/// </summary>
		/// <param name="printTask">被取消的打印任务。</param>
		protected virtual void OnPrintTaskCancel(PrintTask printTask)
		{
		}

		/// <summary>
		/// 打印任务出错时的处理。
		/// </summary>
		/// <param name="printTask">出错的打印任务。</param>
		protected virtual void OnPrintTaskFault(PrintTask printTask)
		{
		}

		/// <summary>
		/// 暂停打印。
		/// </summary>
		public virtual void Pause()
		{
		}

		/// <summary>
		/// 打印机初始化。
        /// </summary>
        /// <param name="printCount">打印份数</param>
		protected virtual void Initalize(int printCount)
		{
		}
		/// <summary>
		/// 打印线程
		/// </summary>
		protected System.Threading.Thread _printTaskThread;
	}
}
