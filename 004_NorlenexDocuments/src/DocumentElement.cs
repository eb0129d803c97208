/*
 * The abstract base for everything placed on a document. It holds position, size, rotation and
 * stacking order, the print, carve, lock and mirror flags, the colours, and an optional data
 * binding. Subclasses only add their own properties on top of this shared state. The XmlInclude
 * list lets a List<DocumentElement> serialize each item as its concrete type, including the
 * concrete binding types.
 */
using System;
using System.Xml.Serialization;
using Norlenex.Documents.DataBindings;
using Norlenex.Documents.Elements.Tables;
using Norlenex.Documents.Elements;
using Norlenex.Documents.Elements.Codes;
using Norlenex.Documents.Elements.Image;
using Norlenex.Documents.Elements.DateTimes;
using Norlenex.Documents.Elements.Paths;
using Norlenex.Documents.Elements.Terminals;

namespace Norlenex.Documents
{
    // An element subclass missing from this list cannot be written out when it sits in a
    // collection typed as DocumentElement.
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
    [XmlInclude(typeof(AutoIncreaseDataBinding))]
    [XmlInclude(typeof(ExternalDataBinding))]
    [XmlInclude(typeof(SVGElement))]
    [XmlInclude(typeof(SerialNumber))]
    [XmlInclude(typeof(TerminalPanelElement))]
    [XmlInclude(typeof(Terminal))]
    public abstract class DocumentElement
    {
        public DocumentElement()
        {
            IsPrint = true; IsCarve = true;
            // Every new instance gets a fresh random Guid, including one built during
            // deserialization; because Guid is XmlIgnore'd, a saved and reloaded element has a
            // different Guid.
            Guid = System.Guid.NewGuid().ToString();

            // Colours are eight-digit ARGB hex strings: the background's 00 alpha makes it fully
            // transparent white, and the foreground's ff alpha makes it opaque black.
            Background = "00ffffff";
            Foreground = "ff000000";
        }

        [XmlIgnore]
        public string Guid { get; set; }


        public double Width { get; set; }
        public double Height { get; set; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double RotateAngle { get; set; }
        public int ZIndex { get; set; }

        public bool IsPrint {get;set;}
        public bool IsCarve { get; set; }
        public bool IsLocked { get; set; }

        public bool IsAntiWhite { get; set; }
        public bool IsHorizontalMirror { get; set; }
        public bool IsVerticalMirror { get; set; }

        public bool HasElementMirror { get; set; }

        // The binding is null unless assigned; its declared type is abstract, so serialization
        // depends on the binding types listed above.
        public DataBinding DataBinding { get; set; }

        public string Background { get; set; }
        public string Foreground { get; set; }

    }
}
