/*
 * Turns a string into vector outline geometry. GetRows lays the text out into rows of
 * FormattedTextHolder through TextUtil, and GetTextGeometrys places each holder's glyph geometry
 * according to TextAlignment. GetPathGeometry splits those geometries into PathGeometry pieces and
 * scales them. It then either merges all the figures or unions them with outlines widened by the
 * given amount. Layout properties must be set beforehand, while Text is fixed at construction.
 */
using Avalonia;
using Avalonia.Media;
using Geometrys;
using norlenex.Util;

using System;
using System.Collections.Generic;
using System.Linq;
using norlenex.util;

namespace Norlenex.Document.Views.VectorElements;

public class TextOutLineBuilder
{
    /// <summary>
    /// Only Tolerance and the two scales get defaults. FontFamily stays null, and GetTextGeometrys
    /// reads FontFamily.Name, so FontFamily must be set before any geometry is built.
    /// </summary>
    public TextOutLineBuilder(string text)
    {
        
        Tolerance = 0.1;
        ScaleX = 1;
        ScaleY = 1;
        Text = text;
    }

    public double Tolerance { get; set; }
    public string Text { get; protected set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public double LineSpacing { get; set; }
    public double CharacterSpacing { get; set; }
    public TextAlignment TextAlignment { get; set; }
    public FontFamily FontFamily { get; set; }
    public double FontSize { get; set; }
    public double ScaleX { get; set; }
    public double ScaleY { get; set; }
    public bool IsItalics { get; set; }
    public bool IsBold { get; set; }
    public FontWeight FontWeight => IsBold ? FontWeight.Bold : FontWeight.Normal;
    public FontStyle FontStyle => IsItalics ? FontStyle.Italic : FontStyle.Normal;

    /// <summary>
    /// The width is that of the widest row, counted as holder widths plus CharacterSpacing between
    /// neighbours: widths 10, 12 and 8 with spacing 2 give 34. The height sums each row's
    /// first-holder height plus LineSpacing between rows, so every row needs at least one holder.
    /// </summary>
    public Size GetSize(List<List<FormattedTextHolder>> rows)
    {
        if (rows == null || rows.Count == 0) return new Size(0, 0);
        
        double actualWidth = 0;
        foreach (List<FormattedTextHolder> row in rows)
        {
            double w = row.Sum(r => r.Formatted.GetActualWidth()) + (row.Count - 1) * CharacterSpacing;
            if (w > actualWidth) actualWidth = w;
        }
        
        double actualHeight = rows.Sum(r => r.First().Formatted.GetActualHeight(r.First().Text, false)) + (rows.Count - 1) * LineSpacing;
        
        return new Size(actualWidth, actualHeight);
    }
    
    /// <summary>
    /// True only for non-null text that contains a line feed; a lone carriage return does not
    /// count.
    /// </summary>
    protected bool IsLineEnded(string text)
    {
        return text != null && text.Contains('\n');
    }

    public List<List<FormattedTextHolder>> GetRows()
    {
        List<List<FormattedTextHolder>> rows = TextUtil.GetRows(Width, Height,  Text, FontFamily, FontSize, CharacterSpacing, LineSpacing, Brushes.Black, FontStyle, FontWeight, FontStretch.Normal, TextDirection.Horizontal);
        
        return rows;
    }
    private List<PathGeometry> GetPathGeometries(IEnumerable<Geometry> geometries)
    {
        List<PathGeometry> pathGeometries = new List<PathGeometry>();
        foreach (var geometry in geometries)
        {
            pathGeometries.AddRange(GetPathGeometries(geometry));
        }

        return pathGeometries;
    }
    /// <summary>
    /// A PathGeometry is kept, a GeometryGroup is searched recursively, and any other geometry type
    /// contributes nothing.
    /// </summary>
    private List<PathGeometry> GetPathGeometries(Geometry geometry)
    {
        List<PathGeometry> pathGeometries = new List<PathGeometry>();
        if (geometry is PathGeometry)
        {
            pathGeometries.Add(geometry as PathGeometry);
        }
        else if(geometry is GeometryGroup)
        {
            foreach (var child in (geometry as GeometryGroup).Children)
            {
                pathGeometries.AddRange(GetPathGeometries(child));
            }
        }

        return pathGeometries;
    }

    public virtual List<Geometry> GetTextGeometrys()
    {
        List<Geometry> geometrys = new List<Geometry> ();
        Typeface typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch.Normal);
        
        List<List<FormattedTextHolder>> rows = GetRows();
        var fontFamily = new FontFamily(FontFamily.Name);
        double w = Width;
        double h = Height;

        // A single justified row spreads its holders across Width: with Width 100 and three
        // holders 20 wide, the gap is 20 and the holders start at 0, 40 and 80. A lone holder
        // makes the gap divide by zero, but the gap is only added after that holder, so it still
        // starts at 0.
        if (rows.Count == 1 && TextAlignment == TextAlignment.Justify)
        {
            List<FormattedTextHolder> holders = rows.First();
            double y = 0;
            double totalWidth = holders.Sum(r => r.Formatted.GetActualWidth());
            double spacing = (w - totalWidth) / (holders.Count - 1);
            double x = 0;
            for (int i = 0; i < holders.Count; i++)
            {
                FormattedTextHolder formattedText = holders[i];
                geometrys.Add(formattedText.Formatted.BuildGeometry(new Point(x, y)));
                x += formattedText.Formatted.GetActualWidth();
                x += spacing;
            }

            return geometrys;
        }
        double lineY = 0;
        foreach (List<FormattedTextHolder> row in rows)
        {
            double x = 0;
            // An empty row ends the layout, so rows after it produce no geometry.
            if (row.FirstOrDefault() == null) break;
            double underlineThickness = TextUtil.GetUnderlinePosition(typeface, FontSize);
            double baseline = row.First().Formatted.Baseline;
            double emSize = FontSize;

            // True is passed here where GetSize passes false, so the line advance and the measured
            // height use different GetActualHeight flags.
            var rowHeight = row.First().Formatted.GetActualHeight(row.First().Text, true);
            // Justify with more than one row is laid out left-aligned by this branch.
            if (TextAlignment == TextAlignment.Left || TextAlignment == TextAlignment.Justify)
            {
                foreach (var formattedTextHolder in row)
                {
                    formattedTextHolder.Formatted.BuildHighlightGeometry(new Point(x, lineY));
                    geometrys.Add(formattedTextHolder.Formatted.BuildGeometry(new Point(x, lineY)));
                    x += formattedTextHolder.Formatted.GetActualWidth();
                    x += CharacterSpacing;
                }
            }
            else if (TextAlignment == TextAlignment.Right)
            {
                // Walks the row backwards from Width and subtracts each width before placing the
                // holder, so the last holder ends exactly at Width.
                x = Width;
                for (int index= row.Count - 1; index >= 0; index--)
                {
                    var formattedTextHolder = row[index];
                    x -= formattedTextHolder.Formatted.GetActualWidth();
                    geometrys.Add(formattedTextHolder.Formatted.BuildGeometry(new Point(x, lineY)));
                    x -= CharacterSpacing;
                }
            }
            else
            {
                double width = row.Sum(i => i.Formatted.GetActualWidth()) + (row.Count - 1) * CharacterSpacing;
                // The row starts at half the unused width: a row 60 wide in a Width of 100 starts
                // at 20, and a row wider than Width starts at a negative x.
                x = (w - width) / 2;
                foreach (FormattedTextHolder formattedTextHolder in row)
                {
                    geometrys.Add(formattedTextHolder.Formatted.BuildGeometry(new Point(x, lineY)));
                    x += formattedTextHolder.Formatted.GetActualWidth();
                    x += CharacterSpacing;
                }
            }
            lineY += rowHeight;
            lineY += LineSpacing;
        }

        return geometrys;
    }

    
    /// <summary>
    /// Each input geometry is left carrying the ScaleTransform, and the returned list holds the
    /// GetOutlinedPathGeometry result of each.
    /// </summary>
    private List<PathGeometry> Scale(IEnumerable<PathGeometry> pathGeometries)
    {
        List<PathGeometry> geometries = new List<PathGeometry>();
        foreach (PathGeometry pathGeometry in pathGeometries)
        {
            pathGeometry.Transform = new ScaleTransform{ScaleX = ScaleX, ScaleY = ScaleY};
            geometries.Add(pathGeometry.GetOutlinedPathGeometry());
        }

        return geometries;
    }

