/*
 * Wraps a text element model for an editable document surface. It keeps the element's box size and
 * font size consistent as text, font, spacing, direction, alignment or fill mode change. Property
 * setters write through to the model, then call AutoWidth and AutoHeight, which either force a box
 * dimension to the measured text size or leave it alone, depending on CanUpdateWidth,
 * CanUpdateHeight, IsWidthBase and IsFill. In fill mode the dependency also runs the other way:
 * box resizes recompute the font size from a 12-point trial measurement. Three private flags stop
 * these mutual updates from feeding back into each other.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Norlenex.Documents.DataBindings;
using Norlenex.Documents.Elements;
using Norlenex.Documents.ViewModels.DataBindings;
using Utils;
using Utils.MVVM;
using WPF.Controls;
using Size = System.Windows.Size;
using VerticalAlignment = System.Windows.VerticalAlignment;
using FontStyle = System.Windows.FontStyle;
using FontWeight = System.Windows.FontWeight;
using FontStretch = System.Windows.FontStretch;
using Orientation = System.Windows.Controls.Orientation;
using System.Windows.Automation;

namespace Norlenex.Documents.ViewModels
{
    /// <summary>
    /// View model for a text element. Besides the box size it adds typography, decorations, the
    /// text direction and a data-bound text value, and it reports change notifications for each of
    /// them.
    /// </summary>
    public class TextElementViewModel : DocumentElementViewModel, IIsAutoWidthChanged
    {
        /// <summary>
        /// Sizing runs in a fixed order: fill-mode font fitting, decorations, saving the current
        /// values, event wiring, then an initial auto-size. This way the saved values and the first
        /// layout use the fitted font size.
        /// </summary>
        public TextElementViewModel(TextElement element, DocumentViewModel parent) : base(element, parent)
        {
            // Assigning through the private Model setter raises notifications for every
            // model-backed property, so bindings read the new element.
            this.Model = element;

            // In fill mode a horizontal element taller than MinHeight may take a larger font
            // derived from its height. Model.FontSize is written directly, which skips the
            // FontSize setter's resizing and EqualRatioScale.
            if (IsFill)
            {
                if (this.Height > MinHeight)
                {
                    if (TextDirection == TextDirection.Horizontal || TextDirection == TextDirection.HorizontalRotate)
                    {
                        //# 自动设置字体大小
                        double height = GetFontSizeByHeight(this.Height);
                        // The fitted size replaces the stored one only when it is more than 1.5
                        // times larger. With a stored size of 10, a fit of 14 (ratio 1.4) is
                        // ignored, and a fit of 16 (ratio 1.6) is applied if it is at least
                        // MinFontSize.
                        if (height / this.FontSize > 1.5d)
                        {
                            if (height >= MinFontSize)
                                this.Model.FontSize = height;
                        }
                    }
                }
            }

            // Same rule for vertical text, except the font is derived from the width, because
            // vertical text stacks across the width.
            if (IsFill)
            {
                if (this.Width > MinWidth)
                {
                    if (TextDirection == TextDirection.Vertical)
                    {
                        //# 自动设置字体大小
                        double fontSize = GetFontSizeByWidth(this.Width);
                        if (fontSize / this.FontSize > 1.5d)
                        {
                            if (fontSize >= MinFontSize)
                                this.Model.FontSize = fontSize;
                        }
                    }
                }
            }

            // Builds the TextDecorations collection from the model's underline and strikethrough
            // flags before anything binds to it.
            UpdateDecorations();

            SaveCurrentValues();

            // Subscribes to the parent document so column-bound elements can react when the
            // available column names change.
            parent.PropertyChanged += Parent_PropertyChanged;

            // Both editing flags have protected setters. They are switched on here for every text
            // element, and a subclass may change them.
            this.AcceptsReturn = true;

            this.IsInputMethodEnabled = true;

            // Vertical text with content and a positive height gets its width measured now.
            // Horizontal text with a positive width gets its height measured in the next block.
            if (!string.IsNullOrEmpty(this.Text))
            {
                if (Height > 0 && TextDirection == TextDirection.Vertical)
                {
                    this.AutoWidth();
                }
            }

            if (!string.IsNullOrEmpty(this.Text))
            {
                if (Width > 0)
                {
                    if (TextDirection == TextDirection.Horizontal || TextDirection == TextDirection.HorizontalRotate)
                    {
                        this.AutoHeight();
                    }
                }
            }

            // Removing the handler before adding it keeps a single subscription.
            this.PropertyChanged -= TextElementViewModel_PropertyChanged;
            this.PropertyChanged += TextElementViewModel_PropertyChanged;
        }

        /// <summary>
        /// Copies display and sizing options from the caller. IsFill is written to the model
        /// directly, so this bypasses the IsFill setter's alignment change and auto-sizing.
        /// IsWidthBaseFixedAsTrue is assigned before IsWidthBase, which is what
        /// OnIsAutoWidthChanged consults.
        /// </summary>
        public void Initialize(bool isWidthBaseFixedAsTrue, bool canEqualRatioScale, bool isDisplayTextDirection, bool isDisplayVertical,
            bool isFill, bool isPrintColumnHeader, bool isWidthBase)
        {
            this.IsWidthBaseFixedAsTrue = isWidthBaseFixedAsTrue;

            this.CanEqualRatioScale = canEqualRatioScale;

            this.IsDisplayTextDirection = isDisplayTextDirection;

            this.IsDisplayVertical = isDisplayVertical;

            this.Model.IsFill = isFill;

            this.IsPrintColumnHeader = isPrintColumnHeader;

            this.IsWidthBase = isWidthBase;
        }

        #region 处理父容器属性改变

        /// <summary>
        /// When this element reports IsFill or TextDirection, it raises a further notification
        /// through the base class's parameterless OnPropertyChanged overload.
        /// </summary>
        private void TextElementViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsFill":
                case "TextDirection":
                    OnPropertyChanged();
                    break;
            }
        }

        /// <summary>
        /// Handles parent changes. A column-bound element whose column name is blank or no longer
        /// in the document's list is rebound to the first listed column. A null or empty list
        /// leaves the binding untouched.
        /// </summary>
        void Parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.DataBindingType == DataBindingType.Column)
            {
                if (e.PropertyName == "ColumnNames")
                {
                    if (this.OwnerDocument.ColumnNames != null
                        && this.OwnerDocument.ColumnNames.Count > 0)
                    {
                        if (string.IsNullOrWhiteSpace(this.DataBindingColumnName)
                            || !this.OwnerDocument.ColumnNames.Contains(this.DataBindingColumnName))
                        {
                            this.DataBindingColumnName = this.OwnerDocument.ColumnNames.FirstOrDefault();
                        }
                    }
                }
            }
        }

        #endregion

        #region 属性

        /// <summary>
        /// Text elements report drawing as disabled and anti-white as supported. HasEditMode,
        /// CanFlip and ShowTitle further down likewise return fixed values.
        /// </summary>
        public override bool IsDrawEnabled
        {
            get
            {
                return false;
            }
        }

        public override bool CanAntiWhite()
        {
            return true;
        }

        /// <summary>
        /// True when the user may set the height freely. That holds in fill mode, with centered
        /// vertical alignment, or for vertical text. When false, AutoHeight forces the height to
        /// the measured text height.
        /// </summary>
        public override bool CanUpdateHeight
        {
            get
            {
                if (this.IsFill)
                {
                    return true;
                }

                if (this.VerticalAlignment == VerticalAlignment.Center)
                {
                    return true;
                }

                if (TextDirection == TextDirection.Vertical)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// True when the user may set the width freely. Fill mode and centered alignment allow it.
        /// Otherwise vertical text is denied, so AutoWidth forces its width to the measured text
        /// width, while horizontal directions are allowed.
        /// </summary>
        public override bool CanUpdateWidth
        {
            get
            {
                if (this.IsFill)
                {
                    return true;
                }

                if (this.VerticalAlignment == VerticalAlignment.Center)
                {
                    return true;
                }

                if (TextDirection == TextDirection.Vertical)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// While a box resize is in progress these flags are set, and the FontSize setter reads
        /// them to skip EqualRatioScale. That avoids rescaling the box from inside its own resize.
        /// </summary>
        private bool _isUpdatingHeight;
        private bool _isUpdatingWidth;

        /// <summary>
        /// Set for the duration of the FontSize setter. The resize handlers and the Text setter
        /// check it, so they don't refit the font while the font setter is resizing the box.
        /// </summary>
        private bool _isUpdatingFontSize;

        /// <summary>
        /// After a height change in fill mode, horizontal text refits its font to the new height.
        /// The refit is skipped when either height is zero or a font update is already under way.
        /// The width is then re-measured via AutoWidth.
        /// </summary>
        protected override void OnHeightChanged(double oldHeight, double newHeight)
        {
            base.OnHeightChanged(oldHeight, newHeight);

            // The height flag is set here and cleared once the font refit below is done. While it
            // is set, the FontSize assignment does not trigger EqualRatioScale.
            if (!IsWidthBaseFixedAsTrue)
            {
                this._isUpdatingHeight = true;
            }
            else
            {
                this._isUpdatingHeight = true;
            }

            if (IsFill)
            {
                if (!_isUpdatingFontSize)
                {
                    if (oldHeight > 0 && newHeight > 0)
                    {
                        if (TextDirection == TextDirection.Horizontal || TextDirection == TextDirection.HorizontalRotate)
                        {
                            this.FontSize = GetFontSizeByHeight(this.Height);
                        }
                    }
                }
            }

            this._isUpdatingHeight = false;
            this.AutoWidth();
        }

        /// <summary>
        /// The refit depends on which dimension is authoritative. Without IsWidthBase, Horizontal
        /// fill text refits its font to the current height, and HorizontalRotate is not handled in
        /// this branch. With IsWidthBase, Vertical fill text refits its font to the new width.
        /// AutoHeight runs afterwards in both cases.
        /// </summary>
        protected override void OnWidthChanged(double oldWidth, double newWidth)
        {
            base.OnWidthChanged(oldWidth, newWidth);

            this._isUpdatingWidth = true;

            if (!IsWidthBase)
            {
                //高度以手动设置为准
                if (IsFill)
                {
                    if (!_isUpdatingFontSize)
                    {
                        if (oldWidth > 0 && newWidth > 0)
                        {
                            if (TextDirection == TextDirection.Horizontal)
                            {
                                // The refit needs a height above MinHeight and non-empty text, so
                                // an empty or tiny box does not collapse the font size.
                                if (Height > this.MinHeight)
                                {
                                    if (!string.IsNullOrEmpty(this.Text))
                                    {
                                        this.FontSize = GetFontSizeByHeight(this.Height);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                //宽度以手动设置为准
                if (IsFill)
                {
                    if (!_isUpdatingFontSize)
                    {
                        if (oldWidth > 0 && newWidth > 0)
                        {
                            if (TextDirection == TextDirection.Vertical)
                            {
                                double fontSize = GetFontSizeByWidth(this.Width);
                                this.FontSize = fontSize;
                            }
                        }
                    }
                }
            }

            this._isUpdatingWidth = false;
            this.AutoHeight();
        }

        /// <summary>
        /// Scales a 12-point trial measurement linearly to the requested height. If the trial text
        /// measures 16 units tall and the target is 40, the result is 12 × 40 / 16 = 30.0, rounded
        /// to one decimal place.
        /// </summary>
        private double GetFontSizeByHeight(double height)
        {
            int tmpFontSize = 12;

            string text = this.Text;

            // When height is not width-based, or the text is empty, a single character "1" is
            // measured, so the box height maps to one line. Otherwise the real text is measured at
            // the current width.
            if (string.IsNullOrEmpty(text)
                || !IsWidthBase)
            {
                text = "1";
            }

            // GetTextHeight multiplies the trial size by FontSizeDisplayScale, so h is in display
            // units, the same units as the box height.
            double h = GetTextHeight(text, tmpFontSize);

            double fontSize = Math.Round((double)((tmpFontSize) * height / h), 1);

            return fontSize;
        }

        /// <summary>
        /// Width counterpart of GetFontSizeByHeight: 12 × width / measured width, rounded to one
        /// decimal. Empty text is replaced by "1".
        /// </summary>
        private double GetFontSizeByWidth(double width)
        {
            int tmpFontSize = 12;

            string text = this.Text;

            if (string.IsNullOrEmpty(text))
            {
                text = "1";
            }

            double w = GetTextWidth(text, tmpFontSize);

            double fontSize = Math.Round((double)((tmpFontSize) * width / w), 1);

            return fontSize;
        }

        /// <summary>
        /// Same scaling as GetFontSizeByWidth, but the trial width comes from GetTextActualWidth
        /// instead of the auto-width measurement.
        /// </summary>
        private double GetFontSizeByActualWidth(double width)
        {
            int tmpFontSize = 12;

            string text = this.Text;

            if (string.IsNullOrEmpty(text))
            {
                text = "1";
            }

            double w = GetTextActualWidth(text, tmpFontSize);

            double fontSize = Math.Round((double)((tmpFontSize) * width / w), 1);

            return fontSize;
        }

        /// <summary>
        /// Chooses whether the width (true, the default) or the height is treated as the
        /// user-controlled dimension. AutoWidth, AutoHeight, the resize handlers and
        /// GetFontSizeByHeight all branch on it.
        /// </summary>
        private bool _IsWidthBase = true;

        /// <summary>
        /// 以宽度为基准
        /// </summary>
        public bool IsWidthBase
        {
            get
            {
                return _IsWidthBase;
            }
            set
            {
                if (_IsWidthBase != value)
                {
                    _IsWidthBase = value;
                    OnPropertyChanged("IsWidthBase");
                    OnPropertyChanged(() => this.IsWidthBase);
                }
            }
        }

        /// <summary>
        /// Fill mode ties the font size to the box size. Turning it on changes Center vertical
        /// alignment to Top, then updates the CanUpdate flags and re-measures both dimensions.
        /// </summary>
        public bool IsFill
        {
            get
            {
                return Model.IsFill;
            }
            set
            {
                if (Model.IsFill != value)
                {
                    Model.IsFill = value;

                    if (value)
                    {
                        if (this.VerticalAlignment == System.Windows.VerticalAlignment.Center)
                        {
                            this.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                        }
                    }

                    OnPropertyChanged(() => this.CanUpdateHeight);

                    OnPropertyChanged(() => this.CanUpdateWidth);

                    this.AutoWidth();

                    this.AutoHeight();

                    OnPropertyChanged(() => this.IsFill);
                }

                // These notifications are raised whether or not the value changed.
                OnPropertyChanged("CanUpdateHeight");
                OnPropertyChanged("CanUpdateWidth");
                OnPropertyChanged("IsFill");
            }
        }

        private TextElement _element;

        /// <summary>
        /// Setter is private and runs only from the constructor. It re-announces every model-backed
        /// property, plus UpdateTextPropertyCommand, after the element instance changes.
        /// </summary>
        public TextElement Model
        {
            get
            {
                return _element;
            }
            private set
            {
                if (Object.Equals(_element, value))
                {
                    return;
                }

                _element = value;

                OnPropertyChanged("IsFill");

                OnPropertyChanged("CanUpdateHeight");
                OnPropertyChanged("CanUpdateWidth");

                OnPropertyChanged("FontFamily");
                OnPropertyChanged("IsUnderLine");

                OnPropertyChanged("UpdateTextPropertyCommand");
                OnPropertyChanged("TextAlignment");
                OnPropertyChanged("VerticalAlignment");
                OnPropertyChanged("IsStrikethrough");
                OnPropertyChanged("IsBold");
                OnPropertyChanged("FontWeight");
                OnPropertyChanged("IsItalics");
                OnPropertyChanged("FontStyle");
                OnPropertyChanged("FontSize");

                OnPropertyChanged("LineSpacing");
                OnPropertyChanged("CharacterSpacing");

                OnPropertyChanged("OriginText");
                OnPropertyChanged("Text");
                OnPropertyChanged("InputText");

                OnPropertyChanged("TextDirection");

                OnPropertyChanged("Model");
            }
        }

        private FontFamily _fontFamily;

        /// <summary>
        /// A blank model font name, or the placeholder 默认字体, resolves to the first entry of
        /// DocumentViewModel.FontFamilys. Other names are matched by Source against that list and
        /// cached. An unknown name is wrapped in a new FontFamily.
        /// </summary>
        public FontFamily FontFamily
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Model.FontFamily) || Model.FontFamily == "默认字体")
                {
                    return DocumentViewModel.FontFamilys.First();
                }
                if (_fontFamily == null)
                {
                    _fontFamily = DocumentViewModel.FontFamilys.FirstOrDefault(f => f.Source == Model.FontFamily);
                }
                if (_fontFamily == null)
                {
                    _fontFamily = new FontFamily(Model.FontFamily);
                }

                return _fontFamily;
            }
            // Stores value.ToString() in the model, or an empty string for null. The getter then
            // maps that empty string back to the first listed font. The text is re-measured
            // because glyph sizes depend on the family.
            set
            {
                if (Object.Equals(_fontFamily, value))
                {
                    return;
                }

                if (value != null)
                {
                    Model.FontFamily = value.ToString();
                }
                else
                {
                    Model.FontFamily = string.Empty;
                }

                _fontFamily = value;

                OnPropertyChanged("FontFamily");

                AutoWidth();

                AutoHeight();

                OnPropertyChanged(() => this.FontFamily);
            }
        }

        /// <summary>
        /// Decoration collection the view binds to. UpdateDecorations rebuilds it from the model
        /// flags.
        /// </summary>
        private TextDecorationCollection _textDecorations = new TextDecorationCollection();

        public TextDecorationCollection TextDecorations
        {
            get
            {
                return _textDecorations;
            }
            set
            {
                if (_textDecorations != value)
                {
                    _textDecorations = value;
                    OnPropertyChanged("TextDecorations");
                    OnPropertyChanged(() => this.TextDecorations);
                }
            }
        }

        /// <summary>
        /// Shared WPF underline decoration that is added to the collection whenever
        /// Model.IsUnderline is set.
        /// </summary>
        private TextDecorationCollection _underLineDecoration = System.Windows.TextDecorations.Underline;
        /// <summary>
        /// Toggles underline in the model and rebuilds the decoration collection. Underline does
        /// not change text size, so there is no re-measuring.
        /// </summary>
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

                    OnPropertyChanged(() => this.IsUnderLine);
                }

                OnPropertyChanged("UpdateTextPropertyCommand");
                OnPropertyChanged("IsUnderLine");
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

                    OnPropertyChanged(() => this.TextAlignment);
                }

                OnPropertyChanged("TextAlignment");
            }
        }

        /// <summary>
        /// Vertical alignment feeds CanUpdateHeight and CanUpdateWidth (Center frees both
        /// dimensions). Changing it therefore refreshes both flags and re-measures the box.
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

                    OnPropertyChanged(() => this.VerticalAlignment);

                    OnPropertyChanged(() => this.CanUpdateHeight);

                    OnPropertyChanged(() => this.CanUpdateWidth);

                    this.AutoWidth();

                    this.AutoHeight();
                }

                OnPropertyChanged("CanUpdateHeight");
                OnPropertyChanged("CanUpdateWidth");
                OnPropertyChanged("VerticalAlignment");
            }
        }

        /// <summary>
        /// Shared WPF strikethrough decoration, added whenever Model.IsStrikethrough is set.
        /// </summary>
        private TextDecorationCollection _strikethroughDecoration = System.Windows.TextDecorations.Strikethrough;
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

                    OnPropertyChanged(() => this.IsStrikethrough);
                }

                OnPropertyChanged("UpdateTextPropertyCommand");
                OnPropertyChanged("IsStrikethrough");
            }
        }

        /// <summary>
        /// 更新文本修饰
        /// </summary>
        private void UpdateDecorations()
        {
            // The old collection is cleared before a new one is built and assigned. Assigning a
            // different instance makes the setter's reference check fail and raise the change
            // notification.
            TextDecorations.Clear();

            TextDecorationCollection decorations = new TextDecorationCollection();

            if (Model.IsUnderline)
            {
                decorations.Add(_underLineDecoration);
            }

            if (Model.IsStrikethrough)
            {
                decorations.Add(_strikethroughDecoration);
            }

            this.TextDecorations = decorations;
        }

        /// <summary>
        /// Bold changes glyph widths, so the setter re-measures the box and also notifies
        /// FontWeight, which is derived from this flag.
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

                    OnPropertyChanged(() => this.IsBold);

                    OnPropertyChanged(() => this.FontWeight);

                    this.AutoWidth();

                    this.AutoHeight();
                }

                OnPropertyChanged("UpdateTextPropertyCommand");
                OnPropertyChanged("IsBold");
            }
        }

        /// <summary>
        /// Read-only: Bold when Model.IsBold, otherwise Normal. Notifications for it come from the
        /// IsBold setter.
        /// </summary>
        public FontWeight FontWeight
        {
            get
            {
                return Model.IsBold ? FontWeights.Bold : FontWeights.Normal;
            }
        }

        /// <summary>
        /// Italics only notifies FontStyle and does not re-measure the box.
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

                    OnPropertyChanged(() => this.IsItalics);

                    OnPropertyChanged(() => this.FontStyle);
                }

                OnPropertyChanged("UpdateTextPropertyCommand");
                OnPropertyChanged("IsItalics");
            }
        }

        public FontStyle FontStyle
        {
            get
            {
                return Model.IsItalics ? FontStyles.Italic : FontStyles.Normal;
            }
        }

        /// <summary>
        /// A value below MinFontSize is not stored, but the box is still re-measured and the
        /// notification is still raised. Setting 6 with a MinFontSize of 8 leaves the model's font
        /// size unchanged.
        /// </summary>
        public double FontSize
        {
            get
            {
                return Model.FontSize;
            }
            set
            {
                if (Model.FontSize != value)
                {
                    this._isUpdatingFontSize = true;

                    if (value >= MinFontSize)
                        Model.FontSize = value;

                    this.AutoWidth();

                    this.AutoHeight();

                    // In fill mode, with CanEqualRatioScale, a font change that did not come from
                    // a box resize rescales the box while keeping its aspect ratio.
                    if (IsFill)
                    {
                        if (!_isUpdatingHeight
                            && !_isUpdatingWidth)
                        {
                            if (CanEqualRatioScale)
                            {
                                this.EqualRatioScale();
                            }
                        }
                    }

                    OnPropertyChanged(() => this.FontSize);

                    this._isUpdatingFontSize = false;
                }

                OnPropertyChanged("UpdateTextPropertyCommand");
                OnPropertyChanged("FontSize");
            }
        }

        /// <summary>
        /// Keeps the width-to-height ratio while matching the new font. For horizontal text, a
        /// 200×50 box (ratio 4) whose measured height becomes 60 is set to 60 tall and 240 wide.
        /// For vertical text the width is measured instead and the height is width / ratio.
        /// </summary>
        private void EqualRatioScale()
        {
            //保持横竖比例
            double ratio = Width / Height;

            if (TextDirection == TextDirection.Horizontal || TextDirection == TextDirection.HorizontalRotate)
            {
                Height = GetAutoHeight();

                Width = Height * ratio;
            }
            if (TextDirection == TextDirection.Vertical)
            {
                Width = GetAutoWidth();

                Height = Width / ratio;
            }
        }

        /// <summary>
        /// Line spacing and character spacing take part in every measurement, so changing either
        /// one re-measures the box.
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
                    Model.LineSpacing = value;

                    this.AutoWidth();

                    this.AutoHeight();

                    OnPropertyChanged(() => this.LineSpacing);
                }

                OnPropertyChanged("LineSpacing");
            }
        }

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
                    Model.CharacterSpacing = value;

                    this.AutoWidth();

                    this.AutoHeight();

                    OnPropertyChanged(() => this.CharacterSpacing);
                }

                OnPropertyChanged("CharacterSpacing");
            }
        }

        /// <summary>
        /// 允许回车
        /// </summary>
        private bool _acceptsReturn;

        /// <summary>
        /// Controls whether Enter inserts a line break in the editor. The constructor sets it to
        /// true.
        /// </summary>
        public bool AcceptsReturn
        {
            get
            {
                return _acceptsReturn;
            }
            protected set
            {
                if (_acceptsReturn == value)
                {
                    return;
                }

                _acceptsReturn = value;

                OnPropertyChanged("AcceptsReturn");
            }
        }

        /// <summary>
        /// 输入文本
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

                    OnPropertyChanged(() => this.InputText);
                }

                OnPropertyChanged("InputText");
            }
        }

        /// <summary>
        /// 原始文本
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

                OnPropertyChanged("OriginText");
            }
        }

        /// <summary>
        /// Empty hook for subclasses. The Text setter calls it after the model text changes and
        /// before the box is re-measured.
        /// </summary>
        protected virtual void OnTextChanged()
        {
        }

        private bool _isInputMethodEnabled;

        public virtual bool IsInputMethodEnabled
        {
            get
            {
                return _isInputMethodEnabled;
            }
            protected set
            {
                if (_isInputMethodEnabled == value)
                {
                    return;
                }

                _isInputMethodEnabled = value;

                OnPropertyChanged("IsInputMethodEnabled");
            }
        }

        #region 数据绑定

        /// <summary>
        /// When the binding changes, the displayed text may come from a different source, so Text
        /// and InputText are re-announced.
        /// </summary>
        protected override void OnDataBindingChanged()
        {
            base.OnDataBindingChanged();

            OnPropertyChanged(() => this.Text);
            OnPropertyChanged(() => this.InputText);
        }

        #endregion

        public override bool HasEditMode
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// 文本
        /// </summary>
        public virtual string Text
        {
            get
            {
                if (DataBinding is AutoIncreaseDataBindingViewModel)
                {
                    var dataBinding = DataBinding as AutoIncreaseDataBindingViewModel;

                    int index = OwnerDocument.ActualPageIndex;

                    object value = dataBinding.GetValue(index);

                    if (value == null)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return value.ToString();
                    }
                }
                else
                {
                    return Model.Text;
                }
            }
            set
            {
                // The comparison is against Model.Text, not the getter. With an auto-increase
                // binding, writing the displayed value can still change the stored text.
                if (Model.Text != value)
                {
                    Model.Text = value;

                    this.OnTextChanged();

                    this.AutoWidth();

                    this.AutoHeight();

                    // In fill mode, new horizontal text refits its font so it fills the current
                    // height. The refit needs a height above MinHeight, non-empty text and a
                    // fitted size of at least MinFontSize.
                    if (this.IsFill)
                    {
                        if (!_isUpdatingFontSize)
                        {
                            if (Height > this.MinHeight)
                            {
                                if (!string.IsNullOrEmpty(this.Text))
                                {
                                    if (TextDirection == TextDirection.Horizontal || TextDirection == TextDirection.HorizontalRotate)
                                    {
                                        double height = GetFontSizeByHeight(this.Height);
                                        if (height >= MinFontSize)
                                        {
                                            this.FontSize = height;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Text and InputText are re-announced even when the model value is unchanged.
                OnPropertyChanged(() => this.Text);
                OnPropertyChanged(() => this.InputText);

                OnPropertyChanged("InputText");
                OnPropertyChanged("Text");
            }
        }

        /// <summary>
        /// When the height is locked (CanUpdateHeight is false) it always follows the measured
        /// text. When it is free, the height is still measured if height is not width-based and
        /// fill mode is off. In fill mode with a free height, the box keeps its height and the font
        /// adapts instead.
        /// </summary>
        protected virtual void AutoHeight()
        {
            if (!CanUpdateHeight)
            {
                this.Height = GetAutoHeight(Text);
            }
            else
            {
                if (!IsWidthBase)
                {
                    if (!IsFill)
                    {
                        this.Height = GetAutoHeight(Text);
                    }
                }
            }
        }

        /// <summary>
        /// A locked width follows GetAutoWidth. A free width is replaced by the text's actual width
        /// only when height, not width, is the base dimension.
        /// </summary>
        protected virtual void AutoWidth()
        {
            if (!CanUpdateWidth)
            {
                this.Width = GetAutoWidth(Text);
            }
            else
            {
                if (!IsWidthBase)
                {
                    this.Width = GetTextActualWidth(Text);
                }
            }
        }

        /// <summary>
        /// 返回高度
        /// </summary>
        /// <returns></returns>
        protected virtual double GetAutoHeight()
        {
            string text = this.Text;

            if (string.IsNullOrEmpty(text))
            {
                text = "1";
            }

            return GetAutoHeight(text);
        }

        /// <summary>
        /// 返回宽度
        /// </summary>
        /// <returns></returns>
        protected virtual double GetAutoWidth()
        {
            string text = this.Text;

            if (string.IsNullOrEmpty(text))
            {
                text = "1";
            }

            return GetAutoWidth(text);
        }

        /// <summary>
        /// 返回高度
        /// </summary>
        /// <returns></returns>
        protected virtual double GetAutoHeight(string text)
        {
            return GetTextHeight(text, FontSize);
        }
        /// <summary>
        /// 返回宽度
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        protected virtual double GetAutoWidth(string text)
        {
            return GetTextWidth(text, FontSize);
        }

        protected virtual double GetTextActualWidth(string text)
        {
            return GetTextActualWidth(text, FontSize);
        }

        /// <summary>
        /// Builds a throwaway CustomTextBlock with the current Width fixed, so the height reflects
        /// how the text lays out at that width. The font size is multiplied by
        /// FontSizeDisplayScale, and the result is in display units.
        /// </summary>
        protected virtual double GetTextHeight(string text, double fontSize)
        {
            string _text = text;
            FontFamily _font = FontFamily;
            double _fontSize = fontSize * base.OwnerDocument.FontSizeDisplayScale;
            double _charaterSpacing = CharacterSpacing;
            double _lineSpacing = LineSpacing;
            TextAlignment _textAlignment = TextAlignment;
            FontStyle _fontStyle = FontStyle;
            FontWeight _fontWeight = FontWeight;
            TextDirection _textDirection = TextDirection;

            CustomTextBlock textBlock = new CustomTextBlock
            {
                Width = this.Width,
                Text = _text,
                FontFamily = _font,
                FontSize = _fontSize,
                CharacterSpacing = _charaterSpacing,
                LineSpacing = _lineSpacing,
                TextAlignment = _textAlignment,
                FontStyle = _fontStyle,
                FontWeight = _fontWeight,
                TextDirection = _textDirection,
            };

            return textBlock.GetAutoHeight();
        }

        /// <summary>
        /// Mirror of GetTextHeight. The current Height is fixed and the block's auto width is
        /// returned, which is how vertical text columns are measured.
        /// </summary>
        protected virtual double GetTextWidth(string text, double fontSize)
        {
            string _text = text;
            FontFamily _font = FontFamily;
            double _fontSize = fontSize * OwnerDocument.FontSizeDisplayScale;
            double _charaterSpacing = CharacterSpacing;
            double _lineSpacing = LineSpacing;
            TextAlignment _textAlignment = TextAlignment;
            FontStyle _fontStyle = FontStyle;
            FontWeight _fontWeight = FontWeight;
            TextDirection _textDirection = TextDirection;

            CustomTextBlock textBlock = new CustomTextBlock
            {
                Height = this.Height,
                Text = _text,
                FontFamily = _font,
                FontSize = _fontSize,
                CharacterSpacing = _charaterSpacing,
                LineSpacing = _lineSpacing,
                TextAlignment = _textAlignment,
                FontStyle = _fontStyle,
                FontWeight = _fontWeight,
                TextDirection = _textDirection,
            };

            return textBlock.GetAutoWidth();
        }

        /// <summary>
        /// Same setup as GetTextWidth, but returns the block's GetTextActualWidth result. AutoWidth
        /// and GetFontSizeByActualWidth use it.
        /// </summary>
        protected virtual double GetTextActualWidth(string text, double fontSize)
        {
            string _text = text;
            FontFamily _font = FontFamily;
            double _fontSize = fontSize * OwnerDocument.FontSizeDisplayScale;
            double _charaterSpacing = CharacterSpacing;
            double _lineSpacing = LineSpacing;
            TextAlignment _textAlignment = TextAlignment;
            FontStyle _fontStyle = FontStyle;
            FontWeight _fontWeight = FontWeight;
            TextDirection _textDirection = TextDirection;

            CustomTextBlock textBlock = new CustomTextBlock
            {
                Height = this.Height,
                Text = _text,
                FontFamily = _font,
                FontSize = _fontSize,
                CharacterSpacing = _charaterSpacing,
                LineSpacing = _lineSpacing,
                TextAlignment = _textAlignment,
                FontStyle = _fontStyle,
                FontWeight = _fontWeight,
                TextDirection = _textDirection,
            };

            return textBlock.GetTextActualWidth();
        }

        /// <summary>
        /// Only bound elements re-announce their text when the bound value changes. Unbound
        /// elements only get the base handling.
        /// </summary>
        public override void OnBindingValueChanged()
        {
            base.OnBindingValueChanged();

            if (this.DataBindingType != DataBindingType.None)
            {
                OnPropertyChanged(() => this.Text);
                OnPropertyChanged(() => this.InputText);
            }
        }

        #endregion

        #region Text property command

        /// <summary>
        /// Each read returns a new RelayCommand that routes a string parameter to
        /// UpdateTextProperty.
        /// </summary>
        public override ICommand UpdateTextPropertyCommand
        {
            get
            {
                return new RelayCommand<string>(UpdateTextProperty);
            }
        }

        /// <summary>
        /// 更新文本属性
        /// </summary>
        /// <param name="propertyName"></param>
        public void UpdateTextProperty(string propertyName)
        {
            switch (propertyName)
            {
                case "IsBold":
                    IsBold = !IsBold;
                    break;
                case "IsAntiWhite":
                    IsAntiWhite = !IsAntiWhite;
                    break;
                case "IsItalics":
                    IsItalics = !IsItalics;
                    break;
                case "IsStrikethrough":
                    IsStrikethrough = !IsStrikethrough;
                    break;
                case "IsUnderLine":
                    IsUnderLine = !IsUnderLine;
                    break;

                case "TextAlignment.Left":
                    TextAlignment = TextAlignment.Left;
                    break;
                case "TextAlignment.Right":
                    TextAlignment = TextAlignment.Right;
                    break;
                case "TextAlignment.Center":
                    TextAlignment = TextAlignment.Center;
                    break;
                case "TextAlignment.Justify":
                    TextAlignment = TextAlignment.Justify;
                    break;

                case "FontSize+":
                    UpdateFontSize(true);
                    break;
                case "FontSize-":
                    UpdateFontSize(false);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// 更新字体大小
        /// </summary>
        /// <param name="isBigger"></param>
        public void UpdateFontSize(bool isBigger)
        {
            double fontSize = this.FontSize;

            int index = this.FontSizes.IndexOf(fontSize);

            // If the current size is below every entry, index stays 0. "Bigger" then gives the
            // second entry and "smaller" clamps to the first.
            if (index < 0)
            {
                index = 0;
                for (int i = 0; i < this.FontSizes.Count; i++)
                {
                    if (this.FontSizes[i] > fontSize)
                        break;
                    index = i;
                }
            }

            if (isBigger)
            {
                index++;
            }
            else
            {
                index--;
            }

            if (index >= this.FontSizes.Count)
            {
                index = this.FontSizes.Count - 1;
            }
            else if (index < 0)
            {
                index = 0;
            }

            double newFontSize = this.FontSizes[index];

            this.FontSize = newFontSize;
        }

        #endregion

        /// <summary>
        /// Applies an incoming value as text. Null and DBNull become an empty string, and anything
        /// else uses ToString. An exception from the Text setter's sizing is logged and not
        /// rethrown.
        /// </summary>
        public override void SetCurrentValue(object value)
        {
            base.SetCurrentValue(value);

            try
            {
                if (value == null)
                {
                    Text = string.Empty;
                }
                else if (value is DBNull)
                {
                    Text = string.Empty;
                }
                else
                {
                    Text = value.ToString();
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }

        public override object GetOriginalValue()
        {
            return this.OriginText;
        }
        /// <summary>
        /// Adds text-specific entries to the base snapshot, or returns null when there is no model.
        /// "Text" stores the displayed text, so an auto-increase binding records the current page's
        /// value. "FontFamily" stores the resolved FontFamily object, not the model's name.
        /// </summary>
        public override Dictionary<string, object> GetCurrentValues()
        {
            if (this.Model == null)
            {
                return null;
            }
            var values = base.GetCurrentValues();

            values["Text"] = this.Text;

            values["IsUnderLine"] = this.IsUnderLine;
            values["IsStrikethrough"] = this.IsStrikethrough;
            values["IsBold"] = this.IsBold;
            values["IsItalics"] = this.IsItalics;
            values["FontSize"] = this.FontSize;
            values["FontFamily"] = this.FontFamily;
            values["TextAlignment"] = this.TextAlignment;
            values["VerticalAlignment"] = this.VerticalAlignment;
            values["TextDirection"] = this.TextDirection;
            values["IsFill"] = this.IsFill;

            return values;
        }

        /// <summary>
        /// The element reports whether its width is automatic. An automatic width makes height the
        /// base dimension, unless IsWidthBaseFixedAsTrue keeps width as the base.
        /// </summary>
        public void OnIsAutoWidthChanged(bool isAutoWidth)
        {
            if (IsWidthBaseFixedAsTrue)
            {
                this.IsWidthBase = true;
            }
            else
            {
                this.IsWidthBase = !isAutoWidth;
            }
        }

        #region 处理翻转

        public override bool CanFlip
        {
            get
            {
                return true;
            }
        }

        #endregion

        public virtual bool ShowTitle
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Direction choices for the selector. Vertical is offered only when IsDisplayVertical is
        /// true.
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

        public List<TextDirection> TextDirections
        {
            get
            {
                if (!IsDisplayVertical)
                    return _textDirections2;

                return _textDirections1;
            }
        }

        /// <summary>
        /// The old value is passed to OnTextDirectionChanged, which converts the box to the new
        /// orientation before the CanUpdate flags change and the box is re-measured.
        /// </summary>
        public TextDirection TextDirection
        {
            get
            {
                return Model.TextDirection;
            }
            set
            {
                if (Model.TextDirection == value)
                {
                    return;
                }

                var oldValue = Model.TextDirection;

                Model.TextDirection = value;

                OnTextDirectionChanged(oldValue, value);

                OnPropertyChanged("CanUpdateHeight");
                OnPropertyChanged("CanUpdateWidth");

                this.AutoWidth();
                this.AutoHeight();

                OnPropertyChanged("TextDirection");
            }
        }

        /// <summary>
        /// Carries the current layout across a direction change. It lays the text out in the old
        /// orientation inside the element's actual size minus the padding, using TextUtil.GetRows.
        /// The new height or width is then taken as the largest summed item size among the groups
        /// returned.
        /// </summary>
        protected void OnTextDirectionChanged(TextDirection oldValue, TextDirection newValue)
        {
            if (oldValue == TextDirection.Horizontal || oldValue == TextDirection.HorizontalRotate)
            {
                if (newValue == TextDirection.Vertical)
                {
                    // Going from horizontal to vertical, non-empty text sets Height from the
                    // summed heights of the row items. The TextDirection setter then calls
                    // AutoWidth, which locks the width for vertical text.
                    if (!string.IsNullOrEmpty(this.Text))
                    {
                        double fontSize = FontSize * OwnerDocument.FontSizeDisplayScale;
                        CustomTextBlock textBlock = new CustomTextBlock()
                        {
                            Height = this.Height,
                            Text = this.Text,
                            FontFamily = this.FontFamily,
                            FontSize = fontSize,
                            CharacterSpacing = this.CharacterSpacing,
                            LineSpacing = this.LineSpacing,
                            TextAlignment = this.TextAlignment,
                            FontStyle = this.FontStyle,
                            FontWeight = this.FontWeight,
                            TextDirection = TextDirection.Horizontal,
                        };
                        double width = this.ActualWidth - textBlock.Padding.Left - textBlock.Padding.Right;
                        double height = this.ActualHeight - textBlock.Padding.Top - textBlock.Padding.Bottom;
                        TextFormattingMode textFormattingMode = TextOptions.GetTextFormattingMode(textBlock);
                        var rows = TextUtil.GetRows(width,
                                                    height,
                                                    textBlock.Text,
                                                    textBlock.FontFamily,
                                                    textBlock.FontSize,
                                                    textBlock.CharacterSpacing,
                                                    textBlock.LineSpacing,
                                                    textBlock.Foreground,
                                                    textBlock.FontStyle,
                                                    textBlock.FontWeight,
                                                    textBlock.FontStretch,
                                                    textFormattingMode,
                                                    textBlock.TextDirection);

                        this.Height = rows.Max(x => x.Sum(y => y.Height));
                    }
                }
            }

            // Going from vertical to horizontal sets Width from the summed item widths. This
            // branch has no empty-text check.
            if (newValue == TextDirection.Horizontal || newValue == TextDirection.HorizontalRotate)
            {
                if (oldValue == TextDirection.Vertical)
                {
                    double fontSize = FontSize * OwnerDocument.FontSizeDisplayScale;
                    CustomTextBlock textBlock = new CustomTextBlock()
                    {
                        Height = this.Height,
                        Text = this.Text,
                        FontFamily = this.FontFamily,
                        FontSize = fontSize,
                        CharacterSpacing = this.CharacterSpacing,
                        LineSpacing = this.LineSpacing,
                        TextAlignment = this.TextAlignment,
                        FontStyle = this.FontStyle,
                        FontWeight = this.FontWeight,
                        TextDirection = TextDirection.Vertical,
                    };
                    double width = this.ActualWidth - textBlock.Padding.Left - textBlock.Padding.Right;
                    double height = this.ActualHeight - textBlock.Padding.Top - textBlock.Padding.Bottom;
                    TextFormattingMode textFormattingMode = TextOptions.GetTextFormattingMode(textBlock);
                    var rows = TextUtil.GetRows(width,
                                                height,
                                                textBlock.Text,
                                                textBlock.FontFamily,
                                                textBlock.FontSize,
                                                textBlock.CharacterSpacing,
                                                textBlock.LineSpacing,
                                                textBlock.Foreground,
                                                textBlock.FontStyle,
                                                textBlock.FontWeight,
                                                textBlock.FontStretch,
                                                textFormattingMode,
                                                textBlock.TextDirection);

                    this.Width = rows.Max(x => x.Sum(y => y.Width));
                }
            }
        }

        /// <summary>
        /// When true (the default), OnIsAutoWidthChanged always keeps IsWidthBase true.
        /// </summary>
        private bool _isWidthBaseFixedAsTrue = true;

        public bool IsWidthBaseFixedAsTrue
        {
            get
            {
                return _isWidthBaseFixedAsTrue;
            }
            set
            {
                if (_isWidthBaseFixedAsTrue == value)
                {
                    return;
                }

                _isWidthBaseFixedAsTrue = value;

                OnPropertyChanged("IsWidthBaseFixedAsTrue");
            }
        }

        private bool _isDisplayTextDirection;

        /// <summary>
        /// Shows or hides the direction selector and re-announces TextDirectionListMargin, which
        /// depends on it.
        /// </summary>
        public bool IsDisplayTextDirection
        {
            get
            {
                return _isDisplayTextDirection;
            }
            set
            {
                if (_isDisplayTextDirection == value)
                {
                    return;
                }

                _isDisplayTextDirection = value;

                OnPropertyChanged("TextDirectionListMargin");
                OnPropertyChanged("IsDisplayTextDirection");
            }
        }

        private bool _isDisplayVertical;

        /// <summary>
        /// Changes which directions are listed and re-announces the list and the item and icon
        /// width properties bound to the selector.
        /// </summary>
        public bool IsDisplayVertical
        {
            get
            {
                return _isDisplayVertical;
            }
            set
            {
                if (_isDisplayVertical == value)
                {
                    return;
                }

                _isDisplayVertical = value;

                OnPropertyChanged("TextDirections");
                OnPropertyChanged("TextDirectionItemWidth");
                OnPropertyChanged("TextDirectionItemSelectedWidth");
                OnPropertyChanged("HorizontalIconWidth");
                OnPropertyChanged("HorizontalRotateIconWidth");
                OnPropertyChanged("VerticalIconWidth");

                OnPropertyChanged("IsDisplayVertical");
            }
        }

        /// <summary>
        /// Enables EqualRatioScale after fill-mode font changes. Default is true.
        /// </summary>
        private bool _canEqualRatioScale = true;

        public bool CanEqualRatioScale
        {
            get
            {
                return _canEqualRatioScale;
            }
            set
            {
                if (_canEqualRatioScale == value)
                {
                    return;
                }

                _canEqualRatioScale = value;

                OnPropertyChanged("CanEqualRatioScale");
            }
        }

        /// <summary>
        /// Fixed pixel sizes for the direction selector's items and icons. Each returns the same
        /// number whether or not vertical text is displayed.
        /// </summary>
        public double TextDirectionItemWidth
        {
            get
            {
                return IsDisplayVertical ? 69 : 69;
            }
        }

        public double TextDirectionItemSelectedWidth
        {
            get
            {
                return IsDisplayVertical ? 69 : 69;
            }
        }

        public double HorizontalIconWidth
        {
            get
            {
                return IsDisplayVertical ? 26 : 26;
            }
        }

        public double HorizontalRotateIconWidth
        {
            get
            {
                return IsDisplayVertical ? 26 : 26;
            }
        }

        public double VerticalIconWidth
        {
            get
            {
                return IsDisplayVertical ? 13 : 13;
            }
        }

        /// <summary>
        /// Top margin of 10 for the direction list, with no other margins.
        /// </summary>
        public Thickness TextDirectionListMargin
        {
            get
            {
                if (!IsDisplayTextDirection)
                {
                    return new Thickness(0, 10, 0, 0);
                }

                return new Thickness(0, 10, 0, 0);
            }
        }
    }
}
