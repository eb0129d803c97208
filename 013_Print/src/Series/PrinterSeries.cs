/*
 * Holds the capabilities and limits of a printer series: feature flags, DPI, label and print
 * sizes, speed and density ranges, paper and RFID types, line and table limits, and an icon. The
 * constructor calls the virtual InitializeDefaultProperty. Each override shown first calls the
 * base to set the shared defaults and then overwrites what differs. LoadSetting can later replace
 * label limits, icon and paper types from a settings object. Speed and density choices are built
 * from their min and max values, and IconSource builds its image lazily.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Common;
using RFID;
using Color = System.Windows.Media.Color;

namespace Print.Series
{
    public abstract class PrinterSeries
    {
        /// <summary>
        /// Cache behind IconSource. It is filled on the first read and kept even if IconPath
        /// changes later, so IconPath must be final before the icon is first shown.
        /// </summary>
        private ImageSource _iconSource;

        public PrinterSeries()
        {
            // Runs the most derived override before any subclass constructor body, so overrides
            // must not rely on state set in those bodies.
            InitializeDefaultProperty();
        }

        /// <summary>
        /// The base sets 203, and the carving and tube-marking series raise it to 300.
        /// </summary>
        public double DPI { get; protected set; }

        public PrinterSeriesType PrinterSeriesType { get; protected set; }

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
                // Only the first read calls GetIconSource, and every later read returns that same
                // image object.
                if (_iconSource == null)
                {
                    _iconSource = GetIconSource();
                }
                return _iconSource;
            }
        }

        /// <summary>
        /// RelativeOrAbsolute lets IconPath hold either a pack URI, as the defaults do, or a file
        /// path stored by LoadSetting.
        /// </summary>
        protected virtual ImageSource GetIconSource()
        {
            return new BitmapImage(new Uri(IconPath, UriKind.RelativeOrAbsolute));
        }

        public PrintPosition PaperPosition { get; protected set; }


        public PrintCmdMode PrintCmdMode { get; protected set; }

        public double MaxPrintWidth { get; protected set; }

        /// <summary>
        /// 最小打印宽度。
        /// </summary>
        public double MinPrintWidth { get; protected set; }

        public double MinPageMargin { get; protected set; }

        public double MaxPageMargin { get; protected set; }

        public double DefaultMargin { get; protected set; }

        public double DefaultWidth { get; protected set; }

        public double DefaultHeight { get; protected set; }

        public Int32 MaxLabelWidth { get; protected set; }

        public Int32 MaxLabelHeight { get; protected set; }

        public Int32 MinLabelWidth { get; protected set; }

        public Int32 MinLabelHeight { get; protected set; }

        public bool IsForcePrintWidth { get; protected set; }

        public int DefaultSpeed { get; protected set; }

        public int MinSpeed { get; protected set; }

        public int MaxSpeed { get; protected set; }

        public int DefaultDensity { get; protected set; }

        public int MinDensity { get; protected set; }

        public int MaxDensity { get; protected set; }

        /// <summary>
        /// Margins are visible to subclasses only. The base never sets them, so a series that
        /// leaves them alone keeps 0.
        /// </summary>
        protected int DefaultMarginLeft { get; set; }

        protected int DefaultMarginTop { get; set; }

        /// <summary>
        /// The base list has four entries. Series that offer fewer build a new list, and
        /// LoadSetting may swap in the setting's list.
        /// </summary>
        public List<PaperGapType> PaperTypes { get; protected set; }

        public double OutPutAngle { get; protected set; }

        /// <summary>
        /// 获取或设置 是否可以拖动宽度。
        /// </summary>
        public bool IsDragWidthEnable { get; set; }

        /// <summary>
        /// 获取或设置 是否可以拖动高度。
        /// </summary>
        public bool IsDragHeightEnable { get; set; }

        /// <summary>
        /// 设置文档模式下，打印机能打印的RFID类型
        /// </summary>
        public List<RFIDType> RFIDTypes { get; protected set; }

        /// <summary>
        /// 获取或设置 是否普印机。
        /// </summary>
        public bool IsNorlenexPrinter { get; set; }

        /// <summary>
        /// true代表支持文本填充
        /// </summary>
        public bool IsFillTextEnable { get; set; }

        /// <summary>
        /// 文本行间距最大值
        /// </summary>
        public double MaxLineSpacing { get; set; }

        /// <summary>
        /// 文本字符间距最大值
        /// </summary>
        public double MaxCharacterSpacing { get; set; }

        /// <summary>
        /// 直线虚线度最小值
        /// </summary>
        public double LineStrokeDashMinValue { get; set; }

        /// <summary>
        /// 直线虚线度最大值
        /// </summary>
        public double LineStrokeDashMaxValue { get; set; }

        /// <summary>
        /// 直线虚线度默认值
        /// </summary>
        public double LineStrokeDashDefaultValue { get; set; }

        /// <summary>
        /// 直线虚线度最大位数
        /// </summary>
        public double LineStrokeDashMaxDigitsCount { get; set; }

        /// <summary>
        /// 图形线宽最小值
        /// </summary>
        public double ShapeStrokeThicknessMinValue { get; set; }

        /// <summary>
        /// 图形线宽最大值
        /// </summary>
        public double ShapeStrokeThicknessMaxValue { get; set; }

        /// <summary>
        /// 图形线宽默认值
        /// </summary>
        public double ShapeStrokeThicknessDefaultValue { get; set; }

        /// <summary>
        /// 表格线宽最小值
        /// </summary>
        public double TableStrokeThicknessMinValue { get; set; }

        /// <summary>
        /// 表格线宽最大值
        /// </summary>
        public double TableStrokeThicknessMaxValue { get; set; }

        /// <summary>
        /// 表格行数最大值
        /// </summary>
        public int TableRowCountMaxValue { get; set; }

        /// <summary>
        /// 表格列数最大值
        /// </summary>
        public int TableColumnCountMaxValue { get; set; }

        /// <summary>
        /// The base returns an empty list. The series with known models override it and build a new
        /// list of model names on every call.
        /// </summary>
        public virtual List<string> GetPrinters()
        {
            return new List<string>();
        }

        /// <summary>
        /// 加载设置
        /// </summary>
        /// <param name="setting"></param>
        public void LoadSetting(PrinterSeriesSetting setting)
        {
            // The setting must not be null. A minimum of zero or less leaves the current value,
            // and a positive one replaces it after the cast to int.
            if (setting.MinWidth > 0) MinLabelWidth = (int)setting.MinWidth;
            if (setting.MinHeight > 0) MinLabelHeight = (int)setting.MinHeight;
            // Each maximum is checked against the minimum already updated above. With MinWidth 20
            // and MaxWidth 15, the minimum becomes 20 and the old maximum stays, even if it is
            // below 20.
            if (setting.MaxWidth > MinLabelWidth) MaxLabelWidth = (int)setting.MaxWidth;
            if (setting.MaxHeight > MinLabelHeight) MaxLabelHeight = (int)setting.MaxHeight;
            // Only a path to an existing file is taken, and it changes the icon only if IconSource
            // has not been read yet.
            if (!string.IsNullOrEmpty(setting.Icon) && File.Exists(setting.Icon))
            {
                IconPath = setting.Icon;
            }
            // A null or empty list keeps the current paper types. Otherwise the setting's own list
            // object is stored, so later changes to it show through here.
            if (setting.PaperGapTypes != null && setting.PaperGapTypes.Count > 0)
            {
                PaperTypes = setting.PaperGapTypes;
            }
        }

        /// <summary>
        /// Overrides call this first and then overwrite what differs. DefaultHeight, DefaultMargin,
        /// the page margins and several flags such as auto width are not set here, so they stay 0
        /// or false unless a series sets them.
        /// </summary>
        protected virtual void InitializeDefaultProperty()
        {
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
            // Starts empty, so RFID types exist only where a series adds them.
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
            // Speeds run from 1 to 5 with a default of 3, and densities from 1 to 15 with a
            // default of 6. The two selectable-value methods enumerate these ranges.
            DefaultDensity = 6;
            IconPath = @"pack://application:,,,/Print;component/" + Common.Apps.AppResHelper.CombinePathWithAttachAppCode(@"Images/", @"T3200.png", "App", true);
            IsRFIDEnabled = false;
            IsDragWidthEnable = false;
            IsDragHeightEnable = false;
            IsNorlenexPrinter = true;
            IsFillTextEnable = true;
            MaxLineSpacing = 99;
            MaxCharacterSpacing = 99;
            LineStrokeDashMinValue = 0.1;
            LineStrokeDashMaxValue = 99;
            LineStrokeDashDefaultValue = 10;
            LineStrokeDashMaxDigitsCount = 1;
            ShapeStrokeThicknessMinValue = 0;
            ShapeStrokeThicknessMaxValue = 100;
            ShapeStrokeThicknessDefaultValue = 1;
            TableStrokeThicknessMinValue = 0;
            TableStrokeThicknessMaxValue = 99;
            TableRowCountMaxValue = 20;
            TableColumnCountMaxValue = 20;
        }

        /// <summary>
        /// Returns every whole number from MinSpeed through MaxSpeed, so the base 1 to 5 gives five
        /// entries. A minimum above the maximum gives an empty list.
        /// </summary>
        public virtual List<int> GetSelectableSpeeds()
        {
            var list = new List<int>();
            for (int i = MinSpeed; i <= MaxSpeed; i++)
            {
                list.Add(i);
            }
            return list;
        }

        /// <summary>
        /// Same pattern for density: the base 1 to 15 yields 15 entries, and the carving range 0 to
        /// 18 yields 19.
        /// </summary>
        public virtual List<int> GetSelectableDensity()
        {
            var list = new List<int>();
            for (int i = MinDensity; i <= MaxDensity; i++)
            {
                list.Add(i);
            }
            return list;
        }
    }
}