    public PathGeometry GetPathGeometry(double widen = 0)
    {
        if (string.IsNullOrWhiteSpace(Text)) return new PathGeometry();
        List<PathGeometry> geometries = GetPathGeometries(GetTextGeometrys());
        geometries = Scale(geometries);
        // Only a widen of exactly 0 merges the figures into one geometry flattened at relative
        // tolerance 1. Any other value, a negative one included, goes to GetTextOutLine.
        if (widen == 0)
        {
            var pathGeometry = new PathGeometry();
            foreach (var geometry in geometries)
            {
                foreach (var figure in geometry.Figures)
                {
                    pathGeometry.Figures.Add(figure);
                }
            }
            pathGeometry = pathGeometry.GetFlattenedPathGeometry(1,norlenex.util.ToleranceType.Relative);
            return pathGeometry;
        }
        return GetTextOutLine(geometries, widen);
    }

    /// <summary>
    /// The result starts as every original figure and is then unioned with one widened outline at a
    /// time. The same CombinedGeometry is reused, and each pass converts back to a PathGeometry.
    /// </summary>
    private PathGeometry GetTextOutLine(List<PathGeometry> geometrys, double widen)
    {
        var outLineGeometries = new List<PathGeometry>();
        PathGeometry result = new PathGeometry();
        // The tolerance grows with widen but is capped at 1: with Tolerance 0.1, widen 2 gives 0.2
        // and widen 15 gives 1.
        var tolerance = Tolerance * widen;
        if (tolerance > 1) tolerance = 1;
        foreach (PathGeometry geometry in geometrys)
        {
            foreach (PathFigure pathFigure in geometry.Figures)
            {
                result.Figures.Add(pathFigure);
                // A stroke extends half its width on each side, so a pen widen * 2 wide adds widen
                // around the outline; for example, widen 2 gives a 4-wide pen. Round caps and
                // joins keep the corners rounded.
                var outline = (geometry.GetWidenedGeometry(new Pen(Brushes.Black, widen * 2){LineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round})
                    as PathGeometry).GetOutlinedPathGeometry();
                outline = RemoveInvalidPoints(outline);
                outLineGeometries.Add(outline);
            }
        }

        CombinedGeometry combinedGeometry = new CombinedGeometry();
        combinedGeometry.GeometryCombineMode = GeometryCombineMode.Union;
        var r = result;
        for (int i = 0; i < outLineGeometries.Count; i++)
        {
            combinedGeometry.Geometry1 = r;
            combinedGeometry.Geometry2 = outLineGeometries[i];
            r =  combinedGeometry.ConvertCombinedGeometryToPathGeometry().GetOutlinedPathGeometry();
        }
        result = r;
        result = result.GetFlattenedPathGeometry(tolerance, ToleranceType.Absolute);
        result = RemoveInvalidPoints(result);

        return result;
    }

