/*
 * Serializable description of a label document. It holds page size and unit, margins, a row and
 * column grid, print range indexes, optional external data and the list of elements drawn on the
 * page. The class holds data only; the constructor defaults are its only logic. The XmlInclude
 * list lets XmlSerializer write and read the concrete element and binding types found under a
 * document, so each derived type that can appear there has to be listed.
 */
using System.Collections.Generic;
using Norlenex.Document.Views.Elements;
using System.Data;
using System;
using Norlenex.Document.Views.Elements.Paths;
using Avalonia.Media;
using Norlenex.Document.Views.DateTimes;
using Norlenex.Document.Views.Elements.Codes;
using Avalonia;
using Norlenex.Document.Views.Image;
using Norlenex.Document.Views.Elements.Tables;
using Norlenex.Document.Views.DataBindings;
using norlenex.Util;
using Norlenex.Document.Views.Elements.Terminals;
using System.Xml.Serialization;
using Norlenex.Documents;
using Norlenex.Documents.Elements.Codes;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Document.Views.Documents
{
    // XmlSerializer recognises a derived type only when it is told about it, so serializing a
    // Document that holds an unlisted element type throws. ExternalDataBinding derives from
    // DataBinding rather than from an element type, and it is listed so that a binding reached
    // from the document can be written and read as well.
    [XmlInclude(typeof(TextElement))]
    [XmlInclude(typeof(ImageElement))]
    [XmlInclude(typeof(DateTimeElement))]
    [XmlInclude(typeof(RegularPolygonElement))]
    [XmlInclude(typeof(BarCodeElement))]
    [XmlInclude(typeof(TwoDimensionalCodeElement))]
    [XmlInclude(typeof(ArrowElement))]
    [XmlInclude(typeof(EllipseElement))]
    [XmlInclude(typeof(LineElement))]
    [XmlInclude(typeof(RectangleElement))]
    [XmlInclude(typeof(TableElement))]
    [XmlInclude(typeof(TableCell))]
    [XmlInclude(typeof(ExternalDataBinding))]
    [XmlInclude(typeof(CombinationElement))]
    [XmlInclude(typeof(RingElement))]
    [XmlInclude(typeof(ArcElement))]
    [XmlInclude(typeof(ArchElement))]
    [XmlInclude(typeof(BracketsElement))]
    [XmlInclude(typeof(ChordElement))]
    [XmlInclude(typeof(ConeElement))]
    [XmlInclude(typeof(CornerMaskElement))]
    [XmlInclude(typeof(CrescentElement))]
    [XmlInclude(typeof(CrossElement))]
    [XmlInclude(typeof(FrameElement))]
    [XmlInclude(typeof(HeartElement))]
    [XmlInclude(typeof(LShapeElement))]
    [XmlInclude(typeof(NoSymbolElement))]
    [XmlInclude(typeof(ParallelogramElement))]
    [XmlInclude(typeof(SectorElement))]
    [XmlInclude(typeof(StarElement))]
    [XmlInclude(typeof(TrapezoidElement))]
    [XmlInclude(typeof(TriangleElement))]
    [XmlInclude(typeof(TShapeElement))]
    [XmlInclude(typeof(UShapeElement))]
    [XmlInclude(typeof(LineWithCapsElement))]
    [XmlInclude(typeof(SVGElement))]
    [XmlInclude(typeof(SerialNumber))]
    [XmlInclude(typeof(TerminalPanelElement))]
    [XmlInclude(typeof(Terminal))]
    public class Document
    {
        // The defaults are an empty element list, millimetres, a 1 by 1 grid and a spacing of 2
        // for rows and columns. Every other member starts at its type default, so Guid and Name
        // are null and the margins and page indexes are 0 until they are set.
        public Document()
        {
            this.Elements = new List<DocumentElement>();
            this.Unit = DocumentSizeUnit.Millimeter;
            this.RowSpace = 2;
            this.RowCount = 1;
            this.ColumnCount = 1;
            this.ColumnSpace = 2;
        }

        /// <summary>
        /// 唯一标识
        /// </summary>
        public string Guid
        {
            get;
            set;
        }

        /// <summary>
        /// 文档名
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// 文档大小单位
        /// </summary>
        public DocumentSizeUnit Unit
        {
            get;
            set;
        }

        /// <summary>
        /// 宽
        /// </summary>
        public double Width
        {
            get;
            set;
        }

        /// <summary>
        /// 高
        /// </summary>
        public double Height
        {
            get;
            set;
        }

        /// <summary>
        /// 操作元素
        /// </summary>
        public List<DocumentElement> Elements
        {
            // XmlSerializer writes and reads the elements in list order, so that order is kept
            // across a save and a load.
            get;
            set;
        }

        /// <summary>
        /// 外部数据表
        /// </summary>
        public DataTable? ExternalData
        {
            get;
            set;
        }

        /// <summary>
        /// 外部数据文件名
        /// </summary>
        public string? ExternalDataFileName
        {
            get;
            set;
        }

        /// <summary>
        /// 页面外边距
        /// </summary>
        public double PageMargin
        {
            get;
            set;
        }

        /// <summary>
        /// 镜像
        /// </summary>
        public MirrorType MirrorType
        {
            get;
            set;
        }

        /// <summary>
        /// 是否线缆
        /// </summary>
        public bool IsCable
        {
            get;
            set;
        }

        /// <summary>
        /// 收尾方向
        /// </summary>
        public TailDirection TailDirection
        {
            get;
            set;
        }

        /// <summary>
        /// 收尾长度
        /// </summary>
        public double TailLength
        {
            get;
            set;
        }

        /// <summary>
        /// 外部数据自增次数。用于开启数据绑定后控制打印纸张的张数，
        /// 例如，外部数据绑定了“彩码序列”列，该方法控制打印张数。
        /// </summary>
        public int AutoIncreaseCount
        {
            get;
            set;
        }

        /// <summary>
        /// 背景图像的base64
        /// </summary>
        public string? BackgroundImageBase64
        {
            get;
            set;
        }

        /// <summary>
        /// 宽度是否自动扩展
        /// </summary>
        public bool IsAutoWidth
        {
            get;
            set;
        }

        /// <summary>
        /// 高度是否自动扩展
        /// </summary>
        public bool IsAutoHeight
        {
            get;
            set;
        }

        /// <summary>
        /// 文档的打印方向
        /// </summary>
        public DocumentDirection DocumentDirection
        {
            get;
            set;
        }

        /// <summary>
        /// 行距
        /// </summary>
        public double RowSpace
        {
            get;
            set;
        }

        /// <summary>
        /// 列距
        /// </summary>
        public double ColumnSpace
        {
            get;
            set;
        }

        /// <summary>
        /// 行数
        /// </summary>
        public int RowCount
        {
            get;
            set;
        }

        /// <summary>
        /// 列数
        /// </summary>
        public int ColumnCount
        {
            get;
            set;
        }

        /// <summary>
        /// 文档形状
        /// </summary>
        public DocumentShape DocumentShape
        {
            get;
            set;
        }

        /// <summary>
        /// 文档左外边距
        /// </summary>
        public double MarginLeft
        {
            get;
            set;
        }

        /// <summary>
        /// 文档顶部外边距
        /// </summary>
        public double MarginTop
        {
            get;
            set;
        }

        /// <summary>
        /// 文档右侧外边距
        /// </summary>
        public double MarginRight
        {
            get;
            set;
        }
        /// <summary>
        /// 文档底部外边距
        /// </summary>
        public double MarginBottom
        {
            get;
            set;
        }

        /// <summary>
        /// 标签打印形式
        /// </summary>
        public RowColumnCombination RowColumnCombination
        {
            get;
            set;
        }

        /// <summary>
        /// 内容区边框
        /// </summary>
        public ContentBorder? ContentBorder
        {
            get;
            set;
        }

        /// <summary>
        /// 标签打印起始索引
        /// </summary>
        public int PageStartIndex
        {
            get;
            set;
        }

        /// <summary>
        /// 标签打印结束索引
        /// </summary>
        public int PageEndIndex
        {
            get;
            set;
        }

        /// <summary>
        /// 版本号
        /// </summary>
        public virtual string? Version
        {
            // Virtual, so a derived document can supply its own value.
            get;
            set;
        }

        /// <summary>
        /// 是否是打印预览(而非编辑预览)
        /// </summary>
        public bool IsPrintOrPreview
        {
            get;
            set;
        }
    }
}
