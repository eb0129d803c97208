/*
 * Declares the contract for anything that holds a list of document elements, and registers with
 * XmlSerializer the concrete shape, code, image, date, table cell, terminal and external data
 * binding types it should recognize when reading or writing that content.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Norlenex.Documents.DataBindings;
using Norlenex.Documents.Elements.Codes;
using Norlenex.Documents.Elements.DateTimes;
using Norlenex.Documents.Elements.Image;
using Norlenex.Documents.Elements.Paths;
using Norlenex.Documents.Elements.Tables;
using Norlenex.Documents.Elements.Terminals;
using Norlenex.Document.Views;
using Norlenex.Document.Views.DataBindings;
using Norlenex.Document.Views.DateTimes;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.Elements.Codes;
using Norlenex.Document.Views.Elements.Paths;
using Norlenex.Document.Views.Elements.Tables;
using Norlenex.Document.Views.Elements.Terminals;
using Norlenex.Document.Views.Image;

namespace Norlenex.Documents.Elements
{
	// XmlSerializer only knows the subtypes it is told about, so a new element class that is not
	// listed here is not registered by this declaration; the blank lines only group related
	// shapes.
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

    [XmlInclude(typeof(TerminalPanelElement))]
    [XmlInclude(typeof(Terminal))]

    public interface IElementsPanel
	{
		// Get-only, so implementers expose one list that callers add to and remove from in place
		// rather than replacing it with a new one.
		List<DocumentElement> Elements { get; }
	}
}
