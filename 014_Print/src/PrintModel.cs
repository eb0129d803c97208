using System;
using System.Collections.Generic;
using Utils;
using Carving;
using Print.MutilColorPrint;
using RFID;
using System.Windows;

namespace Print
{
	/// <summary>
	/// 表示打印参数。
	/// </summary>
	public class PrintItem
	{
		/// <summary>
		/// 获取或设置打印的图片。
		/// </summary>
		public Utils.IImage Image { get; set; }
		/// <summary>
		/// 获取或设置双色信息。
		/// </summary>
		public List<ColorInfo> ColorInfos { get; set; }
		/// <summary>
		/// 获取或设置雕刻信息。
		/// </summary>
		public CarvingInfo CarvingInfo { get; set; }

        /// <summary>
        /// 获取或设置当前打印的开始页码。
        /// </summary>
        public int? StartPageNumber { get; set; }

        /// <summary>
        /// 获取或设置当前打印的结束页码。指明内容重复打印同一个文档的页码。
        /// </summary>
        public int? EndPageNumber { get; set; }

		/// <summary>
		/// RFID类型
		/// </summary>
		public RFIDType RFIDType { get; set; }
		/// <summary>
		/// RFID位置
		/// </summary>
		public RFIDPosition RFIDPosition { get; set; }
		/// <summary>
		/// RFID内容。
		/// </summary>
		public byte[] RFIDData { get; set; }
		/// <summary>
		/// 是否写入RFID。
		/// </summary>
		public bool WriteRFID { get; set; }

		/// <summary>
		/// 是否自动切刀。
		/// </summary>
		public bool IsAutoCut { get; set; }

		/// <summary>
		/// 获取或设置打印的方向。
		/// </summary>
		public PrintDirection Direction { get; set; }

		/// <summary>
		/// 获取或设置纸张类型。
		/// </summary>
		public PaperGapType PagerGapType { get; set; }

		/// <summary>
		/// 获取或设置打印速度。
		/// </summary>
		public int Speed { get; set; }

		/// <summary>
		/// 获取或设置打印浓度。
		/// </summary>
		public int Density { get; set; }

		public PT3100PDensity PT3100PDensity { get; set; }

		/// <summary>
		/// 获取或设置标签纸张的宽度。单位：mm。
		/// </summary>
		public double Width { get; set; }

		/// <summary>
		/// 获取或设置标签纸张的高度。单位：mm。
		/// </summary>
		public double Height { get; set; }

		/// <summary>
		/// 获取或设置图片绘制的横向偏移量。单位：mm。
		/// </summary>
		public double OffsetX { get; set; }

		/// <summary>
		/// 获取或设置图片绘制的纵向偏移量。单位：mm。
		/// </summary>
		public double OffsetY { get; set; }

		/// <summary>
		/// 获取或设置图片绘制的边距。单位：px。
		/// </summary>
		public double Margin { get; set; }

        /// <summary>
        /// 获取或设置是否镜像打印。
        /// </summary>
        public bool IsMirrorPrint { get; set; }
	}

	/// <summary>
	/// 获取或设置文档打印画面。
	/// </summary>
	/// <param name="pageNumber">指明要获取的页码</param>
	/// <param name="scale">缩放比例。用于可视化预览控制。</param>
	/// <returns>可视化打印UI。</returns>
	public delegate UIElement GetPrintUIHandler(int pageNumber, double scale);

	/// <summary>
	/// 获取或设置文档打印图片。
	/// </summary>
	/// <param name="pageNumber">指明要获取的页码</param>
	/// <returns>打印图片</returns>
	public delegate IImage GetPrintImageHandler(int pageNumber);

	/// <summary>
	/// 获取或设置RFID数据。
	/// </summary>
	/// <param name="pageNumber">指明要获取的页码</param>
	/// <returns>RFID数据</returns>
	public delegate byte[] GetRFIDDataHandler(int pageNumber);

	/// <summary>
	/// 单色打印指示器
	/// </summary>
	/// <param name="colorIndex">色序号</param>
	public delegate void SingleColorPrintHandler(int colorIndex);

