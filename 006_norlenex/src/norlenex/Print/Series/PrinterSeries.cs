/*
 * Holds the capability profile of one printer series: feature flags, size and margin limits, speed
 * and density ranges, paper gap types and drawing limits. The constructor calls the virtual
 * InitializeDefaultProperty, so each subclass override runs during base construction. Each
 * override calls the base version first to get the shared defaults and then overwrites what
 * differs. After construction, LoadSetting can change the label limits, icon and paper types from
 * a PrinterSeriesSetting, and IconSource loads the icon lazily from IconPath. GetSelectableSpeeds
 * and GetSelectableDensity turn the min-max ranges into lists of levels.
 */
using Avalonia.Media.Imaging;
using SixLabors.ImageSharp;
using norlenex.Util;
using System.Collections.Generic;
using System.IO;
using RFID;



namespace norlenex.Print.Series
{
    /// <summary>
    /// 打印机系列
    /// </summary>
    public abstract class PrinterSeries
    {
        /// <summary>
        /// This is the cache for IconSource, and it stays null until an access loads an image.
        /// </summary>
        private Bitmap _iconSource;

        public PrinterSeries()
        {
            // This virtual call runs from the constructor, so overrides run before any subclass
            // constructor body and must not depend on state a subclass sets there.
            InitializeDefaultProperty();
        }

        /// <summary>
        /// 如果不支持自动计算宽高, 则默认宽度
        /// </summary>
        public double DefaultWidth
        {
            get; protected set;
        }

        /// <summary>
        /// 如果不支持自动计算宽高, 则默认高度
        /// </summary>
        public double DefaultHeight
        {
            // The base initializer never sets this, so it stays 0 unless a subclass assigns it.
            get; protected set;
        }

        /// <summary>
        /// 打印机分辨率, 以dpi为单位
        /// </summary>
        public double DPI
        {
            // The default is 203; TF980SSeries sets 300.
            get; protected set;
        }

        /// <summary>
        /// 打印机类型
        /// </summary>
        public PrinterSeriesType PrinterSeriesType
        {
            get; protected set;
        }

        /// <summary>
        /// 纸张方向
        /// </summary>
        public PaperDirection PaperDirection
        {
            get; protected set;
        } 

        /// <summary>
        /// 是否支持RFID
        /// </summary>
        public bool IsRFIDEnabled
        {
            // This has a public setter, so it can be changed after construction. The base turns it
            // off and PT68Series turns it on.
            get;set;
        }

        /// <summary>
        /// 是否支持自动宽幅导致的多色打印 eg: T3280
        /// </summary>
        public bool IsMutilColrEnabled
        {
            get; protected set;
        }

        /// <summary>
        /// 是否支持自动宽
        /// </summary>
        public bool IsAutoWidthEnabled
        {
            // It is off in the base; PT3100Series and TF980SSeries turn it on.
            get; protected set;
        }

        /// <summary>
        /// 是否支持自动高
        /// </summary>
        public bool IsAutoHeightEnabled
        {
            get; protected set;
        }

        public bool IsCarvingEnabled
        {
            get; protected set;
        }

        /// <summary>
        /// 是否支持任意角度旋转
        /// </summary>
        public bool IsAnyAngleRotateEnabled
        {
            get; protected set;
        }

        /// <summary>
        /// 是否支持走纸方向
        /// </summary>
        public bool IsDocumentDirectionEnabled
        {
            get; protected set;
        }

        /// <summary>
        /// 是否支持裁切(保存本地后的预览)
        /// 当前仅下方仅适用于自动裁切纸张的打印机 eg: T4208
        /// </summary>
        public bool IsAutoCutEnabled
        {
            get; protected set;
        }

        /// <summary>
        /// 是否支持文档边距设置(即标签边距设置)
        /// </summary>
        public bool IsContentMarginEnabled
        {
            get; protected set;
        }

        /// <summary>
        /// 是否支持边距设置(即<see cref="IsContentMarginEnabled"/>与<see cref="ControlItem"/>边距设置)
        /// </summary>
        public bool IsMarginEnabled
        {
            get; protected set;
        }

        /// <summary>
        /// 是否支持电线标签 及其 仅在标签编辑界面生效
        /// </summary>
        public bool IsCableLabelEnabled
        {
            get; protected set;
        }

        public bool IsMirrorLabelEnabled
        {
            get; protected set;
        }

        /// <summary>
        /// 是否支持文档平行设计时子控件可设置设计区域 eg:T50
        /// </summary>
        public bool IsDocumentShapeEnabled
        {
            get; protected set;
        }

