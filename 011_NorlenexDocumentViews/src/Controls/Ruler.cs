/*
 * Draws measurement rulers along the top and left edges of a single child, with tick marks and
 * labels whose spacing follows the product of BaseScale and Scale. Padding reserves a band of
 * RulerHeight pixels for each ruler, and ArrangeOverride clips the child to the area inside that
 * padding. When Target is set, the ruler listens to the target's LayoutUpdated event and turns the
 * target's top-left corner into Origin. Origin is measured relative to the content area, and the
 * ruler redraws whenever Origin moves. Render places tick zero at Origin and labels every tenth
 * tick, using NegativeForeground for labels before zero; DrawCursor then marks the edges of
 * SelectedRect in CursorBrush.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Media;
using System;
using System.Globalization;
using System.Linq;

namespace Norlenex.Document.Views.Controls
{
    public class Ruler : Decorator
    {
        /// <summary>
        /// Control whose top-left corner defines the ruler's zero point; changing it moves the
        /// LayoutUpdated subscription through OnTargetChanged.
        /// </summary>
        public static readonly StyledProperty<Control?> TargetProperty
    = AvaloniaProperty.Register<Ruler, Control?>(nameof(Target));


        public static readonly StyledProperty<IBrush> ForegroundProperty =
    AvaloniaProperty.Register<Ruler, IBrush>(nameof(Foreground), Brushes.Black);

        public static readonly StyledProperty<IBrush> NegativeForegroundProperty =
    AvaloniaProperty.Register<Ruler, IBrush>(nameof(NegativeForeground), Brushes.Red);


        public static readonly StyledProperty<IBrush> CursorBrushProperty =
AvaloniaProperty.Register<Ruler, IBrush>(nameof(CursorBrush), Brushes.Green);

        /// <summary>
        /// Rectangle in unscaled units whose four edges are marked by cursor lines; null means no
        /// cursor is drawn.
        /// </summary>
        public static readonly StyledProperty<Rect?> SelectedRectProperty =
AvaloniaProperty.Register<Ruler, Rect?>(nameof(SelectedRect));


        /// <summary>
        /// Added per side to the SelectedRect edges before they are scaled into pixels.
        /// </summary>
        public static readonly StyledProperty<Thickness> TargetContentMarginProperty =
AvaloniaProperty.Register<Ruler, Thickness>(nameof(TargetContentMargin));


        public static readonly StyledProperty<bool> IsHorizontalRulerVisibleProperty =
    AvaloniaProperty.Register<Ruler, bool>(nameof(IsHorizontalRulerVisible), true);

        public static readonly StyledProperty<bool> IsVerticalRulerVisibleProperty =
AvaloniaProperty.Register<Ruler, bool>(nameof(IsVerticalRulerVisible), true);



        /// <summary>
        /// Thickness in pixels of each ruler band; it also sets the padding and the tick lengths.
        /// </summary>
        public static readonly StyledProperty<double> RulerHeightProperty =
    AvaloniaProperty.Register<Ruler, double>(nameof(RulerHeight), 36);


        /// <summary>
        /// Pixel position of the target's top-left corner relative to the content area. It is
        /// negative when the target sits left of or above that area's edge.
        /// </summary>
        public static readonly StyledProperty<Point> OriginProperty =
    AvaloniaProperty.Register<Ruler, Point>(nameof(Origin), new Point(0, 0));


        /// <summary>
        /// Multiplied by BaseScale to get pixels per unit in Render and in the cursor methods.
        /// </summary>
        public static readonly StyledProperty<double> ScaleProperty =
   AvaloniaProperty.Register<Ruler, double>(nameof(Scale), 1);

        public static readonly StyledProperty<double> BaseScaleProperty =
   AvaloniaProperty.Register<Ruler, double>(nameof(BaseScale), 1);


        public Control? Target
        {
            get => GetValue(TargetProperty);
            set => SetCurrentValue(TargetProperty, value);
        }


        public IBrush Foreground
        {
            get => GetValue(ForegroundProperty);
            set => SetCurrentValue(ForegroundProperty, value);
        }

        public IBrush NegativeForeground
        {
            get => GetValue(NegativeForegroundProperty);
            set => SetValue(NegativeForegroundProperty, value);
        }

        /// <summary>
        /// The font properties are TextElement's attached properties, so each getter returns
        /// whatever value the ruler currently has for them, including styled or inherited values.
        /// </summary>
        public double FontSize
        {
            get => (double)GetValue(TextElement.FontSizeProperty)!;
            set => SetCurrentValue(TextElement.FontSizeProperty, value);
        }

        public Avalonia.Media.FontFamily FontFamily
        {
            get => GetValue(TextElement.FontFamilyProperty)!;
            set => SetCurrentValue(TextElement.FontFamilyProperty, value);
        }

        public FontStretch FontStretch
        {
            get => GetValue(TextElement.FontStretchProperty)!;
            set => SetCurrentValue(TextElement.FontStretchProperty, value);
        }

        public FontStyle FontStyle
        {
            get => GetValue(TextElement.FontStyleProperty)!;
            set => SetCurrentValue(TextElement.FontStyleProperty, value);
        }

        public FontWeight FontWeight
        {
            get => GetValue(TextElement.FontWeightProperty)!;
            set => SetCurrentValue(TextElement.FontWeightProperty, value);
        }

        public IBrush? CursorBrush
        {
            get => GetValue(CursorBrushProperty);
            set => SetCurrentValue(CursorBrushProperty, value);
        }

        public Rect? SelectedRect
        {
            get => GetValue(SelectedRectProperty);
            set => SetCurrentValue(SelectedRectProperty, value);
        }

        public Thickness TargetContentMargin
        {
            get => GetValue(TargetContentMarginProperty);
            set => SetCurrentValue(TargetContentMarginProperty, value);
        }

        public bool IsHorizontalRulerVisible
        {
            get => GetValue(IsHorizontalRulerVisibleProperty);
            set => SetValue(IsHorizontalRulerVisibleProperty, value);
        }

        public bool IsVerticalRulerVisible
        {
            get => GetValue(IsVerticalRulerVisibleProperty);
            set => SetValue(IsVerticalRulerVisibleProperty, value);
        }

        public double RulerHeight
        {
            get => (double)GetValue(RulerHeightProperty);
            set => SetValue(RulerHeightProperty, value);
        }

        public Point Origin
        {
            get => GetValue(OriginProperty);
            set => SetValue(OriginProperty, value);
        }

        public double Scale
        {
            get => (double)GetValue(ScaleProperty);
            set => SetValue(ScaleProperty, value);
        }

        public double BaseScale
        {
            get => (double)GetValue(BaseScaleProperty);
            set => SetValue(BaseScaleProperty, value);
        }

        /// <summary>
        /// Registers the class-wide hooks that keep padding, origin tracking and redraws in step
        /// with property changes.
        /// </summary>
        static Ruler()
        {
            // Style related properties
            TextElement.FontSizeProperty.Changed.AddClassHandler<Ruler>(
                (control, e) => control.OnFontSizeChanged(e));
            TextElement.FontFamilyProperty.Changed.AddClassHandler<Ruler>(
                (control, e) => control.OnFontFamilyChanged(e));
            TextElement.FontWeightProperty.Changed.AddClassHandler<Ruler>(
                (control, e) => control.OnFontWeightChanged(e));

            FocusableProperty.OverrideMetadata(typeof(Ruler), new StyledPropertyMetadata<bool>(false));


            // Changing any of these properties schedules a redraw. The font properties are not
            // listed here; their coerce callbacks below call InvalidateVisual instead.
            AffectsRender<Ruler>(ForegroundProperty, NegativeForegroundProperty, CursorBrushProperty, SelectedRectProperty, TargetContentMarginProperty, IsHorizontalRulerVisibleProperty, IsVerticalRulerVisibleProperty, OriginProperty, ScaleProperty, BaseScaleProperty);

            RulerHeightProperty.Changed.AddClassHandler<Ruler>(OnRulerSizeChanged);
            // Ticks and labels that run past the ruler's bounds are cut off rather than painted
            // over neighbours.
            ClipToBoundsProperty.OverrideMetadata(typeof(Ruler), new StyledPropertyMetadata<bool>(true));
            // Sets the default family to "Aril" as written. Each coercion passes through
            // OnFontFamilyValueChanged, which requests a redraw and returns the value unchanged.
            TextElement.FontFamilyProperty.OverrideMetadata(typeof(Ruler), new StyledPropertyMetadata<Avalonia.Media.FontFamily>(new Avalonia.Media.FontFamily("Aril"), coerce: new Func<AvaloniaObject, Avalonia.Media.FontFamily, Avalonia.Media.FontFamily>(OnFontFamilyValueChanged)));

            TextElement.FontSizeProperty.OverrideMetadata(typeof(Ruler),
                new StyledPropertyMetadata<double>(12, coerce: new Func<AvaloniaObject, double, double>(OnFontSizeValueChanged)));
            UseLayoutRoundingProperty.OverrideMetadata(typeof(Ruler),
                new StyledPropertyMetadata<bool>(true));
            TextElement.FontStretchProperty.OverrideMetadata(typeof(Ruler),
            new StyledPropertyMetadata<FontStretch>(FontStretch.Normal, coerce: new Func<AvaloniaObject, FontStretch, FontStretch>(OnFontStretchValueChanged)));
            TextElement.FontStyleProperty.OverrideMetadata(typeof(Ruler),
                new StyledPropertyMetadata<FontStyle>(FontStyle.Normal, coerce: new Func<AvaloniaObject, FontStyle, FontStyle>(OnFontStyleValueChanged)));

            TextElement.FontWeightProperty.OverrideMetadata(typeof(Ruler),
                new StyledPropertyMetadata<FontWeight>(FontWeight.Regular, coerce: new Func<AvaloniaObject, FontWeight, FontWeight>(OnFontWeightValueChanged)));


            // Keeps the LayoutUpdated subscription on whichever control is currently Target.
            TargetProperty.Changed.AddClassHandler<Ruler>(OnTargetChanged);
        }

        /// <summary>
        /// Padding is computed once here from the current values; with the defaults it is (36, 36,
        /// 0, 0), so the child starts below and to the right of both bands.
        /// </summary>
        public Ruler()
        {
            var paddingLeft = IsVerticalRulerVisible ? RulerHeight : 0;
            var paddingTop = IsHorizontalRulerVisible ? RulerHeight : 0;
            Padding = new Thickness(paddingLeft, paddingTop, 0, 0);
        }


        /// <summary>
        /// Clips the child to the space left after padding. For example, a 500x400 final size with
        /// 36 padding on the left and top gives a 464x364 clip. Math.Max keeps the clip from going
        /// negative when the ruler is smaller than its padding.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var size = base.ArrangeOverride(finalSize);

            if (Child != null)
            {
                var availableWidth = Math.Max(0, finalSize.Width - Padding.Left - Padding.Right);
                var availableHeight = Math.Max(0, finalSize.Height - Padding.Top - Padding.Bottom);

                var clipRect = new RectangleGeometry(new Rect(0, 0, availableWidth, availableHeight));
                Child.Clip = clipRect;
            }

            return size;
        }

        /// <summary>
        /// Builds a label from the current font properties; negative selects NegativeForeground,
        /// otherwise Foreground is used.
        /// </summary>
        protected FormattedText GetFormattedText(string text, bool negative)
        {
            return new FormattedText(
                text,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
                FontSize,
                negative ? NegativeForeground : Foreground);
        }

        private void OnFontWeightChanged(AvaloniaPropertyChangedEventArgs e)
        {
        }

        private void OnFontFamilyChanged(AvaloniaPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Resets padding to RulerHeight on both the left and top and redraws, whatever the
        /// visibility flags are.
        /// </summary>
        private void OnFontSizeChanged(AvaloniaPropertyChangedEventArgs e)
        {
            Padding = new Thickness(RulerHeight, RulerHeight, 0, 0);
            InvalidateVisual();
        }


        /// <summary>
        /// Moves the handler from the old target to the new one. The removal just before the
        /// addition means a handler that is already attached ends up attached once, not twice.
        /// </summary>
        private static void OnTargetChanged(object? sender, AvaloniaPropertyChangedEventArgs args)
        {
            var ruler = sender as Ruler;
            if (args.OldValue != null)
            {
                (args.OldValue as Control).LayoutUpdated -= ruler.Target_LayoutUpdated;
            }
            if (args.NewValue != null)
            {
                var control = args.NewValue as Control;
                control.LayoutUpdated -= ruler.Target_LayoutUpdated;
                control.LayoutUpdated += ruler.Target_LayoutUpdated;
            }
        }


        /// <summary>
        /// Used as a coerce callback so that any new font family triggers a redraw; the value
        /// itself is never altered.
        /// </summary>
        private static Avalonia.Media.FontFamily OnFontFamilyValueChanged(AvaloniaObject d, Avalonia.Media.FontFamily family)
        {
            (d as Control).InvalidateVisual();
            return family;
        }


        private static IBrush OnForegroundValueChanged(AvaloniaObject d, IBrush brush)
        {
            (d as Control).InvalidateVisual();
            return brush;
        }

        private static FontWeight OnFontWeightValueChanged(AvaloniaObject d, FontWeight weight)
        {
            (d as Control).InvalidateVisual();
            return weight;
        }

        private static FontStyle OnFontStyleValueChanged(AvaloniaObject d, FontStyle style)
        {
            (d as Control).InvalidateVisual();
            return style;
        }

        private static FontStretch OnFontStretchValueChanged(AvaloniaObject d, FontStretch stretch)
        {
            (d as Control).InvalidateVisual();
            return stretch;
        }

        /// <summary>
        /// Coerce callback for FontSize: requests a redraw and passes the size through unchanged.
        /// </summary>
        private static double OnFontSizeValueChanged(AvaloniaObject d, double arg2)
        {
            (d as Control).InvalidateVisual();
            return arg2;
        }

        /// <summary>
        /// Called on every RulerHeight change so the padding bands keep matching the new height.
        /// </summary>
        protected static void OnRulerSizeChanged(Ruler ruler, AvaloniaPropertyChangedEventArgs e)
        {
            ruler.Padding = new Thickness(ruler.RulerHeight, ruler.RulerHeight, 0, 0);
            ruler.InvalidateVisual();
        }


        /// <summary>
        /// Converts the target's corner into ruler coordinates, then subtracts the padding. For
        /// example, a corner at (136, 86) with 36 padding gives Origin (100, 50). TranslatePoint
        /// returns null when the two controls share no visual ancestor, and the ?? 0 fallbacks then
        /// give (0, 0). Origin is written and the ruler redrawn only when the value differs, which
        /// avoids a redraw on every layout pass.
        /// </summary>
        private void Target_LayoutUpdated(object? sender, EventArgs e)
        {
            var target = Target;
            var localLocation = target.TranslatePoint(new Point(0, 0), this);
            var originX = localLocation?.X - Padding.Left;
            var originY = localLocation?.Y - Padding.Top;
            var origin = new Point(originX ?? 0, originY ?? 0);
            if (Origin != origin)
            {
                Origin = origin;
                InvalidateVisual();
            }
        }

        public override void Render(DrawingContext drawingContext)
        {
            base.Render(drawingContext);
            if (!IsHorizontalRulerVisible && !IsVerticalRulerVisible)
                return;


            // 设置刻度线样式
            var pen = new Pen(Foreground, 1);
            // Fixed at 1, so the density formulas below depend only on unitScale.
            var dpi = 1;
            // 根据缩放比例调整刻度密度
            var unitScale = BaseScale * Scale;
            // digitBy is the number of units per tick, and step is the pixel gap between ticks.
            // For unitScale 0.5, digitBy is 5*ceil(2) = 10 and step is 5. For unitScale 2, digitBy
            // is ceil(2.5) = 3 and step is 6. For any positive unitScale, step stays at or above 5
            // pixels.
            long digitBy = 5;
            if (unitScale <= 1)
            {
                digitBy = 5 * (long)Math.Ceiling(dpi / unitScale);
            }
            else
            {
                digitBy = (long)Math.Ceiling(5 * dpi / unitScale);
            }
            var step = unitScale * digitBy;


            // 刻度长度计算
            var tickLength0 = RulerHeight * 0.2;
            // Each tick runs from its start fraction down to RulerHeight. Labelled ticks therefore
            // span 80% of the band, fifth ticks 60% and the rest 30%.
            var tickLength5 = RulerHeight * 0.4;
            var tickLength1 = RulerHeight * 0.7;
            // Labels sit on the top edge of the horizontal ruler and on the left edge of the
            // vertical one.
            var textTop = RulerHeight * 0.0;
            var textPaddingLeft = 3.0;
            // 绘制水平标尺
            if (IsHorizontalRulerVisible)
            {
                // Nothing is drawn along the top unless the ruler is wider than one band.
                if (Bounds.Width > RulerHeight)
                {
                    var offset = IsVerticalRulerVisible ? RulerHeight : 0;
                    // tickBase is the tick index, possibly fractional, at the left edge of the
                    // content area. Ceiling picks the first whole tick at or right of that edge,
                    // and tickX adds the leftover fraction. Example: Origin.X = -12 and step = 5
                    // give tickBase 2.4, index 3 and tickX = offset + 3. Index 0 always falls at
                    // offset + Origin.X.
                    var tickBase = -Origin.X / step;
                    long index = (long)Math.Ceiling(tickBase);
                    var tickX = offset + (index - tickBase) * step;
                    while (tickX < Bounds.Width)
                    {
                        // C# remainder keeps the dividend's sign, so negative multiples of 10 and
                        // 5 also give 0 and get long ticks. Labels show index*digitBy without its
                        // sign, and negative values are drawn in NegativeForeground instead.
                        if (index % 10 == 0)
                        {
                            var ft = GetFormattedText($"{Math.Abs(index * digitBy)}", index < 0);
                            drawingContext.DrawText(ft, new Point(tickX + textPaddingLeft, textTop));
                            drawingContext.DrawLine(pen, new Point(tickX, tickLength0), new Point(tickX, RulerHeight));
                        }
                        else if (index % 5 == 0)
                        {
                            drawingContext.DrawLine(pen, new Point(tickX, tickLength5), new Point(tickX, RulerHeight));
                        }
                        else
                        {
                            drawingContext.DrawLine(pen, new Point(tickX, tickLength1), new Point(tickX, RulerHeight));
                        }
                        tickX += step;
                        index++;
                    }
                    // Baseline along the bottom of the top band, starting one pixel before offset.
                    drawingContext.DrawLine(pen, new Point(offset - 1, RulerHeight), new Point(Bounds.Width, RulerHeight));
                }
            }

            // 绘制垂直标尺
            if (IsVerticalRulerVisible)
            {
                if (Bounds.Height > RulerHeight)
                {
                    var offset = IsVerticalRulerVisible ? RulerHeight : 0;
                    var tickBase = -Origin.Y / step;
                    long index = (long)Math.Ceiling(tickBase);
                    var tickY = offset + (index - tickBase) * step;
                    while (tickY < Bounds.Height)
                    {
                        if (index % 10 == 0)
                        {
                            var ft = GetFormattedText($"{Math.Abs(index * digitBy)}", index < 0);
                            // The label is not rotated; it sits at the band's left edge, shifted
                            // textPaddingLeft pixels below its tick.
                            drawingContext.DrawText(
                                ft,
                                new Point(textTop, tickY + textPaddingLeft));
                            drawingContext.DrawLine(pen, new Point(tickLength0, tickY), new Point(RulerHeight, tickY));
                        }
                        else if (index % 5 == 0)
                        {
                            drawingContext.DrawLine(pen, new Point(tickLength5, tickY), new Point(RulerHeight, tickY));
                        }
                        else
                        {
                            drawingContext.DrawLine(pen, new Point(tickLength1, tickY), new Point(RulerHeight, tickY));
                        }
                        tickY += step;
                        index++;
                    }
                    // Baseline along the right edge of the left band.
                    drawingContext.DrawLine(pen, new Point(RulerHeight, offset - 1), new Point(RulerHeight, Bounds.Height));
                }
            }
            // Drawn last so the cursor lines lie on top of the ticks.
            DrawCursor(drawingContext);

        }

        /// <summary>
        /// Marks the left and right edges on the top ruler and the top and bottom edges on the left
        /// ruler; each mark is skipped when its ruler is hidden.
        /// </summary>
        private void DrawCursor(DrawingContext drawingContext)
        {
            if (SelectedRect != null)
            {
                var rect = SelectedRect.Value;
                var margin = TargetContentMargin;
                // Each edge is shifted by the matching margin side: Left with Left, Right with
                // Right, Top with Top and Bottom with Bottom.
                DrawHorizontalCursor(drawingContext, rect.Left + margin.Left);
                DrawHorizontalCursor(drawingContext, rect.Right + margin.Right);

                DrawVerticalCursor(drawingContext, rect.Top + margin.Top);
                DrawVerticalCursor(drawingContext, rect.Bottom + margin.Bottom);
            }
        }

        /// <summary>
        /// Uses the same mapping as the ticks, with unit 0 at Origin.X plus the band width.
        /// Example: x = 20, unitScale 2, Origin.X = -12 and RulerHeight 36 give tickX = 40 - 12 +
        /// 36 = 64.
        /// </summary>
        private void DrawHorizontalCursor(DrawingContext drawingContext, double x)
        {
            if (!IsHorizontalRulerVisible)
                return;

            var unitScale = BaseScale * Scale;
            var tickX = x * unitScale + Origin.X + RulerHeight;
            drawingContext.DrawLine(new Pen(CursorBrush, 2), new Point(tickX, 0), new Point(tickX, RulerHeight));
        }

        /// <summary>
        /// Vertical counterpart: the unit value is scaled, shifted by Origin.Y and the band height,
        /// and drawn as a 2-pixel line across the left band.
        /// </summary>
        private void DrawVerticalCursor(DrawingContext drawingContext, double y)
        {
            if (!IsVerticalRulerVisible)
                return;

            var unitScale = BaseScale * Scale;
            var tickY = y * unitScale + Origin.Y + RulerHeight;
            drawingContext.DrawLine(new Pen(CursorBrush, 2), new Point(0, tickY), new Point(RulerHeight, tickY));
        }
    }
}
