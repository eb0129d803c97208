/*
 * Base for per-series printer capability profiles: feature switches, size, speed and density
 * ranges, paper sensor and RFID types, and an icon. The constructor calls the virtual
 * InitializeDefaultProperty. This class sets the shared defaults there, and each subclass first
 * calls the base and then overrides its own values. LoadSetting can narrow or replace some of
 * those values afterwards. The icon is loaded lazily from IconPath on first access.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Common.Apps;
using RFID;

namespace Print.Series
{
    public abstract class PrinterSeries
    {
        private ImageSource _iconSource;
        public PrinterSeries()
        {
            // The call is virtual, so a subclass override runs before that subclass's constructor
            // body. An override can therefore rely only on field initializers, not on state set in
            // a constructor.
            InitializeDefaultProperty();
        }

        private bool _isNorlenexPrinter = true;

    

        public double DPI { get; protected set; }
        public PrinterSeriesType PrinterSeriesType { get;protected set; }
        public PaperDirection PaperDirection { get; protected set; }

        public bool IsRFIDEnabled { get; set; }

        public bool IsMutilColrEnabled { get; protected set; }
        public bool IsAutoWidthEnabled { get; protected set; }
        public bool IsAutoHeightEnabled { get; protected set; }
        public bool IsCarvingEnabled { get; protected set; }
        public bool IsAnyAngleRotateEnabled { get; protected set; }
        public bool IsDocumentDirectionEnabled { get; protected set; }
        public bool IsAutoCutEnabled { get; protected set; }
        public bool IsContentMarginEnabled { get; protected set; }
        public bool IsMarginEnabled { get; protected set; }
        public bool IsCableLabelEnabled { get; protected set; }
        public bool IsMirrorLabelEnabled { get; protected set; }
        public bool IsDocumentShapeEnabled { get; protected set; }
        public bool IsCombinationEnabled { get; protected set; }
        public bool IsElementFlipEnabled { get; protected set; }
        public bool IsRowSpaceEnabled { get; set; }
        public bool IsMultiRowAndColumnEnabled { get; set; }

        public string Name { get; set; }
        public string ID { get; protected set; }
        public string IconPath { get; set; }
        public ImageSource IconSource
        {
            get
            {
                // The image is cached on first read. If IconPath changes later, for example
                // through LoadSetting, the cached image does not change.
                if (_iconSource == null)
                {
                    _iconSource = GetIconSource();
                }
                return _iconSource;
            }
        }

        protected virtual ImageSource GetIconSource()
        {
           // The URI kind accepts either a pack URI or a plain file path, which is what
           // LoadSetting may assign.
           return  new BitmapImage(new Uri(IconPath, UriKind.RelativeOrAbsolute));
        }
        public PrintPosition PaperPosition { get; protected set; }
        public PrintCmdMode PrintCmdMode { get; protected set; }
        public double MaxPrintWidth { get; protected set; }
        public double MinPrintWidth { get; protected set; }

        public double MinPageMargin { get; protected set; }
        public double MaxPageMargin { get; protected set; }

        /// <summary>
        /// Set to 50 by the base and overridden by most series.
        /// </summary>
        public double DefaultWidth { get; protected set; }

        /// <summary>
        /// Not set by the base defaults, so it stays 0 unless a series assigns it. Each series in
        /// these files sets it.
        /// </summary>
        public double DefaultHeight { get; protected set; }

        public int MaxLabelWidth { get; protected set; }
        public int MaxLabelHeight { get; protected set; }

        public int MinLabelWidth {  get;protected set; }
        public int MinLabelHeight { get; protected set; }

        public bool IsForcePrintWidth { get; protected set; }
        public int DefaultSpeed { get; protected set; }

        public int MinSpeed { get; protected set; }
        public int MaxSpeed { get; protected set; }

        public int DefaultDensity { get; protected set; }

        public int MinDensity { get; protected set; }
        public int MaxDensity { get; protected set; }


        public virtual List<string> GetPrinters()
        {
            return new  List<string>();
        }
        public void LoadSetting(PrinterSeriesSetting setting)
        {
            // A minimum is applied only when it is above 0. Values are cast to int, which
            // truncates, so 12.7 becomes 12.
            if (setting.MinWidth > 0) MinLabelWidth = (int)setting.MinWidth;
            if (setting.MinHeight > 0) MinLabelHeight = (int)setting.MinHeight;
            // Each maximum is checked against the minimum that may have just been updated. For
            // example, MinWidth 20 with MaxWidth 15 gives MinLabelWidth 20 and leaves
            // MaxLabelWidth unchanged.
            if (setting.MaxWidth > MinLabelWidth) MaxLabelWidth = (int)setting.MaxWidth;
            if (setting.MaxHeight > MinLabelHeight) MaxLabelHeight = (int)setting.MaxHeight;
            //IconPath
            if (!string.IsNullOrEmpty(setting.Icon) && System.IO.File.Exists(setting.Icon))
            {
                // Takes effect only if the icon has not been read yet, because IconSource caches
                // its first image.
                IconPath = setting.Icon;
            }
            if (setting.PaperGapTypes != null && setting.PaperGapTypes.Count > 0)
            {
                // Assigns the setting's own list object, so later changes to that list are visible
                // here.
                PaperTypes = setting.PaperGapTypes;
            }
        }

        /// <summary>
        /// Protected and assigned only by subclasses. The base never sets them, so a series that
        /// skips them keeps 0.
        /// </summary>
        protected int DefaultMarginLeft { get; set; }
        protected int DefaultMarginTop { get; set; }

        /// <summary>
        /// 输出的角度
        /// </summary>
        public double OutPutAngle { get; protected set; }

        protected virtual void InitializeDefaultProperty()
        {
            // Shared defaults for every series. Subclasses call this first and then override what
            // differs.
            DPI = 203.0;
            IsAnyAngleRotateEnabled = true;
            IsCableLabelEnabled =true;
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
            DefaultDensity = 6;

            // Builds a pack URI under the Print assembly. The file path part comes from
            // AppResHelper.
            IconPath = string.Format("{0}{1}", appResStr, Common.Apps.AppResHelper.CombinePathWithAttachAppCode("Images/", "T3200.png"));

            IsRFIDEnabled = false;

            // Both drag options start off. PT3100Series is the series here that turns width
            // dragging on.
            IsDragWidthEnable = false;
            IsDragHeightEnable = false;
        }


        const string appResStr = "pack://application:,,,/Print;component/";


        /// <summary>
        /// Returns every whole value from MinSpeed to MaxSpeed inclusive. The base range of 1 to 5
        /// gives five values; if Min exceeds Max, the list is empty.
        /// </summary>
        public virtual List<int> GetSelectableSpeeds()
        {
            var speeds = new List<int>();
            for (int i = MinSpeed; i <= MaxSpeed; i++)
            {
                speeds.Add(i);
            }
            return speeds;
        }

        /// <summary>
        /// Same inclusive range over density. The base range of 1 to 15 gives 15 values, and
        /// WidePrinterSeries's 0 to 18 gives 19.
        /// </summary>
        public virtual List<int> GetSelectableDensity()
        {
            var speeds = new List<int>();
            for (int i = MinDensity; i <= MaxDensity; i++)
            {
                speeds.Add(i);
            }
            return speeds;
        }

        /// <summary>
        /// 当前型号支持的纸张传感器类型(黑标，间隙,透射。。。）
        /// </summary>
        public List<PaperGapType> PaperTypes { get; protected set; }

        /// <summary>
        /// 当前支持的RFID类型
        /// </summary>
        public List<RFIDType> RFIDTypes { get; protected set; }

        /// <summary>
        /// Defaults to true through the field initializer. Subclasses may override it.
        /// </summary>
        public virtual bool IsNorlenexPrinter
        {
            get { return _isNorlenexPrinter; }
            set { _isNorlenexPrinter = value; }
        }

        public bool IsDragWidthEnable { get;  set; }

        public bool IsDragHeightEnable { get; set; }
    }
}