        public bool IsCombinationEnabled
        {
            get; protected set;
        }

        /// <summary>
        /// 控件是否支持镜像编辑 eg: T210
        /// </summary>
        public bool IsElementFlipEnabled
        {
            get; protected set;
        }

        /// <summary>
        /// 是否支持行间距
        /// </summary>
        public bool IsRowSpaceEnabled
        {
            get;set;
        }

        /// <summary>
        /// 是否支持多列多行打印 eg T4208
        /// </summary>
        public bool IsMultiRowAndColumnEnabled
        {
            get; set;
        }

        /// <summary>
        /// 打印机型号名——具体的每一个打印机型号名(eg: T3200) 而非系列名
        /// </summary>
        public string Name 
        { 
            // Each subclass sets it, and UnKnowSeries uses an empty string. Several series end it
            // with an asterisk, while TF980SSeries and T20Series use the plain model name.
            get; set;
        }

        /// <summary>
        /// 获取该系列的所有打印机型号名
        /// </summary>
        /// <returns></returns>
        public virtual List<string> GetPrinters()
        {
            // The base version returns an empty list, and UnKnowSeries reports that list because
            // it does not override this method.
            return new List<string>();
        }

        /// <summary>
        /// 打印机编号
        /// </summary>
        public string ID
        {
            // Subclasses set it to the PrinterSeriesType value's number as text; UnKnowSeries uses
            // "-1".
            get;protected set;
        }
        
        /// <summary>
        /// 打印机路径(若是资源图片,请以avares://norlenex.Print/开头)
        /// </summary>
        public string IconPath
        {
            // Changing this after IconSource has cached an image does not affect the cached image.
            get;set;
        }


        /// <summary>
        /// 图标源(处理<see cref="IconPath"/>为源) 请在有效时机调用
        /// </summary>
        public Bitmap IconSource
        {
            get
            {
                // It loads only while nothing is cached. A null result from GetIconSource is
                // retried on the next access, and a loaded image is reused for the life of the
                // object.
                if (_iconSource == null)
                {
                    _iconSource = GetIconSource();
                }

                return _iconSource;
            }
        }

        /// <summary>
        /// 获取图片 请在有效时机调用
        /// </summary>
        /// <returns></returns>
        protected virtual Bitmap GetIconSource()
        {
            // This reads IconPath as it is at the moment IconSource first needs an image.
            return PrinterIconLoader.Load(IconPath);
        }

        /// <summary>
        /// 图纸纸张类型
        /// </summary>
        public List<PaperGapType> PaperTypes
        {
            // The base fills four types. Several subclasses replace the list with a new one, and
            // LoadSetting may swap in the setting's own list.
            get;protected set;
        }

        /// <summary>
        /// 打印位置
        /// </summary>
        public PrintPosition PaperPosition
        {
            get;protected set;
        }

        /// <summary>
        /// 打印指令方式
        /// </summary>
        public PrintCmdMode PrintCmdMode
        {
            get;  protected set;
        }

        /// <summary>
        /// 最大可打印宽度
        /// </summary>
        public double MaxPrintWidth
        {
            // The base default is 52, and subclasses override it with values from 9 in PT210Series
            // to 999 in TF980SSeries.
            get; protected set;
        }

        /// <summary>
        /// 最小可打印宽度
        /// </summary>
        public double MinPrintWidth
        {
            get; protected set;
        }

        /// <summary>
        /// 最小页面边距
        /// </summary>
        public double MinPageMargin
        {
            // It is 0 unless a subclass sets it; PT3100Series and TF980SSeries set 2.
            get; protected set;
        }

        /// <summary>
        /// 最大页面边距
        /// </summary>
        public double MaxPageMargin
        {
            get; protected set;
        }

        /// <summary>
        /// 标签默认边距
        /// </summary>
        public double DefaultMargin
        {
            get; protected set;
        }

        /// <summary>
        /// 最大标签宽度 最大值:999mm
        /// </summary>
        public int MaxLabelWidth
        {
            // LoadSetting can replace this only with a value above MinLabelWidth.
            get; protected set;
        }

        /// <summary>
        /// 最大标签高度 最大值:999mm
        /// </summary>
        public int MaxLabelHeight
        {
            get; protected set;
        }

        /// <summary>
        /// 最小标签宽度 最小值:5mm
        /// </summary>
        public int MinLabelWidth
        {
            // The base minimum is 10 for both label sides, and LoadSetting replaces it only with a
            // positive value.
            get; protected set;
        }

        /// <summary>
        /// 最小标签高度 最小值:5mm
        /// </summary>
        public int MinLabelHeight
        {
            get; protected set;
        }

