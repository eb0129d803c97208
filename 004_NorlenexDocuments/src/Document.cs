/*
 * The root of a serialized label document. It holds the size and unit, the list of elements, an
 * optional external DataTable, and the settings for layout, margins and mirroring. The XmlInclude
 * list registers every concrete element and binding type with XmlSerializer, so values declared as
 * an abstract base can be written and read back as their real type. The constructor sets defaults
 * only for the unit and the row and column grid.
 */
using System;
using System.Collections.Generic;

using System.Xml.Serialization;
using System.Data;
using Norlenex.Documents.DataBindings;
using Norlenex.Documents.Elements.DateTimes;
using Norlenex.Documents.Elements.Codes;
using Norlenex.Documents.Elements.Image;
using Norlenex.Documents.Elements.Paths;
using Norlenex.Documents.Elements.Tables;
using Norlenex.Documents.Elements;
using Norlenex.Documents.Elements.Terminals;

namespace Norlenex.Documents
{
    // XmlSerializer can handle only the derived types listed here, so a new element type must be
    // added to this list and to the matching list on DocumentElement.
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
        // Starts with an empty element list, millimetres as the unit, and a one-row, one-column
        // layout with both spacings at 2; Width and Height stay 0 until set.
        public Document()
        {
            Elements = new List<DocumentElement>();
            this.Unit = DocumentSizeUnit.Millimeter;

            RowSpace = 2;
            RowCount = 1;
            ColumnCount = 1;
            ColumnSpace = 2;
        }

        // This Guid is a plain string with no default, unlike DocumentElement, which generates its
        // Guid in its constructor.
        public string Guid { get; set; }
        public string Name { get; set; }
        public DocumentSizeUnit Unit { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        // The list is settable, so after deserialization or reassignment it may not be the
        // instance the constructor created.
        public List<DocumentElement> Elements { get; set; }      

        /// <summary>
        /// 标签拼版导入的外部数据
        /// </summary>
        public DataTable ExternalData { get; set; }

        public string ExternalDataFileName { get; set; }


        #region 新服务端
        
        public double PageMargin { get; set; }
        public MirrorType MirrorType { get; set; }
        public bool IsCable { get; set; }
        public TailDirection TailDirection { get; set; }
        public double TailLength { get; set; }
        public int AutoIncreaseCount { get; set; }

        #endregion



        #region 旧服务端

        // The background image is stored inline as Base64 text, so it travels inside the same
        // serialized document.
        public string BackgroundImageBase64 { get; set; }

        public bool IsAutoWidth { get; set; }
        public bool IsAutoHeight { get; set; }

        public DocumentDirection DocumentDirection { get; set; }
        // XmlSerializer runs the constructor first, so a loaded document keeps the defaults of 2
        // and 1 for any of these four values that its XML leaves out.
        public double RowSpace { get; set; }
        public double ColumnSpace { get; set; }
        public int RowCount { get; set; }
        public int ColumnCount { get; set; }        

        public DocumentShape DocumentShape { get; set; }


        #region 内容边距

        // The four content margins have no defaults and start at 0.
        public double MarginLeft { get; set; }
        public double MarginTop { get; set; }
        public double MarginRight { get; set; }
        public double MarginBottom { get; set; }


        #endregion

        public RowColumnCombination RowColumnCombination { get; set; }

        // This is null unless assigned, since the constructor does not create a ContentBorder.
        public ContentBorder ContentBorder { get; set; }

        // The start and end page indexes both default to 0.
        public int PageStartIndex { get; set; }
        public int PageEndIndex { get; set; }

        #endregion

        // Virtual, so a subclass may override it; when left unset it is null.
        public virtual string Version
        {
            get;
            set;
        }
    }   
}
