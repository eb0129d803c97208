/*
 * Draws dashed alignment guides over a DocumentElementsEditPanel and provides static snapping
 * helpers for moving elements. The constructor appends the instance to the panel's children with
 * hit testing off, and Detach removes it. ShowMultiple replaces the vertical and horizontal line
 * lists with the output of the static GetVerticalGuideLines and GetHorizontalGuideLines generators
 * and requests a redraw. Hide empties those lists. OnRender removes duplicate lines, then draws
 * each one clipped to the span of the two rectangles that produced it. IsNeedSnap and Snap use no
 * instance state; they compute offsets with the looser SnapThreshold, while guide detection uses
 * the much tighter Precision.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Utils;

namespace Norlenex.Documents.Views.Edit.Adorners;

internal sealed class GuideLines : FrameworkElement
{
    private readonly DocumentElementsEditPanel _panel;

    private List<GuideLineInfo> _verticalGuideLines = new List<GuideLineInfo>();
    private List<GuideLineInfo> _horizontalGuideLines = new List<GuideLineInfo>();
    private readonly Dictionary<GuideLineType, Pen> _linePens = new Dictionary<GuideLineType, Pen>();

    /// <summary>
    /// Tolerance for treating two coordinates as aligned when building guide lines, far tighter
    /// than SnapThreshold.
    /// </summary>
    public const double Precision = 0.000001;

    //以SnapThreshold为阈值进行近似吸附
    public const double SnapThreshold = 0.5;

    /// <summary>
    /// Returns the current list object. ShowMultiple assigns a new list, so a reference taken
    /// earlier keeps the old contents.
    /// </summary>
    public IList<GuideLineInfo> VerticalLines => _verticalGuideLines;

    public IList<GuideLineInfo> HorizontalLines => _horizontalGuideLines;

    public GuideLines(DocumentElementsEditPanel panel)
    {
        _panel = panel;
        // A single dashed pen is shared by all three guide types, so they currently look
        // identical. Freezing it below makes it read-only.
        var linePen = new Pen(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6D65FF")), 0.2d);
        linePen.DashStyle = new DashStyle(new[] { 2.0, 3.5 }, 0.0);
        _linePens[GuideLineType.Normal] = linePen;
        _linePens[GuideLineType.Center] = linePen;
        _linePens[GuideLineType.Special] = linePen;
        foreach (var pen in _linePens.Values)
        {
            pen.Freeze();
        }

        // With hit testing off, mouse input passes through the guides to the elements beneath
        // them.
        IsHitTestVisible = false;
        //添加到容器末尾
        _panel.Children.Add(this);
    }


    public void ShowMultiple(Rect startBounds, double panelCX, double panelCY, IEnumerable<Rect> endBoundsEnumeable)
    {
        // Materialises the lazy generators once per call. The bounds sequence is enumerated once
        // for each axis.
        _verticalGuideLines = GetVerticalGuideLines(startBounds, panelCX, endBoundsEnumeable)?.ToList() ?? new List<GuideLineInfo>();
        _horizontalGuideLines = GetHorizontalGuideLines(startBounds, panelCY, endBoundsEnumeable)?.ToList() ??
                                new List<GuideLineInfo>();
        InvalidateVisual();
    }

    public void Hide()
    {
        // Clears the current lists in place rather than replacing them.
        VerticalLines.Clear();
        HorizontalLines.Clear();
        InvalidateVisual();
    }

    public void Detach()
    {
        _panel.Children.Remove(this);
    }


    protected override void OnRender(DrawingContext dc)
    {
        var width = _panel.ActualWidth;
        var height = _panel.ActualHeight;
        // Nothing is drawn until the panel has a positive laid-out size.
        if (width <= 0 || height <= 0) return;
        // Lines sharing a position and type are grouped, and only the one with the smallest
        // Distance is kept. For example, if two elements share the left edge x=100 at top gaps of
        // 40 and 300, only the line for the 40 gap is drawn, spanning the nearer element.
        var verticalLines = _verticalGuideLines.GroupBy(line => new { line.Position, line.Type })
            .Select(group => group.OrderBy(line => line.Distance).First()).ToList();

        var horizontalLines = _horizontalGuideLines.GroupBy(line => new { line.Position, line.Type })
            .Select(group => group.OrderBy(line => line.Distance).First()).ToList();

        foreach (var line in verticalLines)
        {
            // A Special line ignores its Position and bounds and crosses the full panel height at
            // half the panel's ActualWidth.
            if (line.Type == GuideLineType.Special)
            {
                dc.DrawLine(_linePens[GuideLineType.Center],
                    new Point(width / 2d, 0.0d),
                    new Point(width / 2d, height));
            }
            else
            {
                var x = line.Position;
                var yStart = 0.0;
                var yEnd = height;
                var _ = line.StartBounds;
                _ = line.EndBounds;
                // The segment runs from the higher top to the lower bottom of the two rectangles
                // and is then clamped to the panel. For example, tops and bottoms of 50/120 and
                // 200/260 give y from 50 to 260.
                yStart = Math.Min(line.StartBounds.Top, line.EndBounds.Top);
                yEnd = Math.Max(line.StartBounds.Bottom, line.EndBounds.Bottom);
                yStart = Math.Max(0.0d, yStart);
                yEnd = Math.Min(height, yEnd);
                var linePen = _linePens[line.Type];
                dc.DrawLine(linePen, new Point(x, yStart), new Point(x, yEnd));
            }
        }


        foreach (var line in horizontalLines)
        {
            // Mirrors the vertical case: a Special line crosses the full width at half the panel's
            // ActualHeight.
            if (line.Type == GuideLineType.Special)
            {
                dc.DrawLine(_linePens[GuideLineType.Center],
                    new Point(0, height / 2),
                    new Point(width, height / 2));
            }
            else
            {
                var y = line.Position;
                var xStart = 0.0;
                var xEnd = width;

                var _ = line.StartBounds;

                _ = line.EndBounds;

                // Spans from the leftmost left to the rightmost right of the two rectangles,
                // clamped to 0..width.
                xStart = Math.Min(line.StartBounds.Left, line.EndBounds.Left);
                xEnd = Math.Max(line.StartBounds.Right, line.EndBounds.Right);
                xStart = Math.Max(0.0d, xStart);
                xEnd = Math.Min(width, xEnd);
                var linePen = _linePens[line.Type];
                dc.DrawLine(linePen, new Point(xStart, y), new Point(xEnd, y));
            }
        }
    }

    /// <summary>
    /// Each axis is handled separately. For X, the end rectangles are scanned in order and the scan
    /// stops at the first match. The checks run as start left against end left and right, then
    /// start right, then the two centres. Y repeats this with top, bottom and centre. For example,
    /// start Left 99.7 against end Left 100 differs by 0.3, which is under 0.5, so deltaX becomes
    /// 0.3. The method returns true if either axis snapped. A null sequence returns false with both
    /// deltas at 0, and the sequence is enumerated twice.
    /// </summary>
    public static bool IsNeedSnap(Rect startBounds, IEnumerable<Rect> endBoundsEnumeable, out double deltaX, out double deltaY)
    {
        var found = false;

        deltaX = 0.0;
        deltaY = 0.0;
        var centerX = startBounds.Left + startBounds.Width / 2.0;
        var centerY = startBounds.Top + startBounds.Height / 2.0;
        if (endBoundsEnumeable != null)
        {
            foreach (var endBounds in endBoundsEnumeable)
            {
                if (Snap(ref deltaX, startBounds.Left, endBounds.Left, endBounds.Right) ||
                    Snap(ref deltaX, startBounds.Right, endBounds.Left, endBounds.Right) ||
                    Snap(ref deltaX, centerX, endBounds.Left + endBounds.Width / 2.0))
                {
                    found = true;
                    break;
                }
            }

            foreach (var endBounds in endBoundsEnumeable)
            {
                if (Snap(ref deltaY, startBounds.Top, endBounds.Top, endBounds.Bottom) ||
                    Snap(ref deltaY, startBounds.Bottom, endBounds.Top, endBounds.Bottom) ||
                    Snap(ref deltaY, centerY, endBounds.Top + endBounds.Height / 2.0))
                {
                    found = true;
                    break;
                }
            }
        }

        return found;
    }

    public static bool Snap(ref double deltaValue, double value, params double[] lines)
    {
        foreach (var line in lines)
        {
            if (DoubleUtil.CompareWithTolerance(value, line, SnapThreshold))
            {
                deltaValue = line - value;
                return true;
            }
        }



        return false;
    }

    /// <summary>
    /// Lazy iterator, so nothing runs until it is enumerated. A Special line is yielded first when
    /// the start centre X meets panelCX. Each end rectangle can then add up to three lines: start
    /// left matching the end's right or left, start right matching either end edge, and the centres
    /// matching. The vertical gap between the two tops becomes Distance for OnRender's duplicate
    /// removal.
    /// </summary>
    public static IEnumerable<GuideLineInfo> GetVerticalGuideLines(Rect startBounds, double panelCX, IEnumerable<Rect> endBoundsEnumeable)
    {
        var centerX = startBounds.Left + startBounds.Width / 2.0;
        if (DoubleUtil.CompareWithTolerance(centerX, panelCX, Precision))
            yield return new GuideLineInfo(centerX, GuideLineType.Special);
        if (endBoundsEnumeable != null)
        {
            foreach (var endBounds in endBoundsEnumeable)
            {
                var num = Math.Abs(endBounds.Top - startBounds.Top);
                if (DoubleUtil.CompareWithTolerance(startBounds.Left, endBounds.Right, Precision) ||
                    DoubleUtil.CompareWithTolerance(startBounds.Left, endBounds.Left, Precision))
                    yield return new GuideLineInfo(startBounds.Left, GuideLineType.Normal, num, startBounds,
                        endBounds);
                if (DoubleUtil.CompareWithTolerance(startBounds.Right, endBounds.Right, Precision) ||
                    DoubleUtil.CompareWithTolerance(startBounds.Right, endBounds.Left, Precision))
                    yield return new GuideLineInfo(startBounds.Right, GuideLineType.Normal, num, startBounds,
                        endBounds);
                if (DoubleUtil.CompareWithTolerance(centerX, endBounds.Left + endBounds.Width / 2.0, Precision))
                    yield return new GuideLineInfo(centerX, GuideLineType.Center, num, startBounds,
                        endBounds);
            }
        }
    }

    /// <summary>
    /// Horizontal mirror of GetVerticalGuideLines. It tests top, bottom and centre Y, and Distance
    /// is the horizontal gap between the two left edges.
    /// </summary>
    public static IEnumerable<GuideLineInfo> GetHorizontalGuideLines(Rect startBounds, double panelCY, IEnumerable<Rect> endBoundsEnumeable)
    {
        var centerY = startBounds.Top + startBounds.Height / 2.0;
        if (DoubleUtil.CompareWithTolerance(centerY, panelCY, Precision))
            yield return new GuideLineInfo(centerY, GuideLineType.Special);
        if (endBoundsEnumeable != null)
        {
            foreach (var endBounds in endBoundsEnumeable)
            {
                var num = Math.Abs(endBounds.Left - startBounds.Left);
                if (DoubleUtil.CompareWithTolerance(startBounds.Top, endBounds.Bottom, Precision) ||
                    DoubleUtil.CompareWithTolerance(startBounds.Top, endBounds.Top, Precision))
                    yield return new GuideLineInfo(startBounds.Top, GuideLineType.Normal, num, startBounds,
                        endBounds);
                if (DoubleUtil.CompareWithTolerance(startBounds.Bottom, endBounds.Bottom, Precision) ||
                    DoubleUtil.CompareWithTolerance(startBounds.Bottom, endBounds.Top, Precision))
                    yield return new GuideLineInfo(startBounds.Bottom, GuideLineType.Normal, num, startBounds,
                        endBounds);
                // The centre test compares the absolute difference directly against Precision and
                // requires it to be strictly smaller.
                if (Math.Abs(centerY - (endBounds.Top + endBounds.Height / 2.0)) < Precision)
                    yield return new GuideLineInfo(centerY, GuideLineType.Center, num, startBounds,
                        endBounds);
            }
        }
    }
}
