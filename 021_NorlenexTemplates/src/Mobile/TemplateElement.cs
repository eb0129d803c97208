/*
 * Defines the element kinds of a label and the element record itself, which is one entry of a
 * template's element list. TemplateElement is a flat bag of properties for every kind: text and
 * font settings, barcodes, images, lines and shapes, time formats, serial numbering and tables.
 * Settings that a given kind may omit are nullable. Table cells and merged ranges live in nested
 * TableCell and MergeInfo lists.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Norlenex.Templates.Mobile
{
    /// <summary>
    /// The numeric values match the int stored in TemplateElement.type. TemplateUpgrade treats type
    /// 1 (Text) as text when it adjusts font size and top offset.
    /// </summary>
    public enum TemplateElementType
    {
        Text = 1,
        BarCode = 2,
        TwoDimensionalCode = 3,
        Image = 4,
        Table = 5,
        Line = 6,
        Path = 7,
        Logo = 8,
        Time = 9,
        RFID = 10,
        Combination = 11,
        TerminalStrip = 14,
        SerialNumber = 15,
        Border = 16,
        Symbol = 17
    }

    /// <summary>
    /// 模板元素
    /// </summary>
    public class TemplateElement
    {
        /// <summary>
        /// Elements are printable by default (isPrint 1), and four string fields start empty
        /// instead of null.
        /// </summary>
        public TemplateElement()
        {
            isPrint = 1;
            dataSourceColName = string.Empty;
            familyName = string.Empty;
            tempBitmap = string.Empty;
            imageUrlString = string.Empty;
        }

        /// <summary>
        /// Kept in memory only; JsonIgnore drops it from serialized output.
        /// </summary>
        [JsonIgnore]
        public String Guid { get; set; }

        /// <summary>
        /// Holds a TemplateElementType value as a plain int, so numbers outside the enum still
        /// deserialize.
        /// </summary>
        public int type { get; set; }

        /// <summary>
        /// Element text. TemplateUpgrade reads it under the key _content to measure the text
        /// height.
        /// </summary>
        public string _content { get; set; }

        /// <summary>
        /// This field and the orderNumber fields below are public fields, not properties, and
        /// Json.NET's default serialization still picks them up.
        /// </summary>
        public int tSerialNumber;

        public double width { get; set; }

        public double height { get; set; }

        public double left { get; set; }

        public double top { get; set; }

        public int isLock { get; set; }

        /// <summary>
        /// Older templates may carry isIgnoredWhenPrinting instead, and TemplateUpgrade moves that
        /// value into this key.
        /// </summary>
        public int isPrint { get; set; }

        public double rate { get; set; }

        public int? zIndex { get; set; }

        public string background { get; set; }

        public string foreground { get; set; }

        public int? isCarve { get; set; }

        public int isHorizontalMirror { get; set; }

        public int isVerticalMirror { get; set; }

        public int hasElementMirror { get; set; }

        public int? isAntiWhite { get; set; }

        public int? datamode { get; set; }

        public double? ddStep { get; set; }

        public string dataSourceColName { get; set; }

        public int? dataSourceColIndex { get; set; }

        public int? fontBlod { get; set; }

        public int? IsPrintColumnHeader { get; set; } = 0;

        /// <summary>
        /// Font size. TemplateUpgrade divides old text sizes by 1.33, and it falls back to 12 for
        /// measuring when the size is missing.
        /// </summary>
        public double? fontIndex { get; set; }

        public string familyName { get; set; }

        public int? fontUnderline { get; set; }

        public int? fontItalic { get; set; }

        public int? fontDelete { get; set; }

        public int? textMode { get; set; }

        public double? textRowSpace { get; set; }

        public double? textCellSpace { get; set; }

        /// <summary>
        /// Integer code. TemplateUpgrade sets top alignment here for old text elements that lack a
        /// value.
        /// </summary>
        public int? VerticalAlignment { get; set; }

        public int? fillRect { get; set; }
        public Double? textOutlineOffset { get; set; }

        public int? grayYZ { get; set; }

        public int? ImageMode { get; set; }
        public String tempBitmap { get; set; }

        public int? isblack { get; set; }

        public String imageUrlString { get; set; }

        public int? lockAspectRatio { get; set; }

        public int? encoding { get; set; }
        public int? textPlace { get; set; }

        public int? errorCorrectionLevel { get; set; }
        public int? codeSystem { get; set; }

        public double? lineWidth { get; set; }

        public int? lineType { get; set; }
        public int? lineStyle { get; set; }
        public double? lineSpace { get; set; }
        public int? isCarvingPath { get; set; }

        public int? cornerType { get; set; }

        public Double? rectRound { get; set; }

        public int? numberEdges { get; set; }

        public int? ArrowDirection { get; set; }

        public Double? arrowHeaderPercent { get; set; }
        public Double? arrowBodyWidthPercent { get; set; }
        public int? pointCount { get; set; }
        public int? startCapType { get; set; }
        public int? endCapType { get; set; }
        public Double? innerScale { get; set; }
        public Double? editPointPercent { get; set; }
        public Double? editPoint2Percent { get; set; }
        public Double? startAngle { get; set; }
        public Double? endAngle { get; set; }
        public int date_format { get; set; }
        public int time_format { get; set; }

        public string datedeviation { get; set; }

        public string timedeviation { get; set; }

        public int? rows { get; set; }

        public int? cols { get; set; }
        public int tSerialNumberMediaType;
        /// <summary>
        /// Serial-number style, prefix, suffix, start, end and interval are all stored as strings,
        /// not numbers.
        /// </summary>
        public string orderNumberStyle;
        public string orderNumberPrefix;
        public string orderNumberSuffix;
        public string orderNumberStarting;
        public string orderNumberEnd;
        public string orderNumberInterval;

        public string rowsHeight { get; set; }

        public double cellHeight { get; set; }

        public string cellWidth { get; set; }

        /// <summary>
        /// Cells of tables and terminal strips, plus merged ranges; these lists are null unless
        /// set.
        /// </summary>
        public List<TableCell> saveChildsStr { get; set; }

        public List<TableCell> terminalCellBeans { get; set; }

        public List<MergeInfo> mergeArrStr { get; set; }

        public string tExcelContent { get; set; }

        public int? tExcelState { get; set; }

        public string tExelName { get; set; }

        public string characterEncoding { get; set; }
        public int? isShowLogon { get; set; }

        /// <summary>
        /// 异形线缆
        /// </summary>
        public int terminalorientation;

        /// <summary>
        /// 字符镜像度数
        /// </summary>
        public int isCheek;

        /// <summary>
        /// 文本方向
        /// </summary>
        public int textDirection { get; set; }
    }
}
