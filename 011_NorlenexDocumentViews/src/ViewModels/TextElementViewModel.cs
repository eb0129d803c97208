/*
 * Keeps a text element's edit box size and its font size in step with each other, for horizontal,
 * rotated and vertical text. Size changes from the base class arrive in OnHeightChanged and
 * OnWidthChanged, which work out a font size from the new box. Font, text, style and spacing
 * changes go the other way and resize the box through AutoWidth, AutoHeight or
 * SetEditBoxSizeFromFont. Several flags shared by these paths (_isUpdatingHeight,
 * _isUpdatingWidth, _isUpdatingFontSize, _suppressFontBoxAdapt) stop one direction from feeding
 * back into the other. A per-direction size cache lets a box return to its earlier size when the
 * text direction is switched back.
 */
using Avalonia;
using Avalonia.Layout;
using Avalonia.Media;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using norlenex.Util;
using Norlenex.Document.Views.DataBindings;
using Norlenex.Document.Views.Elements;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using System.Windows.Input;
using Norlenex.Documents.ViewModels;
using Norlenex.Documents.DataBindings;

namespace Norlenex.Document.Views.ViewModels
{
    /// <summary>
    /// View model for a TextElement. Every style property reads and writes the model directly and
    /// raises its own change notifications. It also implements the auto-width callback, which maps
    /// onto IsWidthBase.
    /// </summary>
    public class TextElementViewModel : DocumentElementViewModel, IIsAutoWidthChanged
    {
        /// <summary>
        /// When true, OnIsAutoWidthChanged always resolves IsWidthBase to true, and OnHeightChanged
        /// never takes its early return.
        /// </summary>
        public bool IsWidthBaseFixedAsTrue { get; set; } = true;
        public bool CanEqualRatioScale { get; set; } = true;
        /// <summary>
        /// The model is already attached by the base constructor, so every property read here
        /// (IsFill, Height, Text, TextDirection) comes from the element being wrapped.
        /// </summary>
        public TextElementViewModel(TextElement element, DocumentViewModel parent) : base(element, parent)
        {
            // Read once, so both font-rewrite checks and the auto-size check below use the same
            // preview/read-only state.
            var sharedPrintPreview = IsSharedPrintOrPreviewClone;

            // Only horizontal and rotated text get a font size derived from the stored height.
            // Vertical text is handled by the width-based block that follows.
            if (TextEditBoxLayout.ShouldRewriteFillFontSizeOnConstruct(IsFill, sharedPrintPreview)
                && Height > MinHeight)
            {
                if (TextDirection == TextDirection.Horizontal
                    || TextDirection == TextDirection.HorizontalRotate)
                {
                    // The font size needed to fill the current height is measured from the current
                    // text. For example, if text at size 12 measures 16 high and Height is 32,
                    // fontSize is 24.0.
                    var fontSize = GetFontSizeByHeight(Height);
                    var scale = fontSize / FontSize;
                    // The stored size is replaced only when the measured size differs by more than
                    // the tolerance band. With a stored size of 12, a measured 20 gives scale 1.67
                    // and is applied. A measured 14 gives 1.17 and is ignored. Measured sizes
                    // below MinFontSize are never written.
                    if (scale > 1.5 || scale < 0.75)
                    {
                        // This writes the model directly, bypassing the FontSize setter, so no
                        // edit-box adaptation runs during construction.
                        if (fontSize >= MinFontSize)
                            Model.FontSize = fontSize;
                    }
                }
            }

            // Mirror of the block above for vertical text, where the width of the box is the
            // measure that follows the font size.
            if (TextEditBoxLayout.ShouldRewriteFillFontSizeOnConstruct(IsFill, sharedPrintPreview)
                && Width > MinWidth
                && TextDirection == TextDirection.Vertical)
            {
                var fontSize = GetFontSizeByWidth(Width);
                var scale = fontSize / FontSize;
                if (scale > 1.5 || scale < 0.75)
                {
                    if (fontSize >= MinFontSize)
                        Model.FontSize = fontSize;
                }
            }

            // Builds the initial decoration collection from the stored underline and strikethrough
            // flags.
            this.UpdateDecorations();
            SaveCurrentValues();
            AcceptsReturn = true;
            IsInputMethodEnabled = true;
            // Auto-sizing needs non-empty text and a positive cross dimension. Vertical text fits
            // its width to a known height; horizontal and rotated text fit their height to a known
            // width.
            if (TextEditBoxLayout.ShouldAutoSizeToText(IsFill, sharedPrintPreview))
            {
                if (!string.IsNullOrEmpty(Text)
                    && Height > 0
                    && TextDirection == TextDirection.Vertical)
                    AutoWidth();
                if (!string.IsNullOrEmpty(Text)
                    && Width > 0)
                {
                    if (TextDirection == TextDirection.Horizontal
                        || TextDirection == TextDirection.HorizontalRotate)
                        AutoHeight();
                }
            }

            // Unsubscribing first keeps exactly one handler attached, even if this line runs again
            // on the same instance.
            this.PropertyChanged -= this.TextElementViewModel_PropertyChanged;
            this.PropertyChanged += this.TextElementViewModel_PropertyChanged;
        }

        /// <summary>
        /// 打印/预览副本共用的布局判定：预览中，或父文档为只读/打印视图时为 true。
        /// </summary>
        protected bool IsSharedPrintOrPreviewClone
        {
            get
            {
                if (IsPreview)
                    return true;
                return OwnerDocument?.IsReadOnly == true || OwnerDocument?.IsPrintView == true;
            }
        }
        /// <summary>
        /// Applies host-supplied display options in one step. The direction-picker properties are
        /// plain auto-properties or computed getters without their own notifications, so every
        /// UI-facing value that depends on them is re-announced at the end. Model.IsFill is written
        /// directly, so the IsFill setter's alignment change and auto-size are skipped.
        /// </summary>
        public void Initialize(bool isWidthBaseFixedAsTrue, bool canEqualRatioScale, bool isDisplayTextDirection, bool isDisplayVertical, bool isFill, bool isPrintColumnHeader, bool isWidthBase)
        {
            IsWidthBaseFixedAsTrue = isWidthBaseFixedAsTrue;
            CanEqualRatioScale = canEqualRatioScale;
            IsDisplayTextDirection = isDisplayTextDirection;

            IsDisplayVertical = isDisplayVertical;
            Model.IsFill = isFill;
            IsPrintColumnHeader = isPrintColumnHeader;
            IsWidthBase = isWidthBase;

            OnPropertyChanged(nameof(IsDisplayTextDirection));
            OnPropertyChanged(nameof(IsDisplayVertical));
            OnPropertyChanged(nameof(TextDirections));
            OnPropertyChanged(nameof(TextDirectionItemWidth));
            OnPropertyChanged(nameof(TextDirectionItemSelectedWidth));
            OnPropertyChanged(nameof(HorizontalIconWidth));
            OnPropertyChanged(nameof(HorizontalRotateIconWidth));
            OnPropertyChanged(nameof(VerticalIconWidth));
            OnPropertyChanged(nameof(TextDirectionListMargin));
        }

