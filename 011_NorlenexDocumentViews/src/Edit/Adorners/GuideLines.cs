/*
 * Finds alignment guide lines between a moving rectangle and other rectangles and draws them as
 * dashed lines over a DocumentElementsEditPanel. The two Get methods lazily yield a line for each
 * edge or centre that coincides within Precision, plus a Special line when the moving centre meets
 * the panel centre. ShowMultiple stores both results for Render to draw, and Hide clears them.
 * IsNeedSnap and Snap separately use the looser SnapThreshold to compute how far the rectangle
 * must move to land exactly on a line.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using norlenex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Norlenex.Documents.Views.Edit.Adorners;

namespace Norlenex.Document.Views.Edit.Adorners;

/// <summary>
/// 参考线的属性
/// </summary>
public class GuideLineInfo
{
    /// <summary>
    /// 构造函数
    /// </summary>
    public GuideLineInfo()
    {
    }

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="position"></param>
    /// <param name="type"></param>
    public GuideLineInfo(double position, GuideLineType type)
    {
        // This form leaves Distance at 0 and both bounds empty. In this code it creates Special
        // lines only, and Render draws those across the whole panel without reading the bounds.
        Position = position;
        Type = type;
    }

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="position"></param>
    /// <param name="type"></param>
    /// <param name="distance"></param>
    /// <param name="startBounds"></param>
    /// <param name="endBounds"></param>
    public GuideLineInfo(double position, GuideLineType type, double distance, Rect startBounds, Rect endBounds)
    {
        // Render keeps only the entry with the smallest Distance among lines that share a position
        // and type, and it limits the drawn length to the span of StartBounds and EndBounds.
        Position = position;
        Type = type;
        Distance = distance;
        StartBounds = startBounds;
        EndBounds = endBounds;
    }

    /// <summary>
    /// 参考线的位置
    /// </summary>
    public double Position { get; set; }

    /// <summary>
    /// 参考线的类型
    /// </summary>
    public GuideLineType Type { get; set; }

    /// <summary>
    /// 参考线的距离
    /// </summary>
    public double Distance { get; set; }

    /// <summary>
    /// 起始对象的区域
    /// </summary>
    public Rect StartBounds { get; set; }

    /// <summary>
    /// 期望对象的区域
    /// </summary>
    public Rect EndBounds { get; set; }
}

/// <summary>
/// 参考线
/// </summary>
internal sealed class GuideLines : Control
{
    /// <summary>
    /// 宿主的DocumentElementsEditPanel实例
    /// </summary>
    private readonly DocumentElementsEditPanel _panel;

    /// <summary>
    /// 添加的垂直参考线的属性
    /// </summary>
    private List<GuideLineInfo> _verticalGuideLines;

    /// <summary>
    /// 添加的水平参考线的属性
    /// </summary>
    private List<GuideLineInfo> _horizontalGuideLines;

    /// <summary>
    /// 线的画笔
    /// </summary>
    private readonly Dictionary<GuideLineType, Pen> _linePens;

    /// <summary>
    /// 用于比较坐标值的的精度
    /// </summary>
    public const double Precision = 0.000001;

    /// <summary>
    /// 对齐操作之间可允许的最大偏差值(px)
    /// </summary>
    public const double SnapThreshold = 0.5;

    /// <summary>
    /// 垂直参考线的属性
    /// </summary>
    public IList<GuideLineInfo> VerticalLines => _verticalGuideLines;

    /// <summary>
    /// 水平参考线的属性
    /// </summary>
    public IList<GuideLineInfo> HorizontalLines => _horizontalGuideLines;

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="panel"></param>
    public GuideLines(DocumentElementsEditPanel panel)
    {
        _verticalGuideLines = new List<GuideLineInfo>();
        _horizontalGuideLines = new List<GuideLineInfo>();
        _linePens = new Dictionary<GuideLineType, Pen>();

        _panel = panel;

        // All three types share one dashed pen, 0.2 wide, with dash 2 and gap 3.5. Render looks up
        // pens by Type, so a GuideLineType without an entry here would throw KeyNotFoundException.
        var normalPen = new Pen(new SolidColorBrush(Color.Parse("#6D65FF"), 1), 0.2) { DashStyle = new DashStyle(new[] { 2d, 3.5 }, 0) };

        _linePens[GuideLineType.Normal] = normalPen;
        _linePens[GuideLineType.Center] = normalPen;
        _linePens[GuideLineType.Special] = normalPen;

        // Hit testing is off, so pointer input passes through the overlay to the panel's elements.
        IsHitTestVisible = false;

        // The overlay registers itself in the panel's Children; Detach reverses this.
        _panel.Children.Add(this);
    }

    /// <summary>
    /// 显示参考线
    /// </summary>
    /// <param name="startBounds">起始对象的区域</param>
    /// <param name="panelCX">面板的水平中心线的坐标</param>
    /// <param name="panelCY">面板的垂直中心线的坐标</param>
    /// <param name="endBoundsEnumeable">期望对象的区域</param>
    public void ShowMultiple(Rect startBounds, double panelCX, double panelCY, IEnumerable<Rect> endBoundsEnumeable)
    {
        // The Get methods are lazy iterators, so ToList runs them now against the given bounds.
        // endBoundsEnumeable is enumerated twice here, once per axis, and must yield the same
        // items both times.
        _verticalGuideLines = GetVerticalGuideLines(startBounds, panelCX, endBoundsEnumeable)?.ToList() ?? new List<GuideLineInfo>();
        _horizontalGuideLines = GetHorizontalGuideLines(startBounds, panelCY, endBoundsEnumeable)?.ToList() ?? new List<GuideLineInfo>();

        InvalidateVisual();
    }

    /// <summary>
    /// 隐藏参考线
    /// </summary>
    public void Hide()
    {
        // VerticalLines and HorizontalLines expose the same list instances, so clearing them
        // empties what Render draws. ShowMultiple later replaces these lists instead of refilling
        // them.
        VerticalLines.Clear();
        HorizontalLines.Clear();

        InvalidateVisual();
    }

    /// <summary>
    /// 从面板中移除参考线
    /// </summary>
    public void Detach()
    {
        // Matches are collected first because removing from Children while enumerating it would
        // break the enumeration. Every GuideLines child is removed, not only this instance.
        var toRemove = new List<Control>();
        foreach (var child in _panel.Children)
        {
            if (child is GuideLines)
            {
                toRemove.Add(child);
            }
        }

        _panel.Children.RemoveAll(toRemove);
    }

    /// <summary>
    /// 绘制参考线
    /// </summary>
    /// <param name="dc"></param>
    public override void Render(DrawingContext dc)
    {
        double panelWidth = _panel.Bounds.Width;
        double panelHeight = _panel.Bounds.Height;

        // Nothing is drawn until the panel has a positive width and height.
        if (panelWidth <= 0 || panelHeight <= 0)
        {
            return;
        }

        // Lines with exactly equal Position and Type collapse into the one with the smallest
        // Distance. When several rectangles align at one coordinate, only the nearest pair decides
        // how long the line is drawn.
        var actualV = _verticalGuideLines
            .GroupBy(line => new { line.Position, line.Type })
            .Select(group => group.OrderBy(line => line.Distance).First())
            .ToList();

        var actualH = _horizontalGuideLines
            .GroupBy(line => new { line.Position, line.Type })
            .Select(group => group.OrderBy(line => line.Distance).First())
            .ToList();

        foreach (var guideLine in actualV)
        {
            if (guideLine.Type == GuideLineType.Special)
            {
                // Special lines go through the panel's middle, at panelWidth / 2, over the full
                // height; their stored Position is not read.
                dc.DrawLine(_linePens[GuideLineType.Center], new Point(panelWidth / 2, 0), new Point(panelWidth / 2, panelHeight));
            }
            else
            {
                var x = guideLine.Position;
                double top = 0;
                double bottom = panelHeight;

                // A normal or centre line runs from the higher top to the lower bottom of the two
                // rectangles, clamped to the panel. Example: a moving rect spanning y 100–150 and
                // a target spanning y 300–350 give a line from y 100 to 350.
                var t = Math.Min(guideLine.StartBounds.Top, guideLine.EndBounds.Top);
                var b = Math.Max(guideLine.StartBounds.Bottom, guideLine.EndBounds.Bottom);

                top = Math.Max(0, t);
                bottom = Math.Min(panelHeight, b);

                var pen = _linePens[guideLine.Type];

                dc.DrawLine(pen, new Point(x, top), new Point(x, bottom));
            }
        }

        foreach (var guideLine in actualH)
        {
            if (guideLine.Type == GuideLineType.Special)
            {
                dc.DrawLine(_linePens[GuideLineType.Center], new Point(0, panelHeight / 2), new Point(panelWidth, panelHeight / 2));
            }
            else
            {
                var y = guideLine.Position;
                double left = 0;
                double right = panelWidth;

                // Horizontal lines are trimmed the same way along x: from the leftmost left to the
                // rightmost right of both rectangles, clamped to 0 and panelWidth.
                var l = Math.Min(guideLine.StartBounds.Left, guideLine.EndBounds.Left);
                var r = Math.Max(guideLine.StartBounds.Right, guideLine.EndBounds.Right);

                left = Math.Max(0, l);
                right = Math.Min(panelWidth, r);

                var pen = _linePens[guideLine.Type];

                dc.DrawLine(pen, new Point(left, y), new Point(right, y));
            }
        }
    }

    /// <summary>
    /// 判断起始元素的边界是否需要对齐
    /// </summary>
    /// <param name="startBounds">起始对象的包围框</param>
    /// <param name="endBoundsEnumeable">期望对象的包围框</param>
    /// <param name="deltaX">横向偏移量</param>
    /// <param name="deltaY">纵向偏移量</param>
    public static bool IsNeedSnap(Rect startBounds, IEnumerable<Rect> endBoundsEnumeable, out double deltaX, out double deltaY)
    {
        var res = false;

        deltaX = 0;
        deltaY = 0;

        var startCX = startBounds.Left + startBounds.Width / 2;
        var startCY = startBounds.Top + startBounds.Height / 2;

        // With a null target sequence the method returns false, and both deltas stay 0.
        if (endBoundsEnumeable is not null)
        {
            foreach (var endBounds in endBoundsEnumeable)
            {
                // For each target in order, the moving left edge is tried against the target's
                // left and then right edge, then the moving right edge, then the centres. The
                // first hit sets deltaX and stops the scan, so an earlier target wins over a
                // closer later one.
                if (Snap(ref deltaX, startBounds.Left, endBounds.Left, endBounds.Right)
                    || Snap(ref deltaX, startBounds.Right, endBounds.Left, endBounds.Right)
                    || Snap(ref deltaX, startCX, endBounds.Left + endBounds.Width / 2))
                {
                    res = true;

                    break;
                }
            }

            // The vertical pass rescans the same sequence on its own, so deltaX and deltaY may
            // come from different targets. The result is true if either axis snapped, and an axis
            // with no hit keeps a delta of 0.
            foreach (var endBounds in endBoundsEnumeable)
            {
                if (Snap(ref deltaY, startBounds.Top, endBounds.Top, endBounds.Bottom)
                    || Snap(ref deltaY, startBounds.Bottom, endBounds.Top, endBounds.Bottom)
                    || Snap(ref deltaY, startCY, endBounds.Top + endBounds.Height / 2))
                {
                    res = true;

                    break;
                }
            }
        }

        return res;
    }

    /// <summary>
    /// 对齐操作
    /// </summary>
    /// <param name="deltaValue">对齐后控件需要移动的差值</param>
    /// <param name="value">源值</param>
    /// <param name="lines">参考线的值，按次序排列</param>
    /// <returns>是否捕捉到参考线</returns>
    public static bool Snap(ref double deltaValue, double value, params double[] lines)
    {
        foreach (var line in lines)
        {
            if (value.CompareWithTolerance(line, SnapThreshold))
            {
                deltaValue = line - value;

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 获取垂直参考线的属性的集合
    /// </summary>
    /// <param name="startBounds">起始对象的区域</param>
    /// <param name="panelCX">面板的水平中心线的坐标</param>
    /// <param name="endBoundsEnumeable">期望对象的区域</param>
    public static IEnumerable<GuideLineInfo> GetVerticalGuideLines(Rect startBounds, double panelCX, IEnumerable<Rect> endBoundsEnumeable)
    {
        // Vertical lines are x positions. The Special entry carries only a position and type, and
        // it is produced even when endBoundsEnumeable is null.
        var currentCenterX = startBounds.Left + startBounds.Width / 2;

        // 与面板垂直中心线对齐
        if (currentCenterX.CompareWithTolerance(panelCX, Precision))
        {
            yield return new GuideLineInfo(currentCenterX, GuideLineType.Special);
        }

        if (endBoundsEnumeable is not null)
        {
            foreach (var endBounds in endBoundsEnumeable)
            {
                // For vertical lines, Distance is the vertical gap between the two tops; Render
                // uses it to prefer the nearest target.
                var distance = Math.Abs(endBounds.Top - startBounds.Top);

                // 左边相等或左边和右边相等
                if (startBounds.Left.CompareWithTolerance(endBounds.Right, Precision) || startBounds.Left.CompareWithTolerance(endBounds.Left, Precision))
                {
                    // A left edge that meets either edge of the target yields one line at
                    // startBounds.Left. The right-edge and centre checks below run independently,
                    // so one target can yield up to three lines.
                    yield return new GuideLineInfo(startBounds.Left, GuideLineType.Normal, distance, startBounds, endBounds);
                }

                // 右边相等或右边和左边相等
                if (startBounds.Right.CompareWithTolerance(endBounds.Right, Precision) || startBounds.Right.CompareWithTolerance(endBounds.Left, Precision))
                {
                    yield return new GuideLineInfo(startBounds.Right, GuideLineType.Normal, distance, startBounds, endBounds);
                }

                // 中心线对齐
                if (currentCenterX.CompareWithTolerance(endBounds.Left + endBounds.Width / 2, Precision))
                {
                    // A Center-typed line is placed at the moving rectangle's centre x.
                    yield return new GuideLineInfo(currentCenterX, GuideLineType.Center, distance, startBounds, endBounds);
                }
            }
        }
    }

    /// <summary>
    /// 获取水平参考线的属性的集合
    /// </summary>
    /// <param name="startBounds">起始对象的区域</param>
    /// <param name="panelCY">面板的垂直中心线的坐标</param>
    /// <param name="endBoundsEnumeable">期望对象的区域</param>
    public static IEnumerable<GuideLineInfo> GetHorizontalGuideLines(Rect startBounds, double panelCY, IEnumerable<Rect> endBoundsEnumeable)
    {
        var currentCenterY = startBounds.Top + startBounds.Height / 2;

        // 与面板水平中心线对齐
        if (currentCenterY.CompareWithTolerance(panelCY, Precision))
        {
            yield return new GuideLineInfo(currentCenterY, GuideLineType.Special);
        }

        if (endBoundsEnumeable is not null)
        {
            foreach (var endBounds in endBoundsEnumeable)
            {
                // Horizontal lines are y positions, and their Distance is the horizontal gap
                // between the two left edges.
                var distance = Math.Abs(endBounds.Left - startBounds.Left);

                // 上边缘相等或上边缘和下边缘相等
                if (startBounds.Top.CompareWithTolerance(endBounds.Bottom, Precision) || startBounds.Top.CompareWithTolerance(endBounds.Top, Precision))
                {
                    yield return new GuideLineInfo(startBounds.Top, GuideLineType.Normal, distance, startBounds, endBounds);
                }

                // 下边缘相等或下边缘和上边缘相等
                if (startBounds.Bottom.CompareWithTolerance(endBounds.Bottom, Precision) || startBounds.Bottom.CompareWithTolerance(endBounds.Top, Precision))
                {
                    yield return new GuideLineInfo(startBounds.Bottom, GuideLineType.Normal, distance, startBounds, endBounds);
                }

                // 中心线对齐
                if (Math.Abs(currentCenterY - (endBounds.Top + endBounds.Height / 2)) < Precision)
                {
                    // Centre alignment yields a Center-typed line at the moving rectangle's centre
                    // y.
                    yield return new GuideLineInfo(currentCenterY, GuideLineType.Center, distance, startBounds, endBounds);
                }
            }
        }
    }
}