    /// <summary>
    /// 获取或设置雕刻所需要的信息。
    /// </summary>
    /// <param name="pageNumber">指明要获取的页码</param>
    /// <returns>雕刻所需要的信息</returns>
    public delegate CarvingInfo GetCarvingPathsHandler(int pageNumber);

    /// <summary>
    /// 表示打印任务队列中的任务。
    /// </summary>
	public class PrintTask
	{
		/// <summary>
		/// New tasks start as Waiting, which is what OnPrintTaskCompleted looks for.
		/// </summary>
		private PrintTaskState _state = PrintTaskState.Waiting;

		/// <summary>
		/// 初始化 <see cref="PrintTask"/> 类的新实例。
		/// </summary>
		public PrintTask()
		{
			this.ID = Guid.NewGuid();
			// Page 1 matches the single-page default used by the print loop when no range is set.
			this.CurrentPageNumber = 1;
		}

		/// <summary>
		/// 打印任务状态改变后触发的事件。
		/// </summary>
		public event PrintTaskStateChangedEventHandler StateChanged;

		/// <summary>
		/// 打印进度改变后触发的事件。
		/// </summary>
		public event PrintProgressChangedEventHandler ProgressChanged;

		/// <summary>
		/// 打印页码改变后触发的事件。
		/// </summary>
		public event PrintProgressChangedEventHandler PageNumberChanged;

		/// <summary>
		/// 彩色打印指示事件
		/// </summary>
		public event ColorPrintedEventHandler ColorPrinted;

		/// <summary>
		/// 表示打印机检测到错误颜色碳带事件
		/// </summary>
		public event EventHandler WrongRibbonColor;
		/// <summary>
		/// 表示打印机检测到更换碳带后未关闭上盖
		/// </summary>
		public event EventHandler LidNotClosedAfterChangedRibbon;

		/// <summary>
		/// 获取或设置一个值，该值指示该打印任务是否暂停。
		/// </summary>
		public bool IsPaused { get; set; }

		/// <summary>
		/// 获取或设置打印份数。
		/// </summary>
		public int PrintCount { get; set; }

		/// <summary>
		/// 获取已经打印的份数。
		/// </summary>
		public int PrintedPageCount { get; private set; }

		/// <summary>
		/// 已经打印的数量。
		/// </summary>
		public int PrintedCount { get; set; }

		/// <summary>
		/// 获取或设置当前打印的页码。
		/// </summary>
		public int CurrentPageNumber { get; set; }

		/// <summary>
		/// 打印参数。
		/// </summary>
		public PrintItem PrintItem { get; set; }

		/// <summary>
		/// 获取或设置打印机。
		/// </summary>
		public IPrinter SelectedPrinter { get; set; }

		/// <summary>
		/// 获取打印任务的状态 <see cref="PrintTaskState"/>。
		/// </summary>
		public PrintTaskState State
		{

			get { return _state; }

			set
			{
                if (_state != value)
                {
                    // Canceled is final: later assignments, including Printing, Fault or Completed
                    // from the print thread, are ignored and fire no event.
                    if (_state == PrintTaskState.Canceled)
                    {
                        return;
                    }
                    _state = value;
                    if (this.StateChanged != null)
                    {
                        this.StateChanged(this, value);
                    }
                }
            }
       }

        /// <summary>
        /// 获取打印机遭遇的错误代码。
        /// </summary>
        public PrinterError? PrinterError { get; set; }

        /// <summary>
        /// 获取或设置唯一性ID。
        /// </summary>
        public Guid ID { get; private set; }

        /// <summary>
        /// 取消该打印任务。
        /// </summary>
        public void Cancel()
        {
            // Only flags the task; the print thread stops at its next per-copy check.
            this.State = PrintTaskState.Canceled;
        }

		/// <summary>
		/// 更新打印页码。
		/// </summary>
		/// <param name="pageNumber">当前打印的页码。</param>
		public void UpdatePageNumber(int pageNumber)
		{
			this.CurrentPageNumber = pageNumber;
			if (this.PageNumberChanged != null)
			{
				this.PageNumberChanged(this, pageNumber);
			}
		}

		/// <summary>
		/// 更新打印进度。
		/// </summary>
		/// <param name="printedPageCount">已经打印的数量。</param>
		public void UpdateProgress(int printedPageCount)
		{
			// Receives the count across all pages, not the per-page copy count.
			this.PrintedPageCount = printedPageCount;
			if (this.ProgressChanged != null)
			{
                this.ProgressChanged(this, printedPageCount);
			}
		}