        /// <summary>
        /// Listens to this instance's own notifications. When IsFill or TextDirection is announced,
        /// it raises one more parameterless notification.
        /// </summary>
        private void TextElementViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // 文字方向或是否铺满属性变化后重绘画框
                case nameof(IsFill):
                case nameof(TextDirection):
                    OnPropertyChanged();
                    break;
            }
        }

        public override bool IsDrawEnabled => false;

        public override bool CanAntiWhite()
        {
            return true;
        }

        /// <summary>
        /// Reports whether the height follows the content. Fill or stretched alignment allow both
        /// dimensions. Otherwise vertical text allows height only and horizontal text allows width
        /// only, which is why CanUpdateWidth returns the opposite for Vertical.
        /// </summary>
        public override bool CanUpdateHeight
        {
            get
            {
                if (IsFill)
                    return true;
                if (VerticalAlignment == VerticalAlignment.Stretch)
                    return true;

                if (TextDirection == TextDirection.Vertical)
                    return true;
                return false;
            }
        }
        public override bool CanUpdateWidth
        {
            get
            {
                if (IsFill)
                    return true;
                if (VerticalAlignment == VerticalAlignment.Stretch)
                    return true;

                if (TextDirection == TextDirection.Vertical)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// These three re-entrancy flags are set only inside try/finally blocks, so they are always
        /// cleared even when a nested update throws.
        /// </summary>
        private bool _isUpdatingHeight = false;
        private bool _isUpdatingWidth = false;
        private bool _isUpdatingFontSize = false;
        /// <summary>
        /// 批量写回规格值期间抑制编辑框与字号之间的相互自适应。
        /// </summary>
        private bool _suppressFontBoxAdapt = false;
        /// <summary>
        /// Backing field read directly by OnWidthChanged and AutoHeight. Writing it here does not
        /// raise the IsWidthBase notification.
        /// </summary>
        private bool _IsWidthBase = true;
        /// <summary>
        /// Last explicit non-fill box size for each direction, filled by CacheCurrentEditBoxSize
        /// and read back when the text direction changes. It is never cleared.
        /// </summary>
        private readonly Dictionary<TextDirection, (double width, double height)> _editBoxSizeByDirection = new Dictionary<TextDirection, (double width, double height)>();
        /// <summary>
        /// The new size is recorded for the current direction before any font work, so a later
        /// direction switch can restore it.
        /// </summary>
        protected override void OnHeightChanged(double oldHeight, double newHeight)
        {
            base.OnHeightChanged(oldHeight, newHeight);
            CacheCurrentEditBoxSize(TextDirection);
            var isVerticalDirection = TextDirection == TextDirection.Vertical;
            // Returns early only when the helper rejects font adaptation and
            // IsWidthBaseFixedAsTrue is false. In every other case the flag block and AutoWidth
            // below run.
            if (!TextEditBoxLayout.ShouldAdaptFontSizeToHeightResize(IsFill, IsSharedPrintOrPreviewClone, IsWidthBaseFixedAsTrue, isVerticalDirection)
                && !IsWidthBaseFixedAsTrue)
                return;
            _isUpdatingHeight = true;
            try
            {
                // The font is left unchanged when the resize came from the FontSize setter itself
                // (_isUpdatingFontSize), during bulk value restore, or when either height is zero,
                // as during first layout.
                if (TextEditBoxLayout.ShouldAdaptFontSizeToHeightResize(IsFill, IsSharedPrintOrPreviewClone, IsWidthBaseFixedAsTrue, isVerticalDirection)
                    && !_isUpdatingFontSize
                    && !_suppressFontBoxAdapt
                    && oldHeight > 0 && newHeight > 0)//编辑框高度变化 = 文字高度变化
                {
                    var fontSize = GetFontSizeByHeight(Height);

                    ApplyFontSizeFromEditBox(fontSize);
                }
            }
            finally
            {
                _isUpdatingHeight = false;
            }

            // Runs after the flag is cleared, so the width follows the font size just applied.
            AutoWidth();
        }

        /// <summary>
        /// Width counterpart of OnHeightChanged. It has no early return and uses _IsWidthBase where
        /// the height path uses IsWidthBaseFixedAsTrue.
        /// </summary>
        protected override void OnWidthChanged(double oldWidth, double newWidth)
        {
            base.OnWidthChanged(oldWidth, newWidth);
            CacheCurrentEditBoxSize(TextDirection);
            _isUpdatingWidth = true;
            try
            {
                var isVerticalDirection = TextDirection == TextDirection.Vertical;
                if (TextEditBoxLayout.ShouldAdaptFontSizeToWidthResize(IsFill, IsSharedPrintOrPreviewClone, _IsWidthBase, isVerticalDirection)
                    && !_isUpdatingFontSize
                    && !_suppressFontBoxAdapt
                    && oldWidth > 0 && newWidth > 0)//编辑框宽度变化 = 文字宽度变化
                {
                    // Vertical text measures width with the current height as a constraint.
                    // Horizontal text uses the unwrapped single-line width, so the font is scaled
                    // to fit the whole line into the new width.
                    if (isVerticalDirection)
                        ApplyFontSizeFromEditBox(GetFontSizeByWidth(Width));
                    else
                        ApplyFontSizeFromEditBox(GetFontSizeByActualWidth(Width));
                }
            }
            finally
            {
                _isUpdatingWidth = false;
            }

            // AutoHeight runs after _isUpdatingWidth is cleared, so the height reflects the
            // possibly new font size.
            AutoHeight();
        }

        /// <summary>
        /// Measures the text at a fixed reference size of 12 and scales linearly to the requested
        /// height, rounded to one decimal. Empty text is measured as "1" so the divisor is never
        /// the height of nothing.
        /// </summary>
        private double GetFontSizeByHeight(double height)
        {
            var fontSize = 12;

            var testText = Text;
            if (string.IsNullOrEmpty(testText))
                testText = "1";

            var testHeight = GetTextHeight(testText, fontSize);
            return System.Math.Round(fontSize * height / testHeight, 1);
        }

        /// <summary>
        /// Same linear scaling as GetFontSizeByHeight, but uses the width measured with the current
        /// Height as a constraint. For example, if the text is 30 wide at 12 and the target width
        /// is 45, the result is 18.0.
        /// </summary>
        private double GetFontSizeByWidth(double width)
        {
            var fontSize = 12;

            var testText = Text;
            if (string.IsNullOrEmpty(testText))
                testText = "1";

            var testWidth = GetTextWidth(testText, fontSize);
            return System.Math.Round(fontSize * width / testWidth, 1);
        }

        /// <summary>
        /// Uses the unconstrained single-line width, which the horizontal width-resize path needs.
        /// </summary>
        private double GetFontSizeByActualWidth(double width)
        {
            var fontSize = 12;

            var testText = Text;
            if (string.IsNullOrEmpty(testText))
                testText = "1";

            var testWidth = GetTextActualWidth(testText, fontSize);
            return System.Math.Round(fontSize * width / testWidth, 1);
        }


        /// <summary>
        /// Setting this does not resize anything by itself. AutoWidth and AutoHeight consult it the
        /// next time they run.
        /// </summary>
        public bool IsWidthBase
        {
            get => _IsWidthBase;
            set
            {
                if (_IsWidthBase != value)
                {
                    _IsWidthBase = value;
                    OnPropertyChanged(nameof(IsWidthBase));
                }
            }
        }

        /// <summary>
        /// 是否铺满
        /// </summary>
        public bool IsFill
        {
            // The value lives on the model, so it persists with the element.
            get
            {
                return Model.IsFill;
            }
            // Turning Fill on moves a stretched alignment to Top, and the CanUpdate properties are
            // re-announced because both depend on IsFill.
            set
            {
                if (Model.IsFill != value)
                {
                    Model.IsFill = value;
                    if (value && VerticalAlignment == VerticalAlignment.Stretch)
                        VerticalAlignment = VerticalAlignment.Top;
                    OnPropertyChanged(nameof(IsFill));
                    OnPropertyChanged(nameof(CanUpdateHeight));
                    OnPropertyChanged(nameof(CanUpdateWidth));

                    // Checks the new value rather than reading the property again. When the helper
                    // approves, the box is re-fitted to the text.
                    if (TextEditBoxLayout.ShouldAutoSizeToText(value, IsSharedPrintOrPreviewClone))
                    {
                        AutoWidth();
                        AutoHeight();
                    }
                }
            }
        }

        /// <summary>
        /// Hides the base Model with a typed view. The cast throws if the base model is not a
        /// TextElement.
        /// </summary>
        public new TextElement Model
        {
            get
            {
                return (TextElement)base.Model;
            }
        }

        private FontFamily _fontFamily;
        public FontFamily FontFamily
        {
            // An empty name or the stored placeholder name maps to the first entry in the shared
            // font list. Otherwise the first lookup result is cached in _fontFamily. A name not in
            // the list still yields a FontFamily built from that name.
            get
            {
                if (string.IsNullOrWhiteSpace(Model.FontFamily) || Model.FontFamily == "默认字体")
                    return DocumentViewModel.FontFamilys.First();
                if (_fontFamily == null)
                {
                    _fontFamily = DocumentViewModel.FontFamilys.FirstOrDefault(f => f.Name == Model.FontFamily);
                }
                if (_fontFamily == null)
                {
                    _fontFamily = new FontFamily(Model.FontFamily);
                }
                return _fontFamily;
            }
            set
            {
                // A null value stores an empty name, which the getter treats like the placeholder
                // and maps to the first shared font.
                if (value != null)
                {
                    Model.FontFamily = value.Name;
                }
                else
                {
                    Model.FontFamily = string.Empty;
                }

                // The cache is set directly to the assigned value, so the getter does not look the
                // name up again.
                _fontFamily = value;

                // Glyph metrics depend on the family, so the box is re-fitted before the change is
                // announced.
                AutoWidth();
                AutoHeight();

                OnPropertyChanged(nameof(FontFamily));
            }
        }

        private TextDecorationCollection _textDecorations = new TextDecorationCollection();
        public TextDecorationCollection TextDecorations
        {
            get => _textDecorations;
            set
            {
                if (_textDecorations != value)
                {
                    _textDecorations = value;
                    OnPropertyChanged(nameof(TextDecorations));
                }
            }
        }

        /// <summary>
        /// A single decoration instance per kind is reused across every rebuild of the collection.
        /// </summary>
        private TextDecoration _underLineDecoration = new TextDecoration() { Location = TextDecorationLocation.Underline };
        private TextDecoration _strikethroughDecoration = new TextDecoration() { Location = TextDecorationLocation.Strikethrough };
        public bool IsUnderLine
        {
            get
            {
                return Model.IsUnderline;
            }
            set
            {
                if (Model.IsUnderline != value)
                {
                    Model.IsUnderline = value;
                    UpdateDecorations();
                    OnPropertyChanged(nameof(IsUnderLine));
                }
            }
        }

        public TextAlignment TextAlignment
        {
            get
            {
                return Model.TextAlignment;
            }
            set
            {
                if (Model.TextAlignment != value)
                {
                    Model.TextAlignment = value;
                    OnPropertyChanged(nameof(TextAlignment));
                }
            }
        }

        /// <summary>
        /// Alignment affects CanUpdateHeight/CanUpdateWidth (Stretch allows both), so those are
        /// re-announced before the box is re-fitted.
        /// </summary>
        public VerticalAlignment VerticalAlignment
        {
            get
            {
                return Model.VerticalAlignment;
            }
            set
            {
                if (Model.VerticalAlignment != value)
                {
                    Model.VerticalAlignment = value;

                    OnPropertyChanged(nameof(VerticalAlignment));
                    OnPropertyChanged(nameof(CanUpdateHeight));
                    OnPropertyChanged(nameof(CanUpdateWidth));

                    AutoWidth();
                    AutoHeight();
                }
            }
        }

        public bool IsStrikethrough
        {
            get
            {
                return Model.IsStrikethrough;
            }
            set
            {
                if (Model.IsStrikethrough != value)
                {
                    Model.IsStrikethrough = value;

                    UpdateDecorations();

                    OnPropertyChanged(nameof(IsStrikethrough));
                }
            }
        }

        /// <summary>
        /// A new collection is assigned instead of mutating the old one, so the TextDecorations
        /// setter sees a different reference and raises its notification. Clearing the old
        /// collection first empties it for anything still holding it.
        /// </summary>
        private void UpdateDecorations()
        {
            TextDecorations.Clear();

            var newVal = new TextDecorationCollection();
            if (Model.IsUnderline)
                newVal.Add(_underLineDecoration);
            if (Model.IsStrikethrough)
                newVal.Add(_strikethroughDecoration);

            TextDecorations = newVal;
        }

        /// <summary>
        /// Bold changes glyph widths, so the box is re-fitted. FontWeight is announced as well
        /// because it is derived from this flag.
        /// </summary>
        public bool IsBold
        {
            get
            {
                return Model.IsBold;
            }
            set
            {
                if (Model.IsBold != value)
                {
                    Model.IsBold = value;

                    OnPropertyChanged(nameof(IsBold));
                    OnPropertyChanged(nameof(FontWeight));

                    AutoWidth();
                    AutoHeight();
                }
            }
        }

        public FontWeight FontWeight
        {
            get
            {
                if (Model.IsBold)
                    return FontWeight.Bold;
                return FontWeight.Normal;
            }
        }

        /// <summary>
        /// Italics only announces FontStyle and does not re-fit the box.
        /// </summary>
        public bool IsItalics
        {
            get
            {
                return Model.IsItalics;
            }
            set
            {
                if (Model.IsItalics != value)
                {
                    Model.IsItalics = value;

                    OnPropertyChanged(nameof(IsItalics));
                    OnPropertyChanged(nameof(FontStyle));
                }
            }
        }

        public FontStyle FontStyle
        {
            get
            {
                if (Model.IsItalics)
                {
                    return FontStyle.Italic;
                }
                else
                {
                    return FontStyle.Normal;
                }
            }
        }

        /// <summary>
        /// Values equal to the current size or below MinFontSize are silently ignored.
        /// </summary>
        public double FontSize
        {
            get
            {
                return Model.FontSize;
            }
            set
            {
                if (Model.FontSize == value)
                    return;

                if (value < MinFontSize)
                    return;

                var oldFontSize = Model.FontSize;

                // While this flag is set, OnHeightChanged and OnWidthChanged do not convert the
                // resized box back into a font size, which would otherwise loop.
                _isUpdatingFontSize = true;
                try
                {
                    Model.FontSize = value;

                    // The box is adapted only when this change does not come from a box resize,
                    // when no bulk restore is running, and when the helper allows it. The helper
                    // is told whether this instance is a bar-code view model.
                    if (!_isUpdatingHeight && !_isUpdatingWidth && !_suppressFontBoxAdapt
                        && TextEditBoxLayout.ShouldAdaptEditBoxToFontSize(this is Codes.BarCodeViewModel))
                        AdaptEditBoxToFontSize(oldFontSize, value);

                    OnPropertyChanged(nameof(FontSize));
                }
                finally
                {
                    _isUpdatingFontSize = false;
                }
            }
        }

        /// <summary>
        /// 编辑框高度变化后换算并应用字号（暂停二次触发高度估算）
        /// </summary>
        private void ApplyFontSizeFromEditBox(double fontSize)
        {
            if (_suppressFontBoxAdapt)
                return;

            if (fontSize < MinFontSize)
                fontSize = MinFontSize;

            fontSize = System.Math.Round(fontSize, 1);
            if (System.Math.Abs(Model.FontSize - fontSize) < 0.0001)
                return;

            Model.FontSize = fontSize;
            OnPropertyChanged(nameof(FontSize));
        }

        /// <summary>
        /// Fill 文本框按字号比例缩放编辑框；普通文本框按文字重新测量编辑框。
        /// </summary>
        private void AdaptEditBoxToFontSize(double oldFontSize, double newFontSize)
        {
            if (IsFill)
            {
                ScaleEditBoxByFontSize(oldFontSize, newFontSize);
                return;
            }

            if (TextDirection == TextDirection.Vertical)
            {
                var width = System.Math.Max(MinWidth, MeasureUnconstrainedTextWidth(Text, newFontSize));
                var height = System.Math.Max(MinHeight, MeasureTextHeight(Text, newFontSize, double.PositiveInfinity));
                SetEditBoxSizeFromFont(width, height);
            }
            else
            {
                var width = System.Math.Max(MinWidth, MeasureUnconstrainedTextWidth(Text, newFontSize));
                var height = System.Math.Max(MinHeight, MeasureTextHeight(Text, newFontSize, width));
                SetEditBoxSizeFromFont(width, height);
            }
        }

        /// <summary>
        /// Keeps the box proportional to the font change. For example, 12 to 18 gives scale 1.5,
        /// and a 100×40 box becomes 150×60. When either size is near zero, the box has no area, or
        /// the ratio is about 1, it falls back to EqualRatioScale.
        /// </summary>
        private void ScaleEditBoxByFontSize(double oldFontSize, double newFontSize)
        {
            if (oldFontSize > 0.01
                && newFontSize > 0.01
                && Width > 0
                && Height > 0)
            {
                var scale = newFontSize / oldFontSize;
                if (System.Math.Abs(scale - 1.0) > 0.0001)
                {
                    SetEditBoxSizeFromFont(Width * scale, Height * scale);
                    return;
                }
            }

            EqualRatioScale();
        }

        /// <summary>
        /// The single funnel for font-driven resizes. It clamps to the minimums, skips changes
        /// below 0.0001, and writes Model.Width/Model.Height directly instead of through the Width
        /// and Height properties. It then raises the size notifications and the base size/layout
        /// hooks itself.
        /// </summary>
        private void SetEditBoxSizeFromFont(double width, double height)
        {
            width = System.Math.Max(MinWidth, width);
            height = System.Math.Max(MinHeight, height);

            bool widthChanged = System.Math.Abs(Model.Width - width) > 0.0001;
            bool heightChanged = System.Math.Abs(Model.Height - height) > 0.0001;
            if (!widthChanged && !heightChanged)
                return;

            if (widthChanged)
            {
                Model.Width = width;
                OnPropertyChanged(nameof(Width));
            }
            if (heightChanged)
            {
                Model.Height = height;
                OnPropertyChanged(nameof(Height));
            }

            OnPropertyChanged(nameof(ActualRect));
            OnSizeChanged();
            OnLayoutUpdated();
        }

        /// <summary>
        /// 等比缩放
        /// </summary>
        private void EqualRatioScale()
        {
            if (Height <= 0 || Width <= 0)
                return;

            var oldRatio = Width / Height;

            var targetHeight = 0d;
            var targetWidth = 0d;
            if (TextDirection == TextDirection.Horizontal)
            {
                targetHeight = System.Math.Max(MinHeight, GetAutoHeight());
                targetWidth = targetHeight * oldRatio;
            }
            else if (TextDirection == TextDirection.HorizontalRotate)
            {
                targetHeight = System.Math.Max(MinHeight, GetAutoHeight());
                targetWidth = targetHeight * oldRatio;
            }
            else if (TextDirection == TextDirection.Vertical)
            {
                targetWidth = System.Math.Max(MinWidth, GetAutoWidth());
                targetHeight = targetWidth * oldRatio;
            }
            else
            {
                return;
            }

            SetEditBoxSizeFromFont(targetWidth, targetHeight);
        }

        /// <summary>
        /// Empty text is measured as "1", so an empty box still gets a one-character width instead
        /// of zero.
        /// </summary>
        private double MeasureUnconstrainedTextWidth(string text, double fontSize)
        {
            var t = string.IsNullOrEmpty(text) ? "1" : text;
            return GetTextActualWidth(t, fontSize);
        }

        /// <summary>
        /// An infinite, NaN or non-positive width would not give a usable wrap bound, so 10000 is
        /// used instead. In practice that means the text wraps only at explicit line breaks.
        /// </summary>
        private double MeasureTextHeight(string text, double fontSize, double constrainWidth)
        {
            var t = string.IsNullOrEmpty(text) ? "1" : text;
            if (double.IsInfinity(constrainWidth) || double.IsNaN(constrainWidth) || constrainWidth <= 0)
                constrainWidth = 10000;
            return GetTextHeightWithWidth(t, fontSize, constrainWidth);
        }

        /// <summary>
        /// Builds a throwaway text block with the scaled font size and the current styling, and
        /// measures its height at the given width. Unlike GetTextHeight, the width is chosen by the
        /// caller rather than taken from the box.
        /// </summary>
        private double GetTextHeightWithWidth(string text, double fontSize, double constrainWidth)
        {
            var actualFontSize = fontSize * OwnerDocument.FontSizeDisplayScale;
            var block = new Controls.CustomTextBlock()
            {
                Width = constrainWidth,
                Text = text,
                FontFamily = FontFamily,
                FontSize = actualFontSize,
                CharacterSpacing = CharacterSpacing,
                LineSpacing = LineSpacing,
                TextAlignment = TextAlignment,
                FontStyle = FontStyle,
                FontWeight = FontWeight,
                TextDirection = TextDirection,
            };
            return block.GetAutoHeight();
        }

        /// <summary>
        /// 写回规格值期间抑制编辑框与字号之间的相互自适应。
        /// </summary>
        public override void SetCurrentValues(Dictionary<string, object> values)
        {
            _suppressFontBoxAdapt = true;
            try
            {
                base.SetCurrentValues(values);
            }
            finally
            {
                _suppressFontBoxAdapt = false;
            }
        }

        /// <summary>
        /// 由父级布局统一管理编辑框尺寸的 Content 元素返回 true：
        /// 此时文字框改变字间距/行间距时不自行重放编辑框尺寸，而交由父级恢复。
        /// </summary>
        protected virtual bool ContentBoxOwnedByParentLayout => false;

        /// <summary>
        /// 字间距/行间距改变后重放编辑框尺寸；
        /// 父级管理的 Content 让渡给父级。
        /// </summary>
        private void AdaptEditBoxToSpacingChange()
        {
            if (_suppressFontBoxAdapt)
                return;

            // When the helper decides that the parent layout owns the box, the box is not resized
            // here and the parent-restore hook runs instead.
            if (!norlenex.Util.TableLayout.TableCellTextLayout.ShouldResizeContentBoxOnSpacingChange(ContentBoxOwnedByParentLayout))
            {
                RestoreContentBoxFromParentLayout();
                return;
            }

            // Empty text is measured as "1" so the box keeps at least one character's size.
            var text = string.IsNullOrEmpty(Text) ? "1" : Text;
            double width;
            double height;

            switch (TextDirection)
            {
                case TextDirection.HorizontalRotate:
                    {
                        var measured = MeasurePreferSingleLineRotateNeg90();
                        width = System.Math.Max(MinWidth, measured.Width);
                        height = System.Math.Max(MinHeight, measured.Height);
                        break;
                    }
                case TextDirection.Vertical:
                    {
                        var measured = MeasurePreferSingleColumnVertical();
                        width = System.Math.Max(MinWidth, measured.Width);
                        height = System.Math.Max(MinHeight, measured.Height);
                        break;
                    }
                default:
                    width = System.Math.Max(MinWidth, GetTextActualWidth(text, FontSize));
                    height = System.Math.Max(MinHeight, GetTextHeightWithWidth(text, FontSize, width));
                    break;
            }

            SetEditBoxSizeFromFont(width, height);
        }

        /// <summary>父级管理的 Content 字间距/行间距改变后，由父级恢复自身尺寸。</summary>
        protected virtual void RestoreContentBoxFromParentLayout()
        {
        }

        /// <summary>规格修改前关闭 Fill。</summary>
        private void TurnOffIsFillBeforeSpacingChange()
        {
            if (IsFill)
            {
                Model.IsFill = false;
                OnPropertyChanged(nameof(IsFill));
                OnPropertyChanged(nameof(CanUpdateHeight));
                OnPropertyChanged(nameof(CanUpdateWidth));
            }
        }

        /// <summary>
        /// 文本行间距
        /// </summary>
        public double LineSpacing
        {
            get
            {
                return Model.LineSpacing;
            }
            set
            {
                if (Model.LineSpacing != value)
                {
                    // Fill is turned off first and the new value is stored before measuring, so
                    // AdaptEditBoxToSpacingChange sizes the box for the new spacing.
                    TurnOffIsFillBeforeSpacingChange();

                    Model.LineSpacing = value;

                    AdaptEditBoxToSpacingChange();

                    OnPropertyChanged(nameof(LineSpacing));
                }
            }
        }

        /// <summary>
        /// 文本字符间距
        /// </summary>
        public double CharacterSpacing
        {
            get
            {
                return Model.CharacterSpacing;
            }
            set
            {
                if (Model.CharacterSpacing != value)
                {
                    // Same order as LineSpacing: Fill off, store the value, re-fit, then notify.
                    TurnOffIsFillBeforeSpacingChange();

                    Model.CharacterSpacing = value;

                    AdaptEditBoxToSpacingChange();

                    OnPropertyChanged(nameof(CharacterSpacing));
                }
            }
        }

        public bool AcceptsReturn { get; protected set; }

        /// <summary>
        /// Alias for Text used by the input editor. The Text setter already raises InputText, so
        /// the extra notification here only repeats it.
        /// </summary>
        public virtual string InputText
        {
            get
            {
                return Text;
            }
            set
            {
                if (Text != value)
                {
                    Text = value;
                    OnPropertyChanged(nameof(InputText));
                }
            }
        }
        /// <summary>
        /// Raw stored text. It bypasses the auto-increment binding, raises no notifications and
        /// does not re-fit the box.
        /// </summary>
        public virtual string OriginText
        {
            get
            {
                return Model.Text;
            }
            set
            {
                if (Model.Text != value)
                {
                    Model.Text = value;
                }
            }
        }
        protected virtual void OnTextChanged()
        {
        }
        public virtual bool IsInputMethodEnabled { get; protected set; }

        /// <summary>
        /// The Text getter depends on the binding type, so both text properties are re-announced
        /// whenever the binding changes.
        /// </summary>
        protected override void OnDataBindingChanged()
        {
            base.OnDataBindingChanged();
            OnPropertyChanged(nameof(Text));
            OnPropertyChanged(nameof(InputText));
        }

        public override bool HasEditMode => true;

        public virtual string Text
        {
            // With an auto-increment binding, the shown text is that binding's value for the
            // document's current page index. A null value becomes an empty string, so each page
            // can show a different number without changing the stored text.
            get
            {
                if (DataBinding is AutoIncreaseDataBindingViewModel autoIncreaseDataBinding)
                {
                    var ret = autoIncreaseDataBinding.GetValue(OwnerDocument.ActualPageIndex);
                    if (ret == null)
                        return string.Empty;
                    return ret.ToString();
                }

                return Model.Text;
            }
            set
            {
                if (Model == null)
                    return;

                // Only a real change stores the text, calls the subclass hook and re-fits the box.
                // The notifications below are raised even when the value is unchanged.
                if (Model.Text != value)
                {
                    Model.Text = value;
                    OnTextChanged();

                    if (TextEditBoxLayout.ShouldAutoSizeToText(IsFill, IsSharedPrintOrPreviewClone))
                    {
                        AutoWidth();
                        AutoHeight();
                    }
                }

                OnPropertyChanged(nameof(Text));
                OnPropertyChanged(nameof(InputText));
            }
        }

        /// <summary>
        /// Whenever CanUpdateHeight is false, or the width is not the base, the height is set to
        /// the measured text height, even if that shrinks it. Otherwise only horizontal and rotated
        /// text grow the height, never shrink it, so a height the user enlarged is kept.
        /// </summary>
        protected virtual void AutoHeight()
        {
            if (!CanUpdateHeight)
            {
                Height = GetAutoHeight(Text);
                return;
            }

            if (!_IsWidthBase)
            {
                Height = GetAutoHeight(Text);
                return;
            }

            if (TextDirection == TextDirection.Horizontal
                || TextDirection == TextDirection.HorizontalRotate)
            {
                var height = GetAutoHeight(Text);
                if (height > Height)
                    Height = height;
            }
        }

        /// <summary>
        /// When width may not follow the content, it is set to the height-constrained width. When
        /// width is not the base, it becomes the unwrapped single-line width. When width is the
        /// base, it is left as it is.
        /// </summary>
        protected virtual void AutoWidth()
        {
            if (!CanUpdateWidth)
            {
                Width = GetAutoWidth(Text);
                return;
            }
            if (!IsWidthBase)
            {
                Width = GetTextActualWidth(Text);
            }
        }

        /// <summary>
        /// These parameterless overloads replace empty text with "1" before measuring. The string
        /// overloads measure exactly what they are given.
        /// </summary>
        protected virtual double GetAutoHeight()
        {
            var testText = Text;
            if (string.IsNullOrEmpty(testText))
                testText = "1";
            return GetAutoHeight(testText);
        }

        protected virtual double GetAutoWidth()
        {
            var testText = Text;
            if (string.IsNullOrEmpty(testText))
                testText = "1";
            return GetAutoWidth(testText);
        }

        protected virtual double GetAutoHeight(string text)
        {
            return GetTextHeight(text, FontSize);
        }

        protected virtual double GetAutoWidth(string text)
        {
            return GetTextWidth(text, FontSize);
        }

        protected virtual double GetTextActualWidth(string text)
        {
            return GetTextActualWidth(text, FontSize);
        }
        /// <summary>
        /// Measures with the current box Width as the wrap constraint and the font scaled by the
        /// document's display scale. The result therefore changes with both the box width and the
        /// scale.
        /// </summary>
        protected virtual double GetTextHeight(string text, double fontSize)
        {
            var actualFontSize = fontSize * OwnerDocument.FontSizeDisplayScale;
            var block = new Controls.CustomTextBlock() { Width = Width, Text = text, FontFamily = FontFamily, FontSize = actualFontSize, CharacterSpacing = CharacterSpacing, LineSpacing = LineSpacing, TextAlignment = TextAlignment, FontStyle = FontStyle, FontWeight = FontWeight, TextDirection = TextDirection, };
            return block.GetAutoHeight();
        }
        /// <summary>
        /// Measures with the current box Height as the constraint, which is what vertical text
        /// wraps against.
        /// </summary>
        protected virtual double GetTextWidth(string text, double fontSize)
        {
            var actualFontSize = fontSize * OwnerDocument.FontSizeDisplayScale;
            var block = new Controls.CustomTextBlock() { Height = Height, Text = text, FontFamily = FontFamily, FontSize = actualFontSize, CharacterSpacing = CharacterSpacing, LineSpacing = LineSpacing, TextAlignment = TextAlignment, FontStyle = FontStyle, FontWeight = FontWeight, TextDirection = TextDirection, };
            return block.GetAutoWidth();
        }
        /// <summary>
        /// No width or height constraint is given, so this is the natural width of the text laid
        /// out without a size limit.
        /// </summary>
        protected virtual double GetTextActualWidth(string text, double fontSize)
        {
            var actualFontSize = fontSize * OwnerDocument.FontSizeDisplayScale;
            var block = new Controls.CustomTextBlock() { Text = text, FontFamily = FontFamily, FontSize = actualFontSize, CharacterSpacing = CharacterSpacing, LineSpacing = LineSpacing, TextAlignment = TextAlignment, FontStyle = FontStyle, FontWeight = FontWeight, TextDirection = TextDirection, };
            return block.GetTextActualWidth();
        }

        /// <summary>
        /// 绑定值变化后，非值绑定时通知文本刷新
        /// </summary>
        public override void OnBindingValueChanged()
        {
            base.OnBindingValueChanged();
            if (DataBindingType != DataBindingType.Input)
            {
                OnPropertyChanged(nameof(Text));
                OnPropertyChanged(nameof(InputText));
            }
        }

        /// <summary>
        /// A new command is built on every read. The command parameter names the action.
        /// </summary>
        public override ICommand UpdateTextPropertyCommand => new RelayCommand<string>(UpdateTextProperty);
        /// <summary>
        /// Toggles flag properties by name. It handles
        /// "TextAlignment.Left"/"Right"/"Center"/"Justify" as alignment choices and
        /// "FontSize+"/"FontSize-" as font steps. Any other name is ignored.
        /// </summary>
        public void UpdateTextProperty(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(IsBold):
                    IsBold = !IsBold;
                    break;
                case nameof(IsAntiWhite):
                    IsAntiWhite = !IsAntiWhite;
                    break;
                case nameof(IsItalics):
                    IsItalics = !IsItalics;
                    break;
                case nameof(IsStrikethrough):
                    IsStrikethrough = !IsStrikethrough;
                    break;
                case nameof(IsUnderLine):
                    IsUnderLine = !IsUnderLine;
                    break;
                case nameof(TextAlignment) + "." + nameof(TextAlignment.Left):
                    TextAlignment = TextAlignment.Left;
                    break;
                case nameof(TextAlignment) + "." + nameof(TextAlignment.Right):
                    TextAlignment = TextAlignment.Right;
                    break;
                case nameof(TextAlignment) + "." + nameof(TextAlignment.Center):
                    TextAlignment = TextAlignment.Center;
                    break;
                case nameof(TextAlignment) + "." + nameof(TextAlignment.Justify):
                    TextAlignment = TextAlignment.Justify;
                    break;
                case nameof(FontSize) + "+":
                    UpdateFontSize(true);
                    break;
                case nameof(FontSize) + "-":
                    UpdateFontSize(false);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 增大或缩小文字字号
        /// </summary>
        /// <param name="isBigger"></param>
        public void UpdateFontSize(bool isBigger)
        {
            var currentFontSize = FontSize;
            int currentSizeIndex = FontSizes.IndexOf(currentFontSize);

            //如果找不到当前字号的索引，则找到合适的插入位置
            if (currentSizeIndex == -1)
            {
                currentSizeIndex = 0;
                for (int i = 0; i < FontSizes.Count; i++)
                {
                    if (FontSizes[i] > currentFontSize)
                        break;
                    currentSizeIndex = i;
                }
            }

            var newIndex = currentSizeIndex;
            if (isBigger)
            {
                newIndex++;
            }
            else
            {
                newIndex--;
            }

            if (newIndex >= FontSizes.Count)
                newIndex = FontSizes.Count - 1;
            else if (newIndex < 0)
                newIndex = 0;

            var newSize = FontSizes[newIndex];
            FontSize = newSize;
        }

        /// <summary>
        /// The base handles the value first. Then null and DBNull become empty text and anything
        /// else uses ToString(), which goes through the Text setter and so may re-fit the box. Any
        /// exception is logged, not rethrown.
        /// </summary>
        public override void SetCurrentValue(object value)
        {
            base.SetCurrentValue(value);

            try
            {
                // 检查Model是否为null（对象可能已被释放）
                if (Model == null)
                {
                    return;
                }

                if (value == null)
                {
                    Text = string.Empty;
                }
                else
                {
                    if (value is DBNull)
                    {
                        Text = string.Empty;
                    }
                    else
                    {
                        Text = value.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error: {ex}");
            }
        }

        public override object GetOriginalValue()
        {
            return OriginText;
        }

        /// <summary>
        /// Adds the text and style values to the base dictionary under fixed key names. FontFamily
        /// is stored as the resolved FontFamily object, not its name. Returns null when there is no
        /// model.
        /// </summary>
        public override Dictionary<string, object>? GetCurrentValues()
        {
            // 检查Model是否为null（对象可能已被释放）
            if (Model == null)
            {
                return null;
            }

            var values = base.GetCurrentValues();
            values["Text"] = Text;
            values["IsUnderLine"] = IsUnderLine;
            values["IsStrikethrough"] = IsStrikethrough;
            values["IsBold"] = IsBold;
            values["IsItalics"] = IsItalics;
            values["FontSize"] = FontSize;
            values["FontFamily"] = FontFamily;
            values["TextAlignment"] = TextAlignment;
            values["VerticalAlignment"] = VerticalAlignment;
            values["TextDirection"] = TextDirection;
            values["IsFill"] = IsFill;
            return values;
        }

        /// <summary>
        /// IsWidthBase is true if the fixed flag is set or auto-width is off. For example,
        /// fixed=false and auto=true gives false, and fixed=true gives true whatever the auto
        /// value.
        /// </summary>
        public void OnIsAutoWidthChanged(bool isAutoWidth)
        {
            IsWidthBase = IsWidthBaseFixedAsTrue || !isAutoWidth;
        }

        public override bool CanFlip => true;

        public virtual bool ShowTitle => true;

        /// <summary>
        /// These static lists are shared by every instance. The first includes Vertical and the
        /// second leaves it out.
        /// </summary>
        private static List<TextDirection> _textDirections1 = new List<TextDirection>()
        {
            TextDirection.Horizontal,
            TextDirection.HorizontalRotate,
            TextDirection.Vertical,
        };

        private static List<TextDirection> _textDirections2 = new List<TextDirection>()
        {
            TextDirection.Horizontal,
            TextDirection.HorizontalRotate,
        };

        public List<TextDirection> TextDirections => IsDisplayVertical ? _textDirections1 : _textDirections2;

        public TextDirection TextDirection
        {
            get
            {
                return Model.TextDirection;
            }
            // The old box size is cached under the old direction before the model changes, so
            // switching back later can restore it.
            set
            {
                if (Model.TextDirection == value)
                    return;

                var oldDirection = Model.TextDirection;
                CacheCurrentEditBoxSize(oldDirection);

                Model.TextDirection = value;
                OnPropertyChanged(nameof(TextDirection));

                OnTextDirectionChanged(oldDirection, value);

                OnPropertyChanged(nameof(CanUpdateHeight));
                OnPropertyChanged(nameof(CanUpdateWidth));

                // 切回横向且未缓存过横向编辑框大小时，按文字自动调整编辑框
                if (!_suppressFontBoxAdapt
                    && !IsFill
                    && value == TextDirection.Horizontal
                    && !HasCachedEditBoxSize(TextDirection.Horizontal) && !string.IsNullOrEmpty(Text))
                {
                    AutoWidth();
                    AutoHeight();
                }
            }
        }

        /// <summary>
        /// Fill boxes get a size from the helper, based on the old and new direction, the current
        /// size and whether a parent layout owns the box. Non-fill boxes pass the cached size for
        /// the new direction and, for rotated or vertical text, a measured preferred size to the
        /// helper. Any resolved size is clamped, applied and cached again under the new direction.
        /// </summary>
        protected void OnTextDirectionChanged(TextDirection oldValue, TextDirection newValue)
        {
            if (_suppressFontBoxAdapt)
                return;

            if (TextEditBoxLayout.ResolveIsFillAfterTextDirectionChange(IsFill))
            {
                var fillSize = TextEditBoxLayout.ResolveFillEditBoxSizeAfterTextDirectionChange(
                    true, oldValue, newValue, Width, Height, ContentBoxOwnedByParentLayout);
                SetEditBoxSizeFromFont(fillSize.Item1, fillSize.Item2);
                return;
            }

            // 非铺满且无文字时不调整编辑框
            if (string.IsNullOrEmpty(Text))
                return;

            (double width, double height)? preferredSize = null;
            if (newValue == TextDirection.HorizontalRotate)
            {
                var prefer = MeasurePreferSingleLineRotateNeg90();
                preferredSize = (prefer.Width, prefer.Height);
            }
            else if (newValue == TextDirection.Vertical)
            {
                var prefer = MeasurePreferSingleColumnVertical();
                preferredSize = (prefer.Width, prefer.Height);
            }

            var resolvedSize = TextEditBoxLayout.ResolveNonFillEditBoxSizeAfterTextDirectionChange(
                newValue, GetCachedEditBoxSize(newValue), preferredSize);

            if (resolvedSize.HasValue)
            {
                var size = resolvedSize.Value;
                SetEditBoxSizeFromFont(System.Math.Max(MinWidth, size.Item1), System.Math.Max(MinHeight, size.Item2));
                CacheCurrentEditBoxSize(newValue);
            }
        }

        /// <summary>
        /// 缓存当前编辑框显式大小，下次切换回同向时优先恢复
        /// </summary>
        private void CacheCurrentEditBoxSize(TextDirection direction)
        {
            if (IsFill || _suppressFontBoxAdapt)
                return;
            if (Width <= 0 || Height <= 0)
                return;
            _editBoxSizeByDirection[direction] = (Width, Height);
        }

        private bool HasCachedEditBoxSize(TextDirection direction)
        {
            return _editBoxSizeByDirection.ContainsKey(direction);
        }

        private (double width, double height)? GetCachedEditBoxSize(TextDirection direction)
        {
            if (_editBoxSizeByDirection.TryGetValue(direction, out var size))
                return size;
            return null;
        }

        /// <summary>
        /// 横向旋转默认单行：宽=一行沿排列方向的字符长度，高=各行宽度之和
        /// </summary>
        private Size MeasurePreferSingleLineRotateNeg90()
        {
            var actualFontSize = FontSize * OwnerDocument.FontSizeDisplayScale;
            var solidColorBrush = Brushes.Black;
            var rows = TextUtil.GetRows(double.MaxValue, double.MaxValue, Text, FontFamily, actualFontSize,
                CharacterSpacing, LineSpacing, solidColorBrush, FontStyle, FontWeight, FontStretch.Normal,
                TextDirection.HorizontalRotate);

            var maxColumnLength = 0d;
            var totalWidth = 0d;
            for (var r = 0; r < rows.Count; r++)
            {
                var row = rows[r];
                maxColumnLength = System.Math.Max(maxColumnLength,
                    TextUtil.GetStackedRunLength(row, actualFontSize, CharacterSpacing, TextDirection.HorizontalRotate));

                var columnWidth = row.Count == 0
                    ? 0
                    : row.Max(w => System.Math.Max(w.Formatted.GetActualWidth(), actualFontSize));
                if (columnWidth == 0)
                    columnWidth = System.Math.Max(TextUtil.GetTestFormattedText(FontFamily, actualFontSize,
                        solidColorBrush, FontStyle, FontWeight, FontStretch.Normal, "宽").Formatted.GetActualWidth(),
                        actualFontSize);
                totalWidth += columnWidth;
                if (r < rows.Count - 1)
                    totalWidth += LineSpacing;
            }

            return new Size(maxColumnLength, totalWidth);
        }

        /// <summary>单列竖排默认：编辑框高=一行沿竖直轴的字符长度，宽=列宽。</summary>
        private Size MeasurePreferSingleColumnVertical()
        {
            var actualFontSize = FontSize * OwnerDocument.FontSizeDisplayScale;
            var solidColorBrush = Brushes.Black;
            var rows = TextUtil.GetRows(double.MaxValue, double.MaxValue, Text, FontFamily, actualFontSize,
                CharacterSpacing, LineSpacing, solidColorBrush, FontStyle, FontWeight, FontStretch.Normal,
                TextDirection.Vertical);

            var maxColumnHeight = 0d;
            var totalWidth = 0d;
            for (var r = 0; r < rows.Count; r++)
            {
                var row = rows[r];
                maxColumnHeight = System.Math.Max(maxColumnHeight,
                    TextUtil.GetStackedRunLength(row, actualFontSize, CharacterSpacing, TextDirection.Vertical));

                var columnWidth = row.Count == 0
                    ? 0
                    : row.Max(w => w.Formatted.GetActualWidth());
                if (columnWidth == 0)
                    columnWidth = TextUtil.GetTestFormattedText(FontFamily, actualFontSize,
                        solidColorBrush, FontStyle, FontWeight, FontStretch.Normal, "宽").Formatted.GetActualWidth();
                totalWidth += columnWidth;
                if (r < rows.Count - 1)
                    totalWidth += LineSpacing;
            }

            return new Size(totalWidth, maxColumnHeight);
        }

        public bool IsDisplayTextDirection { get; set; }
        public bool IsDisplayVertical { get; set; }

        public double TextDirectionItemWidth => IsDisplayVertical ? 69 : 69;
        public double TextDirectionItemSelectedWidth => IsDisplayVertical ? 69 : 69;
        public double HorizontalIconWidth => IsDisplayVertical ? 26 : 26;
        public double HorizontalRotateIconWidth => IsDisplayVertical ? 26 : 26;
        public double VerticalIconWidth => IsDisplayVertical ? 13 : 13;
        /// <summary>
        /// Margin of the direction list in the panel.
        /// </summary>
        public Thickness TextDirectionListMargin
        {
            get
            {
                if (!IsDisplayTextDirection)
                    return new Thickness(0, 10, 0, 0);
                return new Thickness(0, 10, 0, 0);
            }
        }

    }

}
