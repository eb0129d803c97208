/*
 * Draws a dashed shape whose dashes appear to march along the stroke. The shape outlines `Data`,
 * or a built-in sine-like polyline when `Data` is null. One static timer ticks every 0.2 s and,
 * for each instance in the shared list that is loaded and visible, advances `StrokeDashOffset` by
 * one unit. An instance joins that list on `Loaded` and leaves it on `Unloaded`.
 */
using Avalonia;
using Avalonia.Controls.Shapes;
using Avalonia.Media;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Norlenex.Document.Views;

public class AnimatedDashedPath : Shape
{
    private bool _flag = false;
    /// <summary>
    /// Shared by every instance. It is created and started once in the static constructor, so a
    /// single tick drives all registered paths.
    /// </summary>
    private static DispatcherTimer _timer;

    private double offset = 0;

    static AnimatedDashedPath()
    {
        DataProperty = AvaloniaProperty.Register<AnimatedDashedPath, Geometry>(nameof(Data), defaultValue: null);
        // Makes any change to `Data` rebuild the defining geometry, so `CreateDefiningGeometry`
        // runs again.
        AffectsGeometry<AnimatedDashedPath>(DataProperty);
        _timer = new DispatcherTimer();
        _timer.Interval = TimeSpan.FromSeconds(0.2);
        _timer.Start();
        _timer.Tick += _timer_Tick;
    }

    /// <summary>
    /// Instances currently loaded: filled by the `Loaded` handler, emptied by the `Unloaded`
    /// handler, and read by the timer.
    /// </summary>
    static List<AnimatedDashedPath> _cached = new List<AnimatedDashedPath>();

    private static void _timer_Tick(object? sender, EventArgs e)
    {
        // Iterates a copy, so the list can gain or lose entries during the loop without breaking
        // the enumeration.
        foreach (var e1 in _cached.ToList())
        {

            // Loaded but hidden paths keep their current offset until they become visible again.
            if (e1.IsLoaded && e1.IsVisible)
            {
                e1.UpdateStrokeDashOffset();
            }
        }
    }

    public AnimatedDashedPath()
    {
        // A dash of 4 followed by a gap of 2 gives a pattern period of 6, which is the modulus
        // used in `UpdateStrokeDashOffset`.
        StrokeDashArray = new Avalonia.Collections.AvaloniaList<double> { 4, 2 };
        this.Loaded += AnimatedDashedPath_Loaded;
        this.Unloaded += AnimatedDashedPath_Unloaded;
    }

    protected override Geometry? CreateDefiningGeometry()
    {
        if (Data != null)
        {
            return Data;
        }

        // 创建默认示例 Path（正弦波）
        return CreateDefaultGeometry();
    }

    /// <summary>
    /// Builds an open polyline starting at (0,50) through ten points with x = 0, 20, … 180. For
    /// example, i = 3 gives y = 50 + sin(1.5)·30 ≈ 79.9.
    /// </summary>
    private Geometry? CreateDefaultGeometry()
    {
        var geometry = new StreamGeometry();

        using (var context = geometry.Open())
        {
            var start = new Point(0, 50);
            context.BeginFigure(start, isFilled: false);

            for (int i = 0; i < 10; i++)
            {
                double x = i * 20;
                double y = 50 + Math.Sin(i * 0.5) * 30;
                context.LineTo(new Point(x, y));
            }
        }

        return geometry;
    }
    public static readonly StyledProperty<Geometry?> DataProperty;

    public Geometry? Data
    {
        get => GetValue(DataProperty);
        set
        {
            // `SetCurrentValue` changes the value without replacing a binding or style that sets
            // it.
            SetCurrentValue(DataProperty, value);
            InvalidateVisual();
        }
    }

    protected Geometry DefiningGeometry => Data ?? new PathGeometry();


    private void AnimatedDashedPath_Unloaded(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        _cached.Remove(this);
    }

    private void AnimatedDashedPath_Loaded(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        _cached.Add(this);
    }

    /// <summary>
    /// Offset runs 1, 2, 3, 4, 5, 0, 1…, exactly one pattern period. The dashes therefore shift one
    /// unit per tick and wrap without a visible jump.
    /// </summary>
    private void UpdateStrokeDashOffset()
    {
        offset++;
        offset %= 6;
        StrokeDashOffset = offset;
        _flag = !_flag;
    }
    protected override Avalonia.Size MeasureOverride(Avalonia.Size constraint)
    {
        return base.MeasureOverride(constraint);
    }
}