        public bool IsForcePrintWidth
        {
            get;protected set;
        }

        /// <summary>
        /// 默认打印速度
        /// </summary>
        public int DefaultSpeed
        {
            get; protected set;
        }

        /// <summary>
        /// 最低打印速度
        /// </summary>
        public int MinSpeed
        {
            get; protected set;
        }

        /// <summary>
        /// 最高打印速度
        /// </summary>
        public int MaxSpeed
        {
            get; protected set;
        }

        /// <summary>
        /// 默认打印浓度
        /// </summary>
        public int DefaultDensity
        {
            get; protected set;
        }

        /// <summary>
        /// 最低打印浓度
        /// </summary>
        public int MinDensity
        {
            get; protected set;
        }

        /// <summary>
        /// 最高打印浓度
        /// </summary>
        public int MaxDensity
        {
            get; protected set;
        }

        /// <summary>
        /// It starts as an empty list in the base initializer.
        /// </summary>
        public System.Collections.Generic.List<RFIDType> RFIDTypes
        {
            get;protected set;
        }

        /// <summary>
        /// 默认标签左边距
        /// </summary>
        protected int DefaultMarginLeft
        {
            // The base initializer does not assign it, so it is 0 unless a subclass sets it, as
            // PT210, PT3100, PT50, PT80 and Q20 series set 10.
            get;set;
        }

        /// <summary>
        /// 默认标签上边距
        /// </summary>
        protected int DefaultMarginTop
        {
            get;set;
        }

        /// <summary>
        /// 速度选择控件下面等级参数列表
        /// </summary>
        /// <returns></returns>
        public virtual List<int> GetSelectableSpeeds()
        {
            List<int> speeds = new List<int>();

            // The range includes both ends: the base range 1 to 5 gives [1, 2, 3, 4, 5]. If
            // MinSpeed exceeds MaxSpeed, the list is empty.
            for (int i = MinSpeed; i <= MaxSpeed; i++)
            {
                speeds.Add(i);
            }

            return speeds;
        }

        /// <summary>
        /// 浓度选择控件下面等级参数列表
        /// </summary>
        /// <returns></returns>
        public virtual List<int> GetSelectableDensity()
        {
            List<int> densitys = new List<int>();

            // This range also includes both ends: base 1 to 15 gives 15 levels, TF980SSeries 1 to
            // 9 gives 9, and WidePrinterSeries 0 to 15 gives 16.
            for (int i = MinDensity; i <= MaxDensity; i++)
            {
                densitys.Add(i);
            }

            return densitys;
        }

        /// <summary>
        /// 是否puty打印机
        /// </summary>
        public bool IsNorlenexPrinter
        {
            get; set;
        }

        /// <summary>
        /// 打印机输出角度 该角度用于打印输出方向调节
        /// </summary>
        public double OutPutAngle
        {
            // The base initializer never assigns it, so it is 0 unless a subclass sets it.
            get; protected set;
        }

        /// <summary>
        /// 支持拖动更改标签宽度
        /// </summary>
        public bool IsDragWidthEnable 
        {
            get; set;
        }


        /// <summary>
        /// 支持拖动更改标签高度
        /// </summary>
        public bool IsDragHeightEnable
        {
            get; set; 
        }

        /// <summary>
        /// 文本支持填充
        /// </summary>
        public bool IsFillTextEnable
        {
            get; set;
        }


        /// <summary>
        /// 最大行间隔
        /// </summary>
        public double MaxLineSpacing
        {
            get; set;
        }

        /// <summary>
        /// 最大字符间隔
        /// </summary>
        public double MaxCharacterSpacing
        {
            get; set;
        }

        /// <summary>
        /// 线条虚线绘制的最小参考值
        /// </summary>
        public double LineStrokeDashMinValue
        {
            get; set;
        }

        /// <summary>
        /// 线条虚线绘制的最大参考值
        /// </summary>
        public double LineStrokeDashMaxValue
        {
            get; set;
        }

        /// <summary>
        /// 线条虚线绘制的默认参考值
        /// </summary>
        public double LineStrokeDashDefaultValue
        {
            get; set;
        }

        /// <summary>
        /// 线条虚线绘制的最大位数
        /// </summary>
        public double LineStrokeDashMaxDigitsCount
        {
            get; set;
        }

        /// <summary>
        /// 形状图形描边最小参考值
        /// </summary>
        public double ShapeStrokeThicknessMinValue
        {
            get; set;
        }

        /// <summary>
        /// 形状图形描边最大参考值
        /// </summary>
        public double ShapeStrokeThicknessMaxValue
        {
            get; set;
        }