		/// <summary>
		/// 获取可视化打印UI。
		/// </summary>
		/// <param name="pageNumber">指明要获取的页码</param>
		/// <param name="scale">缩放比例。用于可视化预览控制。</param>
		public UIElement GetPrintUI(int pageNumber, double scale)
		{
            // Invoking a null handler throws NullReferenceException.
            return this.GetPrintUIHandler(pageNumber, scale);
		}

		/// <summary>
		/// 获取打印图片信息
		/// </summary>
		/// <param name="pageNumber">指明要获取的页码</param>
        /// <returns>打印图片信息</returns>
		public IImage GetBitmap(int pageNumber)
		{
            // In the print loop a null handler throws; the exception is caught and the task faults
            // as Offlined.
            return this.GetPrintImageHandler(pageNumber);
		}

        /// <summary>
        /// 获取雕刻所需信息
        /// </summary>
        /// <param name="pageNumber">指明要获取的页码</param>
        /// <returns>雕刻所需信息</returns>
        public CarvingInfo GetCarvingPaths(int pageNumber)
        {
            // && binds tighter than ||: the handler is used when a page range is set or no carving
            // info exists. Otherwise the item's fixed info is returned, and that can be null.
            if (this.PrintItem.StartPageNumber.HasValue && this.PrintItem.EndPageNumber.HasValue || this.PrintItem.CarvingInfo == null)
            {
                if (this.GetCarvingPathsHandler != null)
                {
                    return this.GetCarvingPathsHandler(pageNumber);
                }
            }

            return this.PrintItem.CarvingInfo;
        }

		/// <summary>
		/// 获取RFID数据。
		/// </summary>
		/// <param name="pageNumber">要获取数据的页码。</param>
		/// <returns>RFID数据</returns>
		public byte[] GetRFIDContent(int pageNumber)
		{
			// Same precedence as above: a page range or a missing image sends the request to the
			// handler, which is not null-checked.
			if (this.PrintItem.StartPageNumber.HasValue && this.PrintItem.EndPageNumber.HasValue || this.PrintItem.Image == null)
			{
				return this.GetRFIDDataHandler(pageNumber);
			}
			else
				return this.PrintItem.RFIDData;
		}

		/// <summary>
		/// 获取或设置供打印机获取对应的雕刻信息的函数。
		/// </summary>
		public GetCarvingPathsHandler GetCarvingPathsHandler { get; set; }

		/// <summary>
		/// 获取或设置供打印机获取对应的文档画面的函数（打印图片）。
		/// </summary>
		public GetPrintImageHandler GetPrintImageHandler { get; set; }

		/// <summary>
		/// 获取或设置供打印机获取对应文档画面的函数（UI界面）。
		/// </summary>
		public GetPrintUIHandler GetPrintUIHandler { get; set; }

		/// <summary>
		/// 获取或设置获取RFID数据的函数
		/// </summary>
		public GetRFIDDataHandler GetRFIDDataHandler { get; set; }

		/// <summary>
		/// 获取或设置供打印机获取对应的文档颜色的函数。
		/// </summary>
		public GetPrintColorHandler GetPrintColorHandler { get; set; }

		/// <summary>
		/// 供打印机处理错误碳带颜色时触发
		/// </summary>
		public virtual void OnWrongRibbonColr()
		{
			// Raised on the thread that calls this method.
			if (WrongRibbonColor != null)
				WrongRibbonColor(this, new EventArgs());

		}

		/// <summary>
		/// 供打印机处理更换碳带后未关闭上盖时触发
		/// </summary>
		public virtual void OnLidNotClosedAfterChangedRibbon()
		{
			if (LidNotClosedAfterChangedRibbon != null)
				LidNotClosedAfterChangedRibbon(this, new EventArgs());
		}

		/// <summary>
		/// 供打印机进行彩色打印完成后返回指示信息
		/// </summary>
		/// <param name="color"></param>
		public virtual void OnColorPrinted(System.Drawing.Color color)
		{
			if (ColorPrinted != null)
				ColorPrinted(this, color);
		}
	}
}
