/*
 * A tab header control built on RadioButton. It holds styled properties for state brushes, icon,
 * text, info marker, close-button visibility, corner radius and border thickness. From its size,
 * checked state and corner radius it builds an outline geometry and exposes it through
 * ShapeGeometry. It rebuilds that outline when the checked state changes, and when layout changes
 * size by more than half a unit. Clicks on the template's close button come back out as a bubbling
 * CloseClick routed event. Setting CornerRadius also moves the left and right sides of
 * ContentMargin to the bottom corner radii.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Layout;

namespace norlenex.Editor.Controls;

/// <summary>
/// OnApplyTemplate looks up a Button with this name; if the template has none, CloseClick is never
/// raised.
/// </summary>
[TemplatePart(Name = "PART_CloseButton", Type = typeof(Button))]
public class SimTabItemHeader : RadioButton
{
    /// <summary>
    /// Scratch copy of ContentMargin taken at the start of each CornerRadius coercion, used only
    /// there to compare old and new margins.
    /// </summary>
    private Thickness lastContentMargin;
    /// <summary>
    /// Width of the last built outline; RefreshCheckedAppearance sets it to -1, which Bounds never
    /// reports, so the next UpdateShapeGeometry call cannot take the early return.
    /// </summary>
    private double lastActualWidth;
    /// <summary>
    /// Height of the last built outline, reset to -1 the same way as the width.
    /// </summary>
    private double lastActualHeight;
    /// <summary>
    /// Nullable to match the three-state IsChecked, so an indeterminate (null) state is cached as
    /// its own value.
    /// </summary>
    private bool? lastIsChecked;
    /// <summary>
    /// The requested CornerRadius the last outline was built for, stored before any fitting to the
    /// bounds.
    /// </summary>
    private CornerRadius lastCornerRadius;
    static SimTabItemHeader()
    {
        // A binding or style sets Text and BorderStrokeThickness without the CLR setters, so
        // Content and BorderThickness follow them here.
        TextProperty.Changed.AddClassHandler<SimTabItemHeader>((o, e) => o.TextPropertyChangedCallback(o.Text));
        BorderStrokeThicknessProperty.Changed.AddClassHandler<SimTabItemHeader>((o, e) => o.BorderStrokeThicknessPropertyChangedCallback(o.BorderStrokeThickness));
    }
    /// <summary>
    /// Both handlers end in RefreshCheckedAppearance; the layout handler first filters out passes
    /// where nothing relevant moved.
    /// </summary>
    public SimTabItemHeader()
    {
        this.IsCheckedChanged += SimTabItemHeader_Checked;
        this.LayoutUpdated += SimTabItemHeader_LayoutUpdated;
    }

    /// <summary>
    /// This class stores the ten state brushes declared from here on but reads none of them itself;
    /// any use of them comes from the control's style.
    /// </summary>
    public static readonly StyledProperty<Brush> CheckedForegroundProperty =
        AvaloniaProperty.Register<SimTabItemHeader, Brush>(
            nameof(CheckedForeground),
            new SolidColorBrush(Color.FromRgb(48, 48, 48), 1));

    public static readonly StyledProperty<Brush> UnCheckedForegroundProperty =
        AvaloniaProperty.Register<SimTabItemHeader, Brush>(
            nameof(UnCheckedForeground),
            new SolidColorBrush(Color.FromRgb(255, 255, 255), 1));

    public static readonly StyledProperty<Brush> CheckedBackgroundProperty =
        AvaloniaProperty.Register<SimTabItemHeader, Brush>(
            nameof(CheckedBackground),
            new SolidColorBrush(Color.FromRgb(255, 255, 255), 1));

    public static readonly StyledProperty<Brush> UnCheckedBackgroundProperty =
        AvaloniaProperty.Register<SimTabItemHeader, Brush>(
            nameof(UnCheckedBackground),
            new SolidColorBrush(Color.FromRgb(255, 255, 255), 1));

    public static readonly StyledProperty<Brush> MouseOverForegroundProperty =
        AvaloniaProperty.Register<SimTabItemHeader, Brush>(
            nameof(MouseOverForeground),
            new SolidColorBrush(Color.FromRgb(85, 147, 255), 1));

    public static readonly StyledProperty<Brush> PressedForegroundProperty =
        AvaloniaProperty.Register<SimTabItemHeader, Brush>(
            nameof(PressedForeground),
            new SolidColorBrush(Color.FromRgb(60, 119, 221), 1));

    public static readonly StyledProperty<Brush> DisableForegroundProperty =
        AvaloniaProperty.Register<SimTabItemHeader, Brush>(
            nameof(DisableForeground),
            new SolidColorBrush(Color.FromRgb(188, 188, 188), 1));

    public static readonly StyledProperty<Brush> MouseOverBackgroundProperty =
        AvaloniaProperty.Register<SimTabItemHeader, Brush>(
            nameof(MouseOverBackground),
            new SolidColorBrush(Color.FromRgb(243, 249, 255), 1));

    public static readonly StyledProperty<Brush> PressedBackgroundProperty =
        AvaloniaProperty.Register<SimTabItemHeader, Brush>(
            nameof(PressedBackground),
            new SolidColorBrush(Color.FromRgb(217, 236, 255), 1));

    public static readonly StyledProperty<Brush> DisableBackgroundProperty =
        AvaloniaProperty.Register<SimTabItemHeader, Brush>(
            nameof(DisableBackground),
            new SolidColorBrush(Color.FromRgb(230, 230, 188), 1));

    public static readonly StyledProperty<Geometry> IconGeometryProperty =
        AvaloniaProperty.Register<SimTabItemHeader, Geometry>(
            nameof(IconGeometry),
            new PathGeometry());

    public static readonly StyledProperty<double> IconWidthProperty =
        AvaloniaProperty.Register<SimTabItemHeader, double>(
            nameof(IconWidth),
            19.5);

    public static readonly StyledProperty<double> IconHeightProperty =
        AvaloniaProperty.Register<SimTabItemHeader, double>(
            nameof(IconHeight),
            double.NaN);

    /// <summary>
    /// Defaults to an empty string rather than null, so Content starts out as an empty string once
    /// Text changes.
    /// </summary>
    public static readonly StyledProperty<string> TextProperty =
        AvaloniaProperty.Register<SimTabItemHeader, string>(
            nameof(Text),
            "");

    public static readonly StyledProperty<string> InfoTextProperty =
        AvaloniaProperty.Register<SimTabItemHeader, string>(
            nameof(InfoText),
            "*");

    public static readonly StyledProperty<bool> IsShowInfoProperty =
        AvaloniaProperty.Register<SimTabItemHeader, bool>(
            nameof(IsShowInfo),
            true);

    public static readonly StyledProperty<bool> IsShowCloseButtonProperty =
        AvaloniaProperty.Register<SimTabItemHeader, bool>(
            nameof(IsShowCloseButton),
            true);

    /// <summary>
    /// Every value goes through CoerceCornerRadius, which clamps it and updates ContentMargin as a
    /// side effect.
    /// </summary>
    public static readonly StyledProperty<CornerRadius> CornerRadiusProperty =
        AvaloniaProperty.Register<SimTabItemHeader, CornerRadius>(
            nameof(CornerRadius),
            new CornerRadius(0),
            coerce: (d, value) => CoerceCornerRadius(d, value));
    /// <summary>
    /// One number applied to all four sides of BorderThickness, for example 2 becomes Thickness(2,
    /// 2, 2, 2).
    /// </summary>
    public static readonly StyledProperty<double> BorderStrokeThicknessProperty =
        AvaloniaProperty.Register<SimTabItemHeader, double>(
            nameof(BorderStrokeThickness),
            1d);

    public static readonly StyledProperty<Thickness> SelectedMarginProperty =
        AvaloniaProperty.Register<SimTabItemHeader, Thickness>(
            nameof(SelectedMargin),
            new Thickness(0, 0, 0, 0));

    public static readonly StyledProperty<Thickness> IconMarginProperty =
        AvaloniaProperty.Register<SimTabItemHeader, Thickness>(
            nameof(IconMargin),
            new Thickness(20, 0, 9, 0));

    /// <summary>
    /// The tab outline. Only UpdateShapeGeometry writes it, and until the first rebuild it is an
    /// empty PathGeometry.
    /// </summary>
    public static readonly StyledProperty<Geometry> ShapeGeometryProperty =
        AvaloniaProperty.Register<SimTabItemHeader, Geometry>(
            nameof(ShapeGeometry),
            new PathGeometry());

    /// <summary>
    /// Only CoerceCornerRadius writes this. Its left and right values follow the bottom-left and
    /// bottom-right radii; top and bottom keep whatever they held.
    /// </summary>
    public static readonly StyledProperty<Thickness> ContentMarginProperty =
        AvaloniaProperty.Register<SimTabItemHeader, Thickness>(
            nameof(ContentMargin),
            new Thickness(0, 0, 0, 0)
            );

    public Brush CheckedForeground
    {
        get => GetValue(CheckedForegroundProperty);
        set => SetValue(CheckedForegroundProperty, value);
    }

    public Brush UnCheckedForeground
    {
        get => GetValue(UnCheckedForegroundProperty);
        set => SetValue(UnCheckedForegroundProperty, value);
    }

    public Brush CheckedBackground
    {
        get => GetValue(CheckedBackgroundProperty);
        set => SetValue(CheckedBackgroundProperty, value);
    }

    public Brush UnCheckedBackground
    {
        get => GetValue(UnCheckedBackgroundProperty);
        set => SetValue(UnCheckedBackgroundProperty, value);
    }

    public Brush MouseOverForeground
    {
        get => GetValue(MouseOverForegroundProperty);
        set => SetValue(MouseOverForegroundProperty, value);
    }

    public Brush PressedForeground
    {
        get => GetValue(PressedForegroundProperty);
        set => SetValue(PressedForegroundProperty, value);
    }

    public Brush DisableForeground
    {
        get => GetValue(DisableForegroundProperty);
        set => SetValue(DisableForegroundProperty, value);
    }

    public Brush MouseOverBackground
    {
        get => GetValue(MouseOverBackgroundProperty);
        set => SetValue(MouseOverBackgroundProperty, value);
    }

    public Brush PressedBackground
    {
        get => GetValue(PressedBackgroundProperty);
        set => SetValue(PressedBackgroundProperty, value);
    }

    public Brush DisableBackground
    {
        get => GetValue(DisableBackgroundProperty);
        set => SetValue(DisableBackgroundProperty, value);
    }

    public Geometry IconGeometry
    {
        get => GetValue(IconGeometryProperty);
        set => SetValue(IconGeometryProperty, value);
    }

    public double IconWidth
    {
        get => (double)GetValue(IconWidthProperty);
        set => SetValue(IconWidthProperty, value);
    }

    public double IconHeight
    {
        get => (double)GetValue(IconHeightProperty);
        set => SetValue(IconHeightProperty, value);
    }

    /// <summary>
    /// After any change, whether made through this setter or through a binding, Content ends up
    /// equal to Text.
    /// </summary>
    public string Text
    {
        get => GetValue(TextProperty);
        set
        {
            SetValue(TextProperty, value);
            this.Content = value;
        }
    }

    public string InfoText
    {
        get => GetValue(InfoTextProperty);
        set => SetValue(InfoTextProperty, value);
    }

    public bool IsShowInfo
    {
        get => GetValue(IsShowInfoProperty);
        set => SetValue(IsShowInfoProperty, value);
    }

    public bool IsShowCloseButton
    {
        get => GetValue(IsShowCloseButtonProperty);
        set => SetValue(IsShowCloseButtonProperty, value);
    }

    public CornerRadius CornerRadius
    {
        get => GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }

    /// <summary>
    /// The getter returns the stored number, not BorderThickness, so a BorderThickness set directly
    /// is not reflected here.
    /// </summary>
    public double BorderStrokeThickness
    {
        get => (double)GetValue(BorderStrokeThicknessProperty);
        set
        {
            SetValue(BorderStrokeThicknessProperty, value);
            this.BorderThickness = new Thickness(value, value, value, value);
        }
    }

    public Thickness SelectedMargin
    {
        get => GetValue(SelectedMarginProperty);
        set => SetValue(SelectedMarginProperty, value);
    }

    public Thickness IconMargin
    {
        get => GetValue(IconMarginProperty);
        set => SetValue(IconMarginProperty, value);
    }

    /// <summary>
    /// The private setter leaves UpdateShapeGeometry as the only writer.
    /// </summary>
    public Geometry ShapeGeometry
    {
        get => GetValue(ShapeGeometryProperty);
        private set => SetValue(ShapeGeometryProperty, value);
    }

    public Thickness ContentMargin
    {
        get => GetValue(ContentMarginProperty);
        private set => SetValue(ContentMarginProperty, value);
    }


    /// <summary>
    /// Clamps each corner to zero or more, then pushes the bottom radii into ContentMargin. For
    /// example, (TopLeft -2, TopRight 4, BottomRight 6, BottomLeft 3) becomes (0, 4, 6, 3), and
    /// ContentMargin becomes left 3 and right 6 with its top and bottom unchanged. The value
    /// returned is what CornerRadius actually stores.
    /// </summary>
    private static CornerRadius CoerceCornerRadius(AvaloniaObject d, CornerRadius value)
    {
        var o = d as SimTabItemHeader;
        var v = new CornerRadius(
            Math.Max(0, value.TopLeft),
            Math.Max(0, value.TopRight),
            Math.Max(0, value.BottomRight),
            Math.Max(0, value.BottomLeft)
        );
        // Reading the current margin first keeps its top and bottom, which this method never
        // changes.
        o.lastContentMargin = o.ContentMargin;
        // Thickness takes left, top, right, bottom. The bottom-left radius goes to the left side
        // and the bottom-right radius to the right side, because the outline's side walls are
        // inset by those same radii.
        var vContent = new Thickness(v.BottomLeft, o.lastContentMargin.Top, v.BottomRight, o.lastContentMargin.Bottom);
        // Writing only on a real difference avoids raising a ContentMargin change each time the
        // same radius is coerced again.
        if (!o.lastContentMargin.Equals(vContent))
        {
            o.ContentMargin = vContent;
        }
        return v;
    }

    /// <summary>
    /// Called from the class handler registered in the static constructor.
    /// </summary>
    private void TextPropertyChangedCallback(string NewValue)
    {
        this.Content = NewValue;
    }

    /// <summary>
    /// Spreads the single stroke value to all four sides, the same as the BorderStrokeThickness
    /// setter.
    /// </summary>
    private void BorderStrokeThicknessPropertyChangedCallback(double NewValue)
    {
        this.BorderThickness = new Thickness(NewValue, NewValue, NewValue, NewValue);
    }

    /// <summary>
    /// Bubbling lets an ancestor, such as the panel holding several headers, handle CloseClick for
    /// all of them in one place.
    /// </summary>
    public static readonly RoutedEvent CloseClickEvent =
        RoutedEvent.Register<SimTabItemHeader, RoutedEventArgs>(
            nameof(CloseClick),
            RoutingStrategies.Bubble);

    /// <summary>
    /// Wraps AddHandler and RemoveHandler, so handlers attached here go through the routed event
    /// system.
    /// </summary>
    public event EventHandler<RoutedEventArgs> CloseClick
    {
        add => AddHandler(CloseClickEvent, value);
        remove => RemoveHandler(CloseClickEvent, value);
    }

    /// <summary>
    /// Builds the outline from Bounds, IsChecked and CornerRadius into one closed PathFigure and
    /// stores it in ShapeGeometry. The top corners are rounded, the side walls are inset by the
    /// bottom radii, and the bottom edge runs the full width.
    /// </summary>
    private void UpdateShapeGeometry()
    {
        var w = this.Bounds.Width;
        var h = this.Bounds.Height;
        var checked_ = this.IsChecked;
        var corner = CornerRadius;

        // Skip rebuilding when nothing relevant changed
        if (lastActualWidth == w && lastActualHeight == h &&
            lastIsChecked == checked_ &&
            lastCornerRadius.Equals(corner))
            return;

        // The cache is written before the radii are fitted, so later comparisons use the requested
        // CornerRadius rather than the fitted one.
        lastActualWidth = w;
        lastActualHeight = h;
        lastIsChecked = checked_;
        lastCornerRadius = corner;

        // Ensure corner radius fits within bounds
        if (corner.TopLeft + corner.BottomLeft > h || corner.TopRight + corner.BottomRight > h)
        {
            // Example: h = 30 with every radius 20 gives a left pair of 40 > 30, so all four
            // become 15. A zero height makes them all 0.
            corner = new CornerRadius(h / 2, h / 2, h / 2, h / 2);
        }
        if (corner.TopLeft + corner.BottomLeft + corner.TopRight + corner.BottomRight > w)
        {
            // Example: after the height step, four radii of 15 with w = 50 sum to 60 > 50, so all
            // four become 12.5.
            corner = new CornerRadius(w / 4, w / 4, w / 4, w / 4);
        }

        // p1 is where the left wall meets the top-left arc: x is inset by the bottom-left radius
        // and y is lowered by the top-left radius.
        var p1 = new Point(0 + corner.BottomLeft, 0 + corner.TopLeft);

        // p2 and p3 bound the straight top edge, each moved in from its wall by that side's top
        // radius.
        var p2 = new Point(0 + corner.BottomLeft + corner.TopLeft, 0);
        var p3 = new Point(w - corner.BottomRight - corner.TopRight, 0);

        // p4 to p5 is the right wall, at x = w minus the bottom-right radius.
        var p4 = new Point(w - corner.BottomRight, 0 + corner.TopRight);
        var p5 = new Point(w - corner.BottomRight, h - corner.BottomRight);

        // p6 and p7 are the bounds' bottom corners, so the bottom edge always spans the full
        // width.
        var p6 = new Point(w, h);
        var p7 = new Point(0, h);

        // p8 is the foot of the left wall, from which the path climbs back to p1.
        var p8 = new Point(0 + corner.BottomLeft, h - corner.BottomLeft);

        var pathFigureUI = new PathFigure();
        pathFigureUI.StartPoint = p1;

        // For a checked tab, the bottom arcs sweep counterclockwise, so each foot curves outward
        // from the inset wall to the full-width bottom.
        if (checked_ is true)
        {
            // Top corners sweep clockwise, rounding the tab's shoulders inward.
            pathFigureUI.Segments.Add(new ArcSegment { SweepDirection = SweepDirection.Clockwise, Size = new Size(corner.TopLeft, corner.TopLeft), RotationAngle = 90, Point = p2, IsLargeArc = false, IsStroked = true });
            pathFigureUI.Segments.Add(new LineSegment { Point = p3, IsStroked = true });

            pathFigureUI.Segments.Add(new ArcSegment { Point = p4, Size = new Size(corner.TopRight, corner.TopRight), RotationAngle = 90, SweepDirection = SweepDirection.Clockwise, IsLargeArc = false, IsStroked = true });
            pathFigureUI.Segments.Add(new LineSegment { Point = p5, IsStroked = true });

            pathFigureUI.Segments.Add(new ArcSegment { Point = p6, Size = new Size(corner.BottomRight, corner.BottomRight), RotationAngle = 90, SweepDirection = SweepDirection.CounterClockwise, IsLargeArc = false, IsStroked = true });
            pathFigureUI.Segments.Add(new LineSegment { Point = p7, IsStroked = true });

            pathFigureUI.Segments.Add(new ArcSegment { Point = p8, Size = new Size(corner.BottomLeft, corner.BottomLeft), RotationAngle = 90, SweepDirection = SweepDirection.CounterClockwise, IsLargeArc = false, IsStroked = true });
            pathFigureUI.Segments.Add(new LineSegment { Point = p1, IsStroked = true });
        }
        else
        {
            // Handles both false and null. The top is built the same way, but the feet are
            // right-angled steps instead of arcs.
            pathFigureUI.Segments.Add(new ArcSegment { SweepDirection = SweepDirection.Clockwise, Size = new Size(corner.TopLeft, corner.TopLeft), RotationAngle = 90, Point = p2, IsLargeArc = false, IsStroked = true });
            pathFigureUI.Segments.Add(new LineSegment { Point = p3, IsStroked = true });
            pathFigureUI.Segments.Add(new ArcSegment { Point = p4, Size = new Size(corner.TopRight, corner.TopRight), RotationAngle = 90, SweepDirection = SweepDirection.Clockwise, IsLargeArc = false, IsStroked = true });
            pathFigureUI.Segments.Add(new LineSegment { Point = p5, IsStroked = true });
            // Drops straight from the right wall to the bottom edge, then runs out to the bounds
            // corner p6.
            pathFigureUI.Segments.Add(new LineSegment { Point = new Point(p5.X, p6.Y), IsStroked = true });
            pathFigureUI.Segments.Add(new LineSegment { Point = p6, IsStroked = true });
            pathFigureUI.Segments.Add(new LineSegment { Point = p7, IsStroked = true });
            // Goes back to the left wall's x at the bottom, then straight up to p1 to close the
            // figure.
            pathFigureUI.Segments.Add(new LineSegment { Point = new Point(p8.X, p7.Y), IsStroked = true });
            pathFigureUI.Segments.Add(new LineSegment { Point = p1, IsStroked = true });
        }

        var pathGeometryUI = new PathGeometry();
        pathGeometryUI.Figures.Add(pathFigureUI);

        // The single path sits inside a GeometryGroup, and that group is what ShapeGeometry
        // receives.
        var geometrygroup = new GeometryGroup();
        geometrygroup.Children.Add(pathGeometryUI);

        new DrawingBrush(new GeometryDrawing()
        {
            Brush = new SolidColorBrush(Color.FromRgb(255, 255, 255), 1),
            Pen = new Pen(new SolidColorBrush(Color.FromRgb(255, 255, 255), 1), 0, null, PenLineCap.Flat, PenLineJoin.Miter, 10),
            Geometry = geometrygroup
        })
        { Stretch = Stretch.Fill };

        // Assigning a new instance every time raises a property change, so anything bound to
        // ShapeGeometry picks up the new outline.
        ShapeGeometry = geometrygroup;
    }

    /// <summary>
    /// Raises the event again with this header as its source, so handlers see the header instead of
    /// the inner close button.
    /// </summary>
    private void OnCloseButtonClick(object? sender, RoutedEventArgs e)
    {
        var newEventArgs = new RoutedEventArgs(CloseClickEvent, this);
        RaiseEvent(newEventArgs);
    }
    public override void Render(DrawingContext drawingContext)
    {
        base.Render(drawingContext);
    }

    /// <summary>
    /// Runs each time a template is applied, which can happen more than once in the control's life.
    /// </summary>
    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);

        var closeButton = e.NameScope.Find<Button>("PART_CloseButton");
        if (closeButton != null)
        {
            // Removing the handler before adding it stops a second template application on the
            // same button from registering OnCloseButtonClick twice.
            closeButton.Click -= OnCloseButtonClick;
            closeButton.Click += OnCloseButtonClick;
        }
    }
    /// <summary>
    /// The cached checked state alone would catch this on the next layout pass; calling here
    /// rebuilds the outline at once.
    /// </summary>
    private void SimTabItemHeader_Checked(object? sender, RoutedEventArgs e)
    {
        RefreshCheckedAppearance();
    }

    /// <summary>
    /// Rebuilds are skipped while either dimension is zero. The 0.5 tolerance stops sub-pixel
    /// layout jitter from rebuilding the outline on every pass.
    /// </summary>
    private void SimTabItemHeader_LayoutUpdated(object? sender, EventArgs e)
    {
        // Compare current bounds and checked state against the last built shape.
        // If any of them changed, rebuild the shape.
        if (Bounds.Width > 0 && Bounds.Height > 0 &&
            (Math.Abs(lastActualWidth - Bounds.Width) > 0.5 ||
             Math.Abs(lastActualHeight - Bounds.Height) > 0.5 ||
             lastIsChecked != IsChecked))
        {
            RefreshCheckedAppearance();
        }
    }

    /// <summary>
    /// Public, so callers can force a rebuild, for example after changing something the cache does
    /// not track. InvalidateVisual queues a redraw, and UpdateShapeGeometry then builds the outline
    /// at once from the current Bounds.
    /// </summary>
    public void RefreshCheckedAppearance()
    {
        // Reset the cached values so the shape is always rebuilt
        lastIsChecked = default;
        lastActualWidth = -1;
        lastActualHeight = -1;
        
        InvalidateVisual();
        UpdateShapeGeometry();
    }
}