        /// <summary>
        /// 形状图形描边默认参考值
        /// </summary>
        public double ShapeStrokeThicknessDefaultValue
        {
            get; set;
        }

        /// <summary>
        /// 表格边框描边最小参考值
        /// </summary>
        public double TableStrokeThicknessMinValue
        {
            get; set;
        }

        /// <summary>
        /// 表格边框描边最大参考值
        /// </summary>
        public double TableStrokeThicknessMaxValue
        {
            get; set;
        }

        /// <summary>
        /// 表格行数目最大参考值
        /// </summary>
        public int TableRowCountMaxValue
        {
            get; set;
        }

        /// <summary>
        /// 表格列数目最大参考值
        /// </summary>
        public int TableColumnCountMaxValue
        {
            get; set;
        }

        /// <summary>
        /// 初始化打印机系列默认
        /// </summary>
        protected virtual void InitializeDefaultProperty()
        {
            // These are the shared defaults every subclass starts from. Overrides call this first
            // so that their own assignments win.
            DPI = 203;
            IsAnyAngleRotateEnabled = true;
            IsCableLabelEnabled = true;
            IsDocumentShapeEnabled = false;
            IsMultiRowAndColumnEnabled = false;
            IsMirrorLabelEnabled = true;
            IsCombinationEnabled = true;
            IsElementFlipEnabled = false;
            PaperTypes = new List<PaperGapType>();
            PaperTypes.Add(PaperGapType.None);
            PaperTypes.Add(PaperGapType.Gap);
            PaperTypes.Add(PaperGapType.Black);
            PaperTypes.Add(PaperGapType.Hole);
            PrintCmdMode = PrintCmdMode.ESC;
            PaperPosition = PrintPosition.Left;
            RFIDTypes = new List<RFIDType>();
            // DefaultHeight, DefaultMargin, the page margins and OutPutAngle are not set here, so
            // they start at 0.
            DefaultWidth = 50;
            MaxPrintWidth = 52;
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
            DefaultDensity = 6;//低速下
            IconPath = "avares://norlenex.Print/" + AppResHelper.CombinePathWithAttachAppCode("Images/", "T3200.png", "App", true);
            IsRFIDEnabled = false;
            IsDragWidthEnable = false;
            IsDragHeightEnable = false;
            IsNorlenexPrinter = true;
            IsFillTextEnable = true;
            // TF980SSeries overrides every spacing, stroke and table limit from here down.
            MaxLineSpacing = 99;
            MaxCharacterSpacing = 99;
            LineStrokeDashMinValue = 0.1;
            LineStrokeDashMaxValue = 99;
            LineStrokeDashDefaultValue = 1.0;
            LineStrokeDashMaxDigitsCount = 1;
            ShapeStrokeThicknessMinValue = 0;
            ShapeStrokeThicknessMaxValue = 100;
            ShapeStrokeThicknessDefaultValue = 1;
            TableStrokeThicknessMinValue = 0;
            TableStrokeThicknessMaxValue = 99;
            TableRowCountMaxValue = 20;
            TableColumnCountMaxValue = 20;
        }

        public void LoadSetting(PrinterSeriesSetting setting)
        {
            // Each limit is applied only when the setting holds a usable value; zero or negative
            // minimums leave the current ones in place. Values are truncated to int, so 12.7
            // becomes 12.
            if(setting.MinWidth > 0)
            {
                MinLabelWidth = (int)setting.MinWidth;
            }

            if(setting.MinHeight > 0)
            {
                MinLabelHeight = (int)setting.MinHeight;
            }

            // The minimums are applied first, so the maximum is checked against the updated
            // minimum. With MinWidth 20 and MaxWidth 15, MinLabelWidth becomes 20 and
            // MaxLabelWidth keeps its old value.
            if(setting.MaxWidth > MinLabelWidth)
            {
                MaxLabelWidth = (int)setting.MaxWidth;
            }

            if(setting.MaxHeight > MinLabelHeight)
            {
                MaxLabelHeight = (int)setting.MaxHeight;
            }

            // Only a path to an existing file on disk is taken, and anything else keeps the
            // current IconPath. IconSource is not refreshed if it has already cached an image.
            if(!string.IsNullOrEmpty(setting.Icon) && File.Exists(setting.Icon))
            {
                IconPath = setting.Icon;
            }

            if(setting.PaperGapTypes != null && setting.PaperGapTypes.Count > 0)
            {
                // This assigns the setting's own list, not a copy, so later changes to that list
                // also show up here.
                PaperTypes = setting.PaperGapTypes;
            }
        }


    }
}
