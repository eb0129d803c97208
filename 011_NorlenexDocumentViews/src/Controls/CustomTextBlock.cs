/*
 * Lays out and paints text glyph by glyph in an Avalonia templated control, supporting horizontal
 * text, a rotated layout (Rotate90) and columns stacked top to bottom (Bottom2Top). Measurement
 * asks TextUtil.GetRows to break the text into rows of FormattedTextHolder items, then sums their
 * heights and widths with padding to produce a desired size. Rendering calls GetTextPositionInfos
 * to turn the same rows into per-glyph points according to TextAlignment and direction, draws each
 * glyph through DrawText, and then adds strikethrough, underline and digit-marking lines. Font,
 * spacing, direction and text changes invalidate both measure and visual, so layout and painting
 * stay in step. IsPrintView switches drawing to whole-unit rounded positions and rebuilt glyph
 * text. GetAutoHeight, GetAutoWidth and GetTextActualWidth compute a size only while the control
 * has not yet been given bounds.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Rendering;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using norlenex.Util.TableLayout;
using Norlenex.Document.Views.ViewModels;
using norlenex.Util;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Path = System.IO.Path;

namespace Norlenex.Document.Views.Controls;

/// <summary>
/// Each glyph is drawn as its own FormattedText at a computed point rather than through a single
/// text layout, and Background is filled across the full bounds before any glyph is drawn.
/// </summary>
public class CustomTextBlock : Avalonia.Controls.Primitives.TemplatedControl
{
    /// <summary>
    /// Sum of line heights from the last horizontal layout pass. GetTextPositionInfos resets it to
    /// 0 on every call, and only its horizontal branch adds to it, so it stays 0 after Rotate90 or
    /// Bottom2Top layouts.
    /// </summary>
    private double textTotalHeight;
    public static readonly Avalonia.StyledProperty<string> TextProperty = Avalonia.AvaloniaProperty.Register<CustomTextBlock, string>(nameof(Text), string.Empty, false, BindingMode.OneWay, null, null, false);
    /// <summary>
    /// The coerce callback acts as a change hook: it redraws the control and returns the alignment
    /// unchanged. Alignment only moves glyphs inside the box, so no remeasure is requested.
    /// </summary>
    public static readonly Avalonia.StyledProperty<TextAlignment> TextAlignmentProperty = Avalonia.AvaloniaProperty.Register<CustomTextBlock, TextAlignment>(nameof(TextAlignment), TextAlignment.Center, false, BindingMode.OneWay, null, OnTextAlignmentChanged, false);
    /// <summary>
    /// The default collection is created once, when the property is registered; the constructor
    /// gives each instance its own collection. The coerce callback redraws the control and returns
    /// the collection unchanged.
    /// </summary>
    public static readonly Avalonia.StyledProperty<TextDecorationCollection> TextDecorationsProperty = Avalonia.AvaloniaProperty.Register<CustomTextBlock, TextDecorationCollection>(nameof(TextDecorations), new TextDecorationCollection(), false, BindingMode.OneWay, null, OnTextDecorationsChanged, false);
    /// <summary>
    /// Gap added between successive rows, or between successive columns in Bottom2Top, both in
    /// measurement and in glyph placement.
    /// </summary>
    public static readonly Avalonia.StyledProperty<double> LineSpacingProperty = Avalonia.AvaloniaProperty.Register<CustomTextBlock, double>(nameof(LineSpacing), 0, false, BindingMode.OneWay, null, null, false);
    /// <summary>
    /// No change callback is registered here. Only the CLR setter runs OnIsPrintViewChanged, so a
    /// value that arrives through SetValue or a binding changes rounding and glyph rebuilding in
    /// DrawText but does not trigger that hook.
    /// </summary>
    public static readonly Avalonia.StyledProperty<bool> IsPrintViewProperty = Avalonia.AvaloniaProperty.Register<CustomTextBlock, bool>(nameof(IsPrintView), false, false, BindingMode.OneWay, null, null, false);
    /// <summary>
    /// Gap added between neighbouring glyphs in a row. Placement reads it through
    /// ActualCharacterSpacing, which drops it under Justify.
    /// </summary>
    public static readonly Avalonia.StyledProperty<double> CharacterSpacingProperty = Avalonia.AvaloniaProperty.Register<CustomTextBlock, double>(nameof(CharacterSpacing), 0, false, BindingMode.OneWay, null, null, false);
    /// <summary>
    /// When true, every glyph whose text is exactly "6", "9" or "0" gets a bottom line, even
    /// without an Underline decoration.
    /// </summary>
    public static readonly Avalonia.StyledProperty<bool> Show690LineProperty = Avalonia.AvaloniaProperty.Register<CustomTextBlock, bool>(nameof(Show690Line), false, false, BindingMode.OneWay, null, null, false);
    public static readonly Avalonia.StyledProperty<TextDirection> TextDirectionProperty = Avalonia.AvaloniaProperty.Register<CustomTextBlock, TextDirection>(nameof(TextDirection), norlenex.Util.TextDirection.Normal, false, BindingMode.OneWay, null, null, false);
    /// <summary>
    /// Lower bound for GetAutoHeight, and the value it returns once the control already has a
    /// height or when measuring throws.
    /// </summary>
    private const double MinAutoHeight = 1;
    private const double MinAutoWidth = 1;
    public CustomTextBlock()
    {
        // Replaces the shared registration default so that each control has its own decoration
        // collection.
        TextDecorations = new TextDecorationCollection();
        ClipToBounds = false; //设置文本框拉高的时候，文本超出边界也会显示出来，不会被遮挡住
        // DataContext is read once, at construction. If it is not yet a DocumentElementViewModel,
        // print view starts as false. Assigning IsPrintView here also runs OnIsPrintViewChanged.
        var viewModel = DataContext as DocumentElementViewModel;
        IsPrintView = viewModel?.IsPrintView ?? false;
        // Repeats the Alias setup that the IsPrintView setter already performed, so the mode is
        // set whichever path runs.
        UpdateTextRenderingMode();
    }

    /// <summary>
    /// Routes Text changes through OnTextChanged, then invalidates layout and rendering for every
    /// property that changes glyph metrics, row breaks or painting.
    /// </summary>
    protected override void OnPropertyChanged(Avalonia.AvaloniaPropertyChangedEventArgs change)
    {
        // The base call runs first so Avalonia's own property handling is done before this control
        // reacts.
        base.OnPropertyChanged(change);
        if (change.Property == TextProperty)
        {
            var oldValue = change.OldValue;
            var newValue = change.NewValue;
            OnTextChanged();
        }
        else if (change.Property == IsEnabledProperty)
        {
            var oldValue = (bool)change.OldValue;
            var newValue = (bool)change.NewValue;
        }
        // These properties change glyph sizes, spacing or the direction of the layout, so the
        // desired size must be recomputed, not only the painted pixels.
        if (change.Property == TextProperty
            || change.Property == FontSizeProperty
            || change.Property == FontFamilyProperty
            || change.Property == TextDirectionProperty
            || change.Property == BackgroundProperty
            || change.Property == ForegroundProperty
            ||change.Property == FontWeightProperty
            ||change.Property == FontStyleProperty
            || change.Property == LineSpacingProperty
            || change.Property == CharacterSpacingProperty)
        {
            InvalidateMeasure();
            InvalidateVisual();
        }
    }

    /// <summary>
    /// Reapplies Alias rendering and redraws, because LayoutRound and DrawText both branch on
    /// IsPrintView. The sender is expected to be a CustomTextBlock.
    /// </summary>
    private static void
        OnIsPrintViewChanged(object sender)
    {
        var ctrl = sender as CustomTextBlock;
        ctrl.UpdateTextRenderingMode();
        ctrl.InvalidateVisual();
    }

    /// <summary>
    /// Coerce callback used only for its side effect; the returned value is the one passed in.
    /// </summary>
    private static TextAlignment OnTextAlignmentChanged(Avalonia.AvaloniaObject @object, TextAlignment alignment)
    {
        (@object as CustomTextBlock).OnTextAlignmentChanged();
        return alignment;
    }

    /// <summary>
    /// Coerce callback used only to trigger a redraw; the collection passes through unchanged.
    /// </summary>
    private static TextDecorationCollection OnTextDecorationsChanged(Avalonia.AvaloniaObject @object, TextDecorationCollection collection)
    {
        (@object as CustomTextBlock).OnTextDecorationsChanged();
        return collection;
    }

    /// <summary>
    /// Sets the attached RenderOptions text rendering mode to Alias on this control, writing it
    /// only when it differs. It applies in both print and screen view.
    /// </summary>
    void UpdateTextRenderingMode()
    {
        if (Avalonia.Media.RenderOptions.GetTextRenderingMode(this) != Avalonia.Media.TextRenderingMode.Alias)
            Avalonia.Media.RenderOptions.SetTextRenderingMode(this, TextRenderingMode.Alias);
    }

    public bool IsPrintView
    {
        get => GetValue(IsPrintViewProperty);
        set
        {
            // SetCurrentValue changes the effective value without replacing a binding or style
            // that set the property.
            SetCurrentValue(IsPrintViewProperty, value);
            OnIsPrintViewChanged(this);
        }
    }

    public double LineSpacing
    {
        get => (double)GetValue(LineSpacingProperty);
        set => SetCurrentValue(LineSpacingProperty, value);
    }

    public double CharacterSpacing
    {
        get
        {
            return (double)GetValue(CharacterSpacingProperty);
        }

        set
        {
            SetCurrentValue(CharacterSpacingProperty, value);
        }
    }

    public TextDecorationCollection TextDecorations
    {
        get => GetValue(TextDecorationsProperty);
        set => SetCurrentValue(TextDecorationsProperty, value);
    }

    public TextAlignment TextAlignment
    {
        get => GetValue(TextAlignmentProperty);
        set => SetCurrentValue(TextAlignmentProperty, value);
    }

    public string Text { get => GetValue(TextProperty); set => SetCurrentValue(TextProperty, value); }
    /// <summary>
    /// Decorations only add lines around already placed glyphs, so a redraw is enough.
    /// </summary>
    private void OnTextDecorationsChanged()
    {
        InvalidateVisual();
    }
    protected virtual void OnTextAlignmentChanged()
    {
        InvalidateVisual();
    }
    /// <summary>
    /// Virtual hook for subclasses. New text can change the row count and the widths, so both
    /// measure and render are invalidated.
    /// </summary>
    protected virtual void OnTextChanged()
    {
        InvalidateMeasure();
        InvalidateVisual();
    }

    /// <summary>
    /// Justify spreads the free space between glyphs itself, so the fixed character gap is dropped
    /// for it. GetRows and the placement loops read this value, not CharacterSpacing.
    /// </summary>
    public double ActualCharacterSpacing
    {
        get
        {
            if (TextAlignment == TextAlignment.Justify)
            {
                return 0;
            }
            return CharacterSpacing;
        }
    }

    /// <summary>
    /// Line gap handed to TextUtil.GetRows; it is zero under Justify and LineSpacing otherwise.
    /// </summary>
    public double ActualLineSpacing
    {
        get
        {
            if (TextAlignment == TextAlignment.Justify)
            {
                return 0;
            }
            return LineSpacing;
        }
    }

    /// <summary>
    /// DrawText uses this in print view to rebuild a glyph's text from its string with the current
    /// font size and foreground. The flow is always left-to-right.
    /// </summary>
    protected FormattedText GetRenderFormattedText(string text, Typeface typeface)
    {
        return new FormattedText(
            text, CultureInfo.CurrentCulture, Avalonia.Media.FlowDirection.LeftToRight, typeface, FontSize, Foreground);
    }

    /// <summary>
    /// Both branches build a left-to-right FormattedText in the current culture with the control's
    /// font size and foreground.
    /// </summary>
    protected FormattedText GetFormattedText(string text, Typeface typeface)
    {
        if (IsPrintView)
        {
            return new FormattedText(
                text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface,
                FontSize, Foreground);
        }
        else
        {
            return new FormattedText(
                text, CultureInfo.CurrentCulture, Avalonia.Media.FlowDirection.LeftToRight, typeface, FontSize, Foreground);
        }
    }

    /// <summary>
    /// Fills the background and draws the glyphs. Any exception is logged so that a failing glyph
    /// does not stop the rest of the visual tree from rendering.
    /// </summary>
    public override void Render(Avalonia.Media.DrawingContext drawingContext)
    {
        base.Render(drawingContext);
       


        try
        {
            // This typeface includes FontStretch, but DrawText builds its own typeface with
            // FontStretch.Normal for the glyphs it actually draws.
            var typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
            var height = Bounds.Height;
            var width = Bounds.Width;
            // The background is painted before the NaN checks, so a box with an unknown size still
            // gets its fill attempt before text drawing is skipped.
            drawingContext.DrawRectangle(Background, null, new Rect(0, 0, width, height));
            if (double.IsNaN(height))
            {
                return;
            }
            if (double.IsNaN(width))
            {
                return;
            }
            // Hands off to the private overload, which places the glyphs and draws them together
            // with their decoration lines.
            Render(drawingContext, typeface);
        }
        catch (Exception e)
        {
            Log.Error($"Error: {e}");
        }
    }

    /// <summary>
    /// Horizontal is how a text element stores this direction (TextElementViewModel), Normal how
    /// this block names it.
    /// </summary>
    private bool IsHorizontal => TextDirection == TextDirection.Normal || TextDirection == TextDirection.Horizontal;

    /// <summary>
    /// Returns the value unchanged; every pen width in Render passes through here.
    /// </summary>
    private double GetPenThickness(double value)
    {
        return value;
    }
    /// <summary>
    /// Horizontal and Rotate90 text wrap against a width and grow in height; Bottom2Top wraps
    /// against a height and grows in width. Any other direction, and any exception, falls through
    /// to the base measure of the template.
    /// </summary>
    protected override Avalonia.Size MeasureOverride(Avalonia.Size constraint)
    {
        try
        {
            if (IsHorizontal
                    || TextDirection == TextDirection.Rotate90)
            {
                if (!string.IsNullOrEmpty(Text))
                {
                    // Wrap width comes from Width, then MaxWidth, then the constraint. For
                    // example, Width NaN, MaxWidth infinite and a constraint of 200 give w = 200.
                    double w = double.IsNaN(Width) ? MaxWidth : Width;
                    if (double.IsNaN(w) || double.IsInfinity(w)) w = constraint.Width;
                    // The height limit is the previous arranged height (Bounds.Height), not the
                    // constraint being measured.
                    var rows = TextUtil.GetRows(w, Bounds.Height, Text, FontFamily, FontSize, ActualCharacterSpacing, ActualLineSpacing, Foreground, FontStyle, FontWeight, FontStretch, TextDirection);
                    // EN: Filter invalid rows (Count == 0)
                    // CH: 过滤掉无效的行（Count == 0）
                    rows = rows.Where(t => t.Count > 0).ToList();
                    // Adds vertical padding and floors the result at 1, so non-empty text never
                    // measures to zero height. For example, rows totalling 0.4 with no padding
                    // become 1.
                    var height = GetTextHeight(rows, FontFamily, FontSize, Foreground, FontStyle, FontWeight, FontStretch);
                    double finalHeight = height + Padding.Top + Padding.Bottom;
                    if (finalHeight < 1)
                    {
                        finalHeight = 1;
                    }
                    double finalWidth = GetTextWidth(rows, FontFamily, FontSize, Foreground, FontStyle, FontWeight, FontStretch) + Padding.Left + Padding.Right;
                    // Width is capped at the available width. An infinite constraint does not cap
                    // it, and the checks below reset any infinite, NaN or negative result to 0.
                    if (finalWidth > constraint.Width) finalWidth = constraint.Width;
                    // EN: Clamp infinity/NaN to 0
                    if (double.IsInfinity(finalWidth) || double.IsNaN(finalWidth) || finalWidth < 0)
                    {
                        finalWidth = 0;
                    }
                    if (double.IsInfinity(finalHeight) || double.IsNaN(finalHeight) || finalHeight < 0)
                    {
                        finalHeight = 0;
                    }

                    return new Avalonia.Size((finalWidth), (finalHeight));
                }
                else
                {
                    // Empty text claims the full available width but no height. An infinite or NaN
                    // width becomes 0, because Avalonia rejects a non-finite desired size.
                    double infWidth = constraint.Width;
                    if (double.IsInfinity(infWidth) || double.IsNaN(infWidth) || infWidth < 0)
                    {
                        infWidth = 0;
                    }
                    return new Avalonia.Size(infWidth, 0);
                }
            }
            else if (TextDirection == TextDirection.Bottom2Top)
            {
                if (!string.IsNullOrEmpty(Text))
                {
                    // Mirrors the horizontal case along the other axis: the wrap height comes from
                    // Height, then MaxHeight, then the constraint.
                    double h = double.IsNaN(Height) ? MaxHeight : Height;
                    if (double.IsNaN(h) || double.IsInfinity(h)) h = constraint.Height;
                    // The width limit is the previous arranged width (Bounds.Width).
                    var rows = TextUtil.GetRows(Bounds.Width, h, Text, FontFamily, FontSize, ActualCharacterSpacing, ActualLineSpacing, Foreground, FontStyle, FontWeight, FontStretch, TextDirection);
                    // EN: Filter invalid rows (Count == 0)
                    // CH: 过滤掉无效的行（Count == 0）
                    rows = rows.Where(t => t.Count > 0).ToList();
                    var width = GetTextWidth(rows, FontFamily, FontSize, Foreground, FontStyle, FontWeight, FontStretch);
                    double finalWidth = width + Padding.Left + Padding.Right;
                    // Floors the column width at 1, so non-empty vertical text always reserves a
                    // visible strip.
                    if (finalWidth < 1)
                    {
                        finalWidth = 1;
                    }
                    double finalHeight = GetTextHeight(rows, FontFamily, FontSize, Foreground, FontStyle, FontWeight, FontStretch) + Padding.Top + Padding.Bottom;
                    // Height is capped only by a finite constraint, unlike the horizontal branch,
                    // which compares against the constraint width directly.
                    if (finalHeight > constraint.Height && !double.IsInfinity(constraint.Height) && !double.IsNaN(constraint.Height))
                    {
                        finalHeight = constraint.Height;
                    }
                    if (double.IsInfinity(finalHeight) || double.IsNaN(finalHeight) || finalHeight < 0)
                    {
                        finalHeight = 0;
                    }
                    if (double.IsInfinity(finalWidth) || double.IsNaN(finalWidth) || finalWidth < 0)
                    {
                        finalWidth = 0;
                    }

                    return new Avalonia.Size((finalWidth), (finalHeight));
                }
                else
                {
                    // Empty vertical text takes the full available height and no width, with
                    // non-finite heights reset to 0.
                    double infHeight = constraint.Height;
                    if (double.IsInfinity(infHeight) || double.IsNaN(infHeight) || infHeight < 0)
                    {
                        infHeight = 0;
                    }
                    return new Avalonia.Size(0, infHeight);
                }
            }
        }
        catch (Exception e)
        {
            Log.Error($"Error: {e}");
        }

        // Reached for directions other than the three handled above, and after a logged exception.
        return base.MeasureOverride(constraint);
    }
    /// <summary>
    /// Content height without padding. By default it is the sum of each row's tallest glyph plus
    /// LineSpacing between rows; for example, rows of tallest 16 and 18 with LineSpacing 4 give 38.
    /// Every row must be non-empty because Max throws on an empty sequence, which is why callers
    /// drop rows with Count 0 first. A null list gives 0.
    /// </summary>
    protected double GetTextHeight(List<List<FormattedTextHolder>> rows, FontFamily fontFamily, double fontSize, IBrush foreground, FontStyle fontStyle, FontWeight fontWeight, FontStretch fontStretch)
    {
        if (rows == null)
        {
            return 0;
        }
        double totalHeight = rows.Sum(r => r.Max(w => w.Formatted.GetActualHeight(w.Text))) + (rows.Count - 1) * LineSpacing;
        // In Rotate90 each row is laid out as a band stacked downward, so its height contribution
        // is its widest glyph. The default sum above is replaced here.
        if (TextDirection == TextDirection.Rotate90)
        {
            totalHeight = rows.Sum(r =>
            {
                // Each band is at least fontSize thick, so maxWidth can be zero only when both the
                // glyph widths and fontSize are zero.
                var maxWidth = r.Max(w => Math.Max(w.Formatted.GetActualWidth(), fontSize));
                if (maxWidth == 0)
                {
                    // Falls back to the width of a single sample glyph built with the same font
                    // settings.
                    maxWidth = Math.Max(TextUtil.GetTestFormattedText(fontFamily, fontSize, foreground, fontStyle, fontWeight, fontStretch, "宽").Formatted.GetActualWidth(), fontSize);
                }
                return maxWidth;
            }) + (rows.Count - 1) * LineSpacing;
        }
        else if (TextDirection == TextDirection.Bottom2Top)
        {
            // Bottom2Top height comes entirely from TextUtil.GetVerticalLayoutHeight, using the
            // font size and CharacterSpacing.
            totalHeight = TextUtil.GetVerticalLayoutHeight(rows, fontSize, CharacterSpacing);
        }
        return totalHeight;
    }

    /// <summary>
    /// Content width without padding. By default it is the widest row, counting glyph widths plus
    /// CharacterSpacing between glyphs; for example, widths 10, 10 and 12 with spacing 2 give 36. A
    /// null list gives 0, and each row must be non-empty for Max and Sum to work.
    /// </summary>
    protected double GetTextWidth(List<List<FormattedTextHolder>> rows, FontFamily fontFamily, double fontSize, IBrush foreground, FontStyle fontStyle, FontWeight fontWeight, FontStretch fontStretch)
    {
        if (rows == null)
        {
            return 0;
        }
        double totalWidth = rows.Max(row => row.Sum(w => w.Formatted.GetActualWidth()) + (row.Count - 1) * CharacterSpacing);

        if (TextDirection == TextDirection.Rotate90)
        {
            // Rotate90 width is computed entirely by TextUtil.GetRotateNeg90LayoutWidth.
            totalWidth = TextUtil.GetRotateNeg90LayoutWidth(rows, fontSize, CharacterSpacing);
        }
        else if (TextDirection == TextDirection.Bottom2Top)
        {
            // Bottom2Top columns sit side by side. Each column is as wide as its widest glyph,
            // with LineSpacing between columns; for example, columns 20 and 18 with spacing 4 give
            // 42.
            totalWidth = rows.Sum(r =>
            {
                var maxWidth = r.Max(w => w.Formatted.GetActualWidth());
                if (maxWidth == 0)
                {
                    // A column whose glyphs all measure zero width borrows the width of a sample
                    // glyph, so it still takes up space.
                    maxWidth = TextUtil.GetTestFormattedText(fontFamily, fontSize, foreground, fontStyle, fontWeight, fontStretch, "宽").Formatted.GetActualWidth();
                }
                return maxWidth;
            }) + (rows.Count - 1) * LineSpacing;
        }
        return totalWidth;
    }
    /// <summary>
    /// Computes a height only while the control has no usable height (Bounds.Height NaN or 0). Once
    /// it has been laid out, this returns MinAutoHeight (1), not the current height.
    /// </summary>
    public double GetAutoHeight()
    {
        try
        {
            if (double.IsNaN(Bounds.Height) || Bounds.Height == 0)
            {
                var text = Text;
                // Empty text is measured as "1", so an empty block still gets one line of height.
                if (string.IsNullOrEmpty(text))
                {
                    text = "1";
                }
                // The width limit falls back from Width to MaxWidth, then to double.MaxValue when
                // NaN. An infinite MaxWidth is passed on as it is.
                double w = double.IsNaN(Width) ? MaxWidth : Width;
                if (double.IsNaN(w)) w = double.MaxValue;
                var rows = TextUtil.GetRows(w, Bounds.Height, text, FontFamily, FontSize, ActualCharacterSpacing, ActualLineSpacing, Foreground, FontStyle, FontWeight, FontStretch, TextDirection);
                rows = rows.Where(t => t.Count > 0).ToList();
                var height = GetTextHeight(rows, FontFamily, FontSize, Foreground, FontStyle, FontWeight, FontStretch) + Padding.Top + Padding.Bottom;
                // The floor of 1 keeps a zero or negative total (for example, from negative
                // padding) from collapsing the block.
                height = Math.Max(MinAutoHeight, height);
                return height;
            }
        }
        catch (Exception e)
        {
            Log.Error($"Error: {e}");
        }
        return MinAutoHeight;

    }

    /// <summary>
    /// Unwrapped width of the text, computed only while Bounds.Width is NaN or not positive. It
    /// uses TextUtil.GetTextActualRows, which receives no width or height limit, and returns 1 once
    /// the control has a width or on error.
    /// </summary>
    public double GetTextActualWidth()
    {
        try
        {
            if (double.IsNaN(Bounds.Width) || Bounds.Width <= 0)
            {
                var text = Text;
                if (string.IsNullOrEmpty(text))
                {
                    text = "1";
                }
                var rows = TextUtil.GetTextActualRows(text, FontFamily, FontSize, Foreground, FontStyle, FontWeight, FontStretch);
                var width = GetTextWidth(rows, FontFamily, FontSize, Foreground, FontStyle, FontWeight, FontStretch) + Padding.Left + Padding.Right;
                // Floors the width at 1.
                width = Math.Max(MinAutoWidth, width);
                return width;
            }
        }
        catch (Exception e)
        {
            Log.Error($"Error: {e}");
        }
        return MinAutoHeight;

    }

    /// <summary>
    /// Computes a width only while Bounds.Width is NaN or 0, wrapping against Height, then
    /// MaxHeight, then double.MaxValue. It returns MinAutoWidth (1) otherwise or on error.
    /// </summary>
    public double GetAutoWidth()
    {
        try
        {
            if (double.IsNaN(Bounds.Width) || Bounds.Width == 0)
            {
                var text = Text;
                if (string.IsNullOrEmpty(text))
                {
                    text = "1";
                }
                double h = double.IsNaN(Height) ? MaxHeight : Height;
                if (double.IsNaN(h)) h = double.MaxValue;
                // Foreground is passed as an immutable copy here, whereas other GetRows calls pass
                // the live brush.
                var rows = TextUtil.GetRows(Bounds.Width, h, text, FontFamily, FontSize, ActualCharacterSpacing, ActualLineSpacing, Foreground.ToImmutable(), FontStyle, FontWeight, FontStretch, TextDirection);
                var width = GetTextWidth(rows, FontFamily, FontSize, Foreground, FontStyle, FontWeight, FontStretch) + Padding.Left + Padding.Right;
                // Floors the width at 1, matching the other auto-size helpers.
                width = Math.Max(MinAutoWidth, width);
                return width;
            }
        }
        catch (Exception e)
        {
            Log.Error($"Error: {e}");
        }

        return MinAutoWidth;
    }

    /// <summary>
    /// Placement of one glyph: its FormattedText, its string and its top-left point. Left and Right
    /// give its horizontal extent, which Render uses to span row-wide lines.
    /// </summary>
    public class TextPositionInfo
    {
        public FormattedText FormattedText { get; set; }
        public string Text { get; set; }
        public Point Point { get; set; }
        /// <summary>
        /// Right is the point's X plus the glyph's actual width, not its advance.
        /// </summary>
        public double Right => Point.X + FormattedText.GetActualWidth();
        public double Left => Point.X;
    }

    /// <summary>
    /// Draws every glyph placed by GetTextPositionInfos, then adds decoration lines whose
    /// orientation follows TextDirection. Null text draws nothing.
    /// </summary>
    private void Render(DrawingContext drawingContext, Typeface typeface)
    {
        if (Text == null)
        {
            return;
        }
        var hasUnderLine = false;
        var hasThroughLine = false;
        // Read once, so every glyph in this pass uses the same setting.
        var show690Line = Show690Line;
        if (TextDecorations != null)
        {
            // Only Strikethrough and Underline locations set a flag; other decoration locations
            // are ignored by this drawing code.
            foreach (var item in TextDecorations)
            {
                if (item.Location == TextDecorationLocation.Strikethrough)
                {
                    hasThroughLine = true;
                }
                else if (item.Location == TextDecorationLocation.Underline)
                {
                    hasUnderLine = true;
                }
            }
        }
        {
            // offset is 0, so each row's line position is the first glyph's baseline. The two 0.05
            // factors set pen thickness relative to the font size (FontSize 20 gives 1.0), and
            // lineOffset is also added directly as a 0.05 shift below the baseline.
            double offset = 0;
            double hundredOffset = 0.05;
            double lineOffset = 0.05;

            foreach (var rows in GetTextPositionInfos(typeface))
            {
                // A single baseline, taken from the row's first glyph, is used for every
                // decoration line in that row.
                var baseline = rows.First().FormattedText.Baseline - offset * FontSize;
                var lineThickness = GetPenThickness(lineOffset * FontSize);
                var bottomLineThickness = GetPenThickness(hundredOffset * FontSize);

                // pen draws strikethrough lines and bottomPen draws underlines and digit marks.
                // Both scale by 0.05, so they currently have the same width.
                var pen = new Pen(Foreground, lineThickness);
                var bottomPen = new Pen(Foreground, bottomLineThickness);
                foreach (var item in rows)
                {
                    DrawText(drawingContext, typeface, item.FormattedText, item.Point, item.Text);
                    // In Rotate90 a glyph occupies a slot running from Point.Y down by its width.
                    // The strike line runs vertically through the middle of its stack advance, and
                    // the underline runs vertically at x plus the baseline.
                    if (TextDirection == TextDirection.Rotate90)//vertical text
                    {
                        var startPoint = item.Point.Y;
                        var endPoint = item.Point.Y + item.FormattedText.GetActualWidth();
                        var x = item.Point.X;
                        var stackAdvance = item.FormattedText.GetStackAdvance(item.Text, FontSize, true, TextDirection.Rotate90);
                        if (hasThroughLine)
                        {
                            var horizontalX = x + stackAdvance / 2;
                            drawingContext.DrawLine(pen, new Point(horizontalX, startPoint), new Point(horizontalX, endPoint));
                        }
                        // A glyph gets a bottom line when the whole text is underlined, or when
                        // digit marking is on and the glyph is a 6, 9 or 0.
                        if (hasUnderLine || (show690Line && Is690Char(item.Text)))//vertical 690Line
                        {
                            var throughX = x + baseline + lineOffset;
                            drawingContext.DrawLine(bottomPen, new Point(throughX, startPoint), new Point(throughX, endPoint));
                        }
                    }
                    // In Bottom2Top each glyph gets its own horizontal lines across its width:
                    // strikethrough at half its stack advance and the bottom line at the baseline.
                    if (TextDirection == TextDirection.Bottom2Top)
                    {
                        var startPoint = item.Point.X;
                        var endPoint = item.Point.X + item.FormattedText.GetActualWidth();
                        var y = item.Point.Y;
                        var stackAdvance = item.FormattedText.GetStackAdvance(item.Text, FontSize, true, TextDirection.Bottom2Top);
                        if (hasThroughLine)
                        {
                            var horizontalY = y + stackAdvance / 2;
                            drawingContext.DrawLine(pen, new Point(startPoint, horizontalY), new Point(endPoint, horizontalY));
                        }
                        if (hasUnderLine || (show690Line && Is690Char(item.Text)))
                        {
                            var throughY = y + baseline + lineOffset;
                            drawingContext.DrawLine(bottomPen, new Point(startPoint, throughY), new Point(endPoint, throughY));
                        }
                    }
                    // Horizontal text marks single digits only when there is no underline, because
                    // the row-wide underline below already covers them.
                    if (IsHorizontal && !hasUnderLine)
                    {
                        if (show690Line && Is690Char(item.Text))
                        {
                            var startPoint = item.Point.X;
                            var endPoint = item.Point.X + item.FormattedText.GetActualWidth();
                            var y = item.Point.Y + baseline + lineOffset;
                            drawingContext.DrawLine(bottomPen, new Point(startPoint, y), new Point(endPoint, y));
                        }
                    }
                }
                // Row-wide lines run from the leftmost Left to the rightmost Right. Min and Max
                // are used because Right-aligned rows list their glyphs in reverse order. The
                // strike sits at half the first glyph's height and the underline at the baseline.
                if (IsHorizontal)
                {
                    var left = rows.Min(t => t.Left);
                    var right = rows.Max(t => t.Right);
                    var y = rows.First().Point.Y;
                    var height = rows.First().FormattedText.GetActualHeight(rows.First().Text);
                    if (hasThroughLine)
                    {
                        var throughY = y + height / 2;
                        drawingContext.DrawLine(pen, new Point(left, throughY), new Point(right, throughY));
                    }
                    if (hasUnderLine)
                    {
                        var throughY = y + baseline + lineOffset;
                        drawingContext.DrawLine(bottomPen, new Point(left, throughY), new Point(right, throughY));
                    }
                }
            };
        }
    }

    /// <summary>
    /// Rows are built for the content box, which is the arranged bounds minus padding. The method
    /// is virtual so subclasses can supply rows. These rows are not filtered; the placement loops
    /// stop at the first empty row.
    /// </summary>
    protected virtual List<List<FormattedTextHolder>> GetRows()
    {
        var w1 = Bounds.Width - Padding.Left - Padding.Right;
        var h1 = Bounds.Height - Padding.Top - Padding.Bottom;
        return TextUtil.GetRows(w1, h1, Text, FontFamily, FontSize, ActualCharacterSpacing, ActualLineSpacing, Foreground, FontStyle, FontWeight, FontStretch, TextDirection);
    }

    /// <summary>
    /// Top coordinate for the first row: the top padding, plus a centring offset from
    /// TableCellTextLayout.GetCenteredOrigin only when the control's VerticalAlignment is Center
    /// and there is at least one row.
    /// </summary>
    private double GetVerticalStart(List<List<FormattedTextHolder>> rows, double textAreaHeight)
    {
        var start = Padding.Top;
        if (VerticalAlignment != VerticalAlignment.Center || rows == null || rows.Count == 0)
        {
            return start;
        }

        var contentHeight = GetTextHeight(rows, FontFamily, FontSize, Foreground, FontStyle, FontWeight, FontStretch);
        return start + TableCellTextLayout.GetCenteredOrigin(textAreaHeight, contentHeight);
    }

    /// <summary>
    /// Gets the position information of all characters.
    /// </summary>
    protected virtual List<List<TextPositionInfo>> GetTextPositionInfos(Typeface typeface)
    {
        // Text is read once, so the null check and the rows describe the same value.
        var text = Text;
        // Reset first, so a null text or a non-horizontal layout leaves the total at 0.
        textTotalHeight = 0;
        if (text == null)
        {
            return new List<List<TextPositionInfo>>();
        }
        // widthAll and heightAll include padding; width and height are the content box. Right
        // alignment starts from widthAll minus the right padding.
        double widthAll = Bounds.Width;
        double heightAll = Bounds.Height;
        double width = widthAll - Padding.Left - Padding.Right;
        double height = heightAll - Padding.Top - Padding.Bottom;
        var rows = GetRows();
        var items = new List<List<TextPositionInfo>>();
        // Rotate90: each row becomes a band. Bands stack downward by their thickness plus
        // LineSpacing, and glyphs within a band advance along X by their stack advance.
        if (TextDirection == TextDirection.Rotate90)
        {
            var top = GetVerticalStart(rows, height);
            foreach (var columnList in rows)
            {
                var left = 0.0;
                var firsthfm = columnList.FirstOrDefault();
                if (firsthfm == null)
                {
                    // An empty row ends placement for it and for every row after it.
                    break;
                }
                // A band is as thick as its widest glyph, but never thinner than FontSize.
                var lineWidth = columnList.Max(w => Math.Max(w.Formatted.GetActualWidth(), FontSize));
                if (lineWidth == 0)
                {
                    lineWidth = Math.Max(TextUtil.GetTestFormattedText(FontFamily, FontSize, Foreground, FontStyle, FontWeight, FontStretch, "宽").Formatted.GetActualWidth(), FontSize);
                }

                List<TextPositionInfo> infos = new List<TextPositionInfo>();
                // The list is added before it is filled, so each row's glyphs keep row order in
                // the result.
                items.Add(infos);
                if (TextAlignment == TextAlignment.Left)
                {
                    left = Padding.Left;
                    foreach (var item in columnList)
                    {
                        var info = new TextPositionInfo { FormattedText = item.Formatted, Text = item.Text, Point = new Point(left, top) };
                        infos.Add(info);
                        left += item.Formatted.GetStackAdvance(item.Text, FontSize, true, TextDirection.Rotate90);
                        left += ActualCharacterSpacing;
                    }
                }
                else if (TextAlignment == TextAlignment.Justify)
                {
                    if (columnList.Count > 0)
                    {
                        left = Padding.Left;
                        // Justify example: content width 100 and three glyphs with advance 20
                        // leave 40 to spare, so the step is 20 and glyphs start at 0, 40 and 80
                        // past the padding, ending exactly at 100.
                        double totalHeight = columnList.Sum(w => w.Formatted.GetStackAdvance(w.Text, FontSize, true, TextDirection.Rotate90));
                        double fillHeight = width - totalHeight;
                        // When the glyphs are wider than the box, the gaps become 0 rather than
                        // negative and the glyphs run past the edge.
                        if (fillHeight < 0) fillHeight = 0;
                        double stepY = 0;
                        if (columnList.Count == 1)
                        {
                            // A single glyph has no gaps to fill, so it is centred instead.
                            left += fillHeight / 2;
                        }
                        else
                        {
                            stepY = fillHeight / (columnList.Count - 1);
                        }
                        foreach (var item in columnList)
                        {
                            var info = new TextPositionInfo { FormattedText = item.Formatted, Text = item.Text, Point = new Point(left, top) };
                            infos.Add(info);
                            left += item.Formatted.GetStackAdvance(item.Text, FontSize, true, TextDirection.Rotate90);
                            left += stepY;
                        }
                    }
                }
                else if (TextAlignment == TextAlignment.Right)
                {
                    // Right alignment walks the row backwards from the right edge, so this row's
                    // infos come out in reverse text order.
                    left = widthAll - Padding.Right;
                    // EN: Draw from bottom to top for Right alignment
                    // CH: 右对齐时，从下往上排列
                    for (int k = columnList.Count - 1; k >= 0; k--)
                    {
                        var item = columnList[k];
                        left = left - item.Formatted.GetStackAdvance(item.Text, FontSize, true, TextDirection.Rotate90);
                        var info = new TextPositionInfo { FormattedText = item.Formatted, Text = item.Text, Point = new Point(left, top) };
                        infos.Add(info);
                        left = left - ActualCharacterSpacing;
                    }
                }
                else
                {
                    // Every other alignment value, including Center, Start and End, centres the
                    // row. For example, width 100 with two advances of 20 and spacing 5 gives a
                    // total of 45, so the first glyph starts at padding plus 27.5.
                    double totalHeight = columnList.Sum(w => w.Formatted.GetStackAdvance(w.Text, FontSize, true, TextDirection.Rotate90)) + (columnList.Count - 1) * ActualCharacterSpacing;
                    left = Padding.Left + (width - totalHeight) / 2.0;
                    foreach (var item in columnList)
                    {
                        var info = new TextPositionInfo { FormattedText = item.Formatted, Text = item.Text, Point = new Point(left, top) };
                        infos.Add(info);
                        left += item.Formatted.GetStackAdvance(item.Text, FontSize, true, TextDirection.Rotate90);
                        left += ActualCharacterSpacing;
                    }
                }

                // The next band starts below this one, after its thickness and LineSpacing.
                top += lineWidth;
                top += LineSpacing;
            }
        }
        else if (TextDirection == TextDirection.Bottom2Top)
        {
            // Bottom2Top: columns run left to right and glyphs stack downward in each column. Each
            // glyph is centred horizontally in its column. This branch starts at Padding.Top and
            // does not use GetVerticalStart.
            var left = Padding.Left;
            foreach (var columnList in rows)
            {
                var top = 0.0;
                var firstwh = columnList.FirstOrDefault();
                if (firstwh == null)
                {
                    break;
                }
                // The column width is its widest glyph, with no FontSize floor, unlike the
                // Rotate90 band thickness.
                var lineWidth = columnList.Max(w => w.Formatted.GetActualWidth());
                if (lineWidth == 0)
                {
                    lineWidth = TextUtil.GetTestFormattedText(FontFamily, FontSize, Foreground, FontStyle, FontWeight, FontStretch, "宽").Formatted.GetActualWidth();
                }
                if (TextAlignment == TextAlignment.Left)
                {
                    List<TextPositionInfo> infos = new List<TextPositionInfo>();
                    items.Add(infos);
                    top = Padding.Top;
                    foreach (var item in columnList)
                    {
                        var info = new TextPositionInfo { FormattedText = item.Formatted, Text = item.Text };
                        // Centres the glyph in its column. For example, a column 20 wide and a
                        // glyph 14 wide give an offset of 3.
                        double adjustedX = left + (lineWidth - item.Formatted.GetActualWidth()) / 2.0;
                        info.Point = new Point(adjustedX, top);
                        infos.Add(info);
                        top += item.Formatted.GetStackAdvance(item.Text, FontSize, true, TextDirection.Bottom2Top);
                        top += ActualCharacterSpacing;
                    }
                    left += lineWidth;
                    left += LineSpacing;
                    // Each aligned branch advances to the next column itself and skips the shared
                    // centred tail below.
                    continue;
                }
                if (TextAlignment == TextAlignment.Justify)
                {
                    List<TextPositionInfo> infos = new List<TextPositionInfo>();
                    items.Add(infos);
                    if (columnList.Count > 0)
                    {
                        top = Padding.Top;
                        double totalHeight = columnList.Sum(w => w.Formatted.GetStackAdvance(w.Text, FontSize, true, TextDirection.Bottom2Top));
                        // The free space is measured against the content height; overflow again
                        // leaves the gaps at 0.
                        double fillHeight = height - totalHeight;
                        if (fillHeight < 0) fillHeight = 0;
                        double stepY = 0;
                        if (columnList.Count == 1)
                        {
                            top += fillHeight / 2;
                        }
                        else
                        {
                            stepY = fillHeight / (columnList.Count - 1);
                        }
                        foreach (var item in columnList)
                        {
                            var info = new TextPositionInfo { FormattedText = item.Formatted, Text = item.Text };
                            double adjustedX = left + (lineWidth - item.Formatted.GetActualWidth()) / 2.0;
                            info.Point = new Point(adjustedX, top);
                            infos.Add(info);
                            top += item.Formatted.GetStackAdvance(item.Text, FontSize, true, TextDirection.Bottom2Top);
                            top += stepY;
                        }
                    }
                    left += lineWidth;
                    left += LineSpacing;
                    continue;
                }
                if (TextAlignment == TextAlignment.Right)
                {
                    List<TextPositionInfo> infos = new List<TextPositionInfo>();
                    items.Add(infos);
                    // Right alignment stacks upward from the bottom padding, so glyphs are
                    // recorded in reverse order.
                    top = heightAll - Padding.Bottom;
                    // EN: Draw from bottom to top for Right alignment
                    // CH: 右对齐时，从下往上排列
                    for (int k = columnList.Count - 1; k >= 0; k--)
                    {
                        var item = columnList[k];
                        top = top - item.Formatted.GetStackAdvance(item.Text, FontSize, true, TextDirection.Bottom2Top);
                        var info = new TextPositionInfo { FormattedText = item.Formatted, Text = item.Text };
                        double adjustedX = left + (lineWidth - item.Formatted.GetActualWidth()) / 2.0;
                        info.Point = new Point(adjustedX, top);
                        infos.Add(info);
                        top = top - ActualCharacterSpacing;
                    }
                    left += lineWidth;
                    left += LineSpacing;
                    continue;
                }
                else
                {
                    double totalHeight = columnList.Sum(w => w.Formatted.GetStackAdvance(w.Text, FontSize, true, TextDirection.Bottom2Top)) + (columnList.Count - 1) * ActualCharacterSpacing;
                    // Centres the column vertically. When the column is taller than the box, the
                    // offset is negative and the first glyph starts above the top padding.
                    top = Padding.Top + (height - totalHeight) / 2.0;
                }

                // Shared tail used only by the centred case.
                List<TextPositionInfo> infos2 = new List<TextPositionInfo>();
                items.Add(infos2);
                foreach (var item in columnList)
                {
                    var info = new TextPositionInfo { FormattedText = item.Formatted, Text = item.Text };
                    double adjustedX = left + (lineWidth - item.Formatted.GetActualWidth()) / 2.0;
                    info.Point = new Point(adjustedX, top);
                    infos2.Add(info);
                    top += item.Formatted.GetStackAdvance(item.Text, FontSize, true, TextDirection.Bottom2Top);
                    top += ActualCharacterSpacing;
                }
                left += lineWidth;
                left += LineSpacing;
            }
        }
        else
        {
            // EN: Vertical placement: calculated offset for cell
            // CH: 垂直方向放置：用计算出的偏移
            var top = GetVerticalStart(rows, height);
            // Horizontal rows stack downward from the start given by GetVerticalStart, each as
            // tall as its tallest glyph plus LineSpacing.
            foreach (var rowList in rows)
            {
                double left = 0.0;
                var firstNorm = rowList.FirstOrDefault();
                if (firstNorm == null)
                {
                    break;
                }
                // Line height uses each glyph's actual height for its own text, not the font's
                // line height.
                var lineHeight = rowList.Max(w => w.Formatted.GetActualHeight(w.Text));

                this.textTotalHeight += lineHeight;
                List<TextPositionInfo> infos = new List<TextPositionInfo>();
                items.Add(infos);

                if (TextAlignment == TextAlignment.Left)
                {
                    left = Padding.Left;
                    foreach (var item in rowList)
                    {
                        var info = new TextPositionInfo { FormattedText = item.Formatted, Text = item.Text };
                        info.Point = new Point(left, top);
                        infos.Add(info);
                        left = left + item.Formatted.GetActualWidth();
                        left += ActualCharacterSpacing;
                    }
                }
                else if (TextAlignment == TextAlignment.Justify)
                {
                    if (rowList.Count > 0)
                    {

                        left = Padding.Left;
                        // Justify example: content width 90 and glyph widths 10, 10 and 10 leave
                        // 60, so the step is 30 and glyphs start at 0, 40 and 80 past the left
                        // padding.
                        double totalWidth = rowList.Sum(w => w.Formatted.GetActualWidth());
                        double fillWidth = width - totalWidth;
                        if (fillWidth < 0) fillWidth = 0;
                        double stepX = 0;
                        if (rowList.Count == 1)
                        {
                            left += fillWidth / 2;
                        }
                        else
                        {
                            stepX = fillWidth / (rowList.Count - 1);
                        }
                        foreach (var item in rowList)
                        {
                            var info = new TextPositionInfo { FormattedText = item.Formatted, Text = item.Text };
                            info.Point = new Point(left, top);
                            infos.Add(info);
                            left = left + item.Formatted.GetActualWidth();
                            left += stepX;
                        }
                    }
                }
                else if (TextAlignment == TextAlignment.Right)
                {
                    // Right alignment fills from the right padding leftward, so this row's infos
                    // are in reverse text order.
                    left = widthAll - Padding.Right;
                    // EN: Draw from right to left for Right alignment
                    // CH: 右对齐时，从右往左排列
                    for (int k = rowList.Count - 1; k >= 0; k--)
                    {
                        var item = rowList[k];
                        left = left - item.Formatted.GetActualWidth();
                        var info = new TextPositionInfo { FormattedText = item.Formatted, Text = item.Text };
                        info.Point = new Point(left, top);
                        infos.Add(info);
                        left = left - ActualCharacterSpacing;
                    }
                }
                else
                {
                    // Centres the row, including character spacing between glyphs, within the
                    // content width.
                    double totalWidth = rowList.Sum(w => w.Formatted.GetActualWidth()) + (rowList.Count - 1) * ActualCharacterSpacing;
                    left = Padding.Left + (width - totalWidth) / 2.0;
                    foreach (var item in rowList)
                    {
                        var info = new TextPositionInfo { FormattedText = item.Formatted, Text = item.Text };
                        info.Point = new Point(left, top);
                        infos.Add(info);
                        left = left + item.Formatted.GetActualWidth();
                        left += ActualCharacterSpacing;
                    }
                }

                top += lineHeight;
                top += LineSpacing;
            }
        }
        // One list per placed row, in row order. Within a row, glyphs follow the text order except
        // under Right alignment, where they are reversed.
        return items;
    }
    /// <summary>
    /// Draws text in drawingcontext. 
    /// Containsdraw print text and draw other text.
    /// Location effected：IsPrintView.
    /// </summary>
    private void DrawText(DrawingContext context, Typeface typeface, FormattedText item, Point point, string text)
    {
        // In print view the glyph's text is rebuilt from its string. In the Rotate90 path the
        // resulting formatted text still supplies the width used for the slot length.
        var itemText = item;
        if (IsPrintView)
        {
            itemText = GetRenderFormattedText(text, typeface);

        }

        // Positions are rounded to whole units only in print view; screen drawing keeps fractional
        // positions.
        var pointRound = new Point(LayoutRound(point.X), LayoutRound(point.Y));
        if (TextDirection == TextDirection.Rotate90)
        {
            // EN: Normal rotated char: same matrix as bitmap via TextUtil
            var logicalH = itemText.GetActualWidth();
            // The slot length is the glyph width, at least FontSize, then rounded in print view.
            // It is passed with the rounded origin to TextUtil.CreateRotateNeg90SlotMatrix to
            // build the transform.
            if (logicalH <= 0) logicalH = FontSize;
            logicalH = Math.Max(logicalH, FontSize);
            logicalH = LayoutRound(logicalH);
            var matrix = TextUtil.CreateRotateNeg90SlotMatrix(pointRound.X, pointRound.Y, logicalH);

            try
            {
                // The glyph is drawn at the origin of the pushed transform, and the transform is
                // removed when the using block ends.
                using (context.PushTransform(matrix))
                {
                    var cultureInfo = CultureInfo.CurrentCulture;
                    // Drawn glyphs use FontStretch.Normal, so FontStretch affects row measurement
                    // through GetRows but not how glyphs are drawn.
                    var typeface2 = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, FontStretch.Normal);
                    var displayText = new FormattedText(text, cultureInfo, Avalonia.Media.FlowDirection.LeftToRight, typeface2, this.FontSize, this.Foreground);
                    context.DrawText(displayText, new Point(0, 0));
                }
            }
            catch (Exception e)
            {
                Log.Error($"Error: {e}");
            }
        }
        else
        {
            // Non-rotated glyphs are drawn directly at the possibly rounded point. Failures are
            // logged per glyph so the remaining glyphs still draw.
            try
            {
                var cultureInfo = CultureInfo.CurrentCulture;
                var typeface3 = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, FontStretch.Normal);
                var displayText = new FormattedText(text, cultureInfo, Avalonia.Media.FlowDirection.LeftToRight, typeface3, this.FontSize, this.Foreground);
                context.DrawText(displayText, pointRound);
            }
            catch (Exception e)
            {
                Log.Error($"Error: {e}");
            }
        }
    }

    /// <summary>
    /// Math.Round uses round-half-to-even here, so 2.5 becomes 2 and 3.5 becomes 4.
    /// </summary>
    private double LayoutRound(double value)
    {
        if (IsPrintView)
        {
            return Math.Round(value);
        }
        return value;
    }

    /// <summary>
    /// Converts a solid Avalonia foreground into a System.Drawing brush with the same alpha, red,
    /// green and blue; any other brush type, or a null foreground, gives black.
    /// </summary>
    private System.Drawing.Brush GetBrush()
    {
        if (Foreground != null && Foreground is SolidColorBrush)
        {
            var brush = (Foreground as SolidColorBrush).Color;
            return new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(brush.A, brush.R, brush.G, brush.B));

        }
        return System.Drawing.Brushes.Black;
    }

    public TextDirection TextDirection
    {
        get => GetValue(TextDirectionProperty);
        set => SetCurrentValue(TextDirectionProperty, value);
    }

    public bool Show690Line
    {
        get => GetValue(Show690LineProperty);
        // SetValue stores a local value, whereas the other setters use SetCurrentValue, which
        // leaves bindings in place.
        set => SetValue(Show690LineProperty, value);
    }
    /// <summary>
    /// Matches only the exact one-character strings "6", "9" and "0"; longer strings such as "60",
    /// or null, return false.
    /// </summary>
    private static bool Is690Char(string number)
    {
        if (number == "6") return true;
        if (number == "9") return true;
        if (number == "0") return true;
        return false;
    }

}
