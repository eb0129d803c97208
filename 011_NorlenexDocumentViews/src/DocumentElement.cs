/*
 * Abstract data model shared by all document elements. It holds position, size, rotation, stacking
 * order, print and carve flags, mirroring, colours and an optional data binding. The model is
 * serialised to XML through this base type.
 */
using System;
using System.Reflection.Metadata;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Norlenex.Document.Views.DataBindings;
using Norlenex.Document.Views.DateTimes;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.Elements.Codes;
using Norlenex.Document.Views.Elements.Paths;
using Norlenex.Document.Views.Elements.Tables;
using Norlenex.Document.Views.Elements.Terminals;
using Norlenex.Document.Views.Image;
using Norlenex.Document.Views.ViewModels;
using Norlenex.Documents.Elements.Codes;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Document.Views;

// Registers the derived element and binding types with `XmlSerializer`, so an object typed as
// `DocumentElement`, or its `DataBinding`, can be written and read back as its concrete type. Any
// new subclass must be added here to serialise.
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
    /// <summary>
    /// New elements are printed and carved by default, get a fresh `Guid`, and start with the given
    /// background and foreground colour strings.
    /// </summary>
    public DocumentElement()
    {
        IsPrint = true;
        IsCarve = true;
        Guid = System.Guid.NewGuid().ToString();
        Background = "00ffffff";
        Foreground = "ff000000";
    }
    /// <summary>
    /// Not written to XML, so on deserialisation the constructor assigns a new `Guid`. An element's
    /// identity does not survive a save and reload.
    /// </summary>
    [XmlIgnore]
    public string Guid { get; set; }

    public double Width { get; set; }

    public double Height { get; set; }

    public double Left { get; set; }
    public double Top { get; set; }
    public double RotateAngle { get; set; }
    public int ZIndex { get; set; }
    public bool IsPrint { get; set; }
    public bool IsCarve { get; set; }
    public bool IsLocked { get; set; }
    public bool IsAntiWhite { get; set; }
    public bool IsHorizontalMirror { get; set; }
    public bool IsVerticalMirror { get; set; }
    public bool HasElementMirror { get; set; }
    public DataBinding DataBinding { get; set; }
    public string Background { get; set; }
    public string Foreground { get; set; }

    public bool IsPrintOrPreview { get; set; }
}