    /// <summary>
    /// After simplification, only closed figures with more than four segments whose last segment
    /// ends at the start point are trimmed.
    /// </summary>
    private PathGeometry RemoveInvalidPoints(PathGeometry pathGeometry)
    {
        pathGeometry = new PathGeometryBuilder().GetSimplePathGeometry(pathGeometry);
        foreach (var figure in pathGeometry.Figures)
        {
            if (figure.Segments.Count > 4 && figure.IsClosed)
            {
                var lastPoint = figure.Segments.Last().GetEndPoint();
                var secondPoint = figure.Segments[1].GetEndPoint();
                if (lastPoint != null)
                {
                    // If the second segment also ends at the start, only the first segment is
                    // dropped.
                    if (Equals(figure.StartPoint, lastPoint.Value) &&  Equals(figure.StartPoint, secondPoint!.Value))
                    {
                        figure.Segments.RemoveAt(0);
                    }
                    else if (Equals(figure.StartPoint, lastPoint.Value))
                    {
                        // When the first segment's end equals the end of the second-to-last
                        // segment, the start moves to that point and four segments are removed.
                        // RemoveAt(0) shifts the list, so RemoveAt(1) drops the original third
                        // segment, and then the last two segments are removed.
                        if (Equals(figure.Segments[0].GetEndPoint()!.Value, figure.Segments[figure.Segments.Count - 2].GetEndPoint()!.Value))
                        {
                            figure.StartPoint = figure.Segments[0].GetEndPoint()!.Value;
                            figure.Segments.RemoveAt(0);
                            figure.Segments.RemoveAt(1);
                            figure.Segments.Remove(figure.Segments.Last());
                            figure.Segments.Remove(figure.Segments.Last());
                        }
                    }
                }
            }
        }

        return pathGeometry;
    }

    /// <summary>
    /// This overload is chosen over object.Equals because the Point arguments match exactly, and
    /// both coordinates must agree after rounding.
    /// </summary>
    private static bool Equals(Point point1, Point point2)
    {
        return Equals(point1.X, point2.X) && Equals(point1.Y, point2.Y);
    }
    private static bool Equals(double x, double y)
    {
        // Rounds both values to two decimals before comparing: 1.004 and 0.996 both become 1.00
        // and match, while 1.004 and 1.006 become 1.00 and 1.01 and do not.
        return Math.Round(x, 2) == Math.Round(y, 2);
    }
}
