/*
 * Edits a document element that holds a two-dimensional code such as QR, PDF417, Data Matrix or
 * Han Xin. Properties write straight into Model.Code. Every change of system, level, encoding or
 * text regenerates Geometry through UpdateImage, which also derives SizeRate, the drawn code's
 * height-to-width ratio. The code system decides SizeType, and the width and height hooks use
 * SizeType to keep the element square or at that ratio. Text can come from an auto-increment
 * binding instead of the model, and the encoded image and the saved values both use that effective
 * text.
 */
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Codes.TwoDimensionalCodes;
using norlenex.Util;
using Norlenex.Document.Views.Controls;
using Norlenex.Document.Views.DataBindings;
using Norlenex.Document.Views.Documents;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.Elements.Codes;
using SixLabors.ImageSharp.PixelFormats;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Codes;
using Norlenex.Documents.Elements;

namespace Norlenex.Document.Views.ViewModels.Codes
{
    /// <summary>
    /// 二维码/条形码的ViewModel
    /// </summary>
    public class TwoDimensionalCodeViewModel : DocumentElementViewModel
    {
        /// <summary>
        /// Choices for CorrectionLevel. These static lists are shared by every instance.
        /// </summary>
        private static  List<ErrorCorrectionLevelEnum> _correctionLevels=new List<ErrorCorrectionLevelEnum> { 
        ErrorCorrectionLevelEnum.L,
        ErrorCorrectionLevelEnum.M,
        ErrorCorrectionLevelEnum.Q,
        ErrorCorrectionLevelEnum.H
        };
        private static List<TwoDimensionalCodeSystem> _codeSystems = new List<TwoDimensionalCodeSystem> {
            TwoDimensionalCodeSystem.QR_CODE,
        TwoDimensionalCodeSystem.PDF_417,
        TwoDimensionalCodeSystem.DATA_MATRIX,
        TwoDimensionalCodeSystem.HanXin,
        };
        /// <summary>
        /// The values 0 to 8 offered for PDF417ECLevel.
        /// </summary>
        private static List<int> _pdf417ECs = new List<int> {
            0,
        1,
        2,
        3,
        4,
        5,
        6,
        7,
        8,
        };
        /// <summary>
        /// Same as Encodings without ISO8859_1, which the CodeSystem setter replaces with UTF-8
        /// whenever the system changes.
        /// </summary>
        private static List<TwoDimensionalCodeEncoding> _commonEncodings = new List<TwoDimensionalCodeEncoding> {
            TwoDimensionalCodeEncoding.UTF_8,
            TwoDimensionalCodeEncoding.GBK
        };
        private static List<TwoDimensionalCodeEncoding> _encodings = new List<TwoDimensionalCodeEncoding> {
            TwoDimensionalCodeEncoding.UTF_8,
            TwoDimensionalCodeEncoding.GBK,
            TwoDimensionalCodeEncoding.ISO8859_1

        };

        private Avalonia.Media.Geometry _geometry;
        private WriteableBitmap _imageBitmap;
        /// <summary>
        /// Height divided by width of the last generated geometry. It starts at 1 until UpdateImage
        /// sets it.
        /// </summary>
        private double _sizeRate = 1;

        public TwoDimensionalCodeViewModel(TwoDimensionalCodeElement element, DocumentViewModel parent) : base(element, parent)
        {
            // Model is set before UpdateImage because GetCode reads Model.Code. The
            // PropertyChanged handler is attached only afterwards, so changes made during the
            // first UpdateImage do not reach it.
            Model = element;
            UpdateImage();
            PropertyChanged += TwoDimensionalCodeViewModel_PropertyChanged;
            SaveCurrentValues();
            AcceptsReturn = true;
        }

        /// <summary>
        /// ImageSize has no backing field, so a Width or Height change must re-raise it.
        /// </summary>
        private void TwoDimensionalCodeViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Width) || e.PropertyName == nameof(Height))
            {
                OnPropertyChanged(nameof(ImageSize));
            }
        }

        public bool AcceptsReturn { get; protected set; }
        /// <summary>
        /// 元素的实体
        /// </summary>
        public TwoDimensionalCodeElement Model { get; private set; }
        /// <summary>
        /// 二维码/条形码的类型：QR_CODE,PDF_417...
        /// </summary>
        public TwoDimensionalCodeSystem CodeSystem
        {
            get => Model.Code.System;
            set
            {
                if (Model.Code.System != value)
                {
                    // The system is stored first so that SizeType, read below, already reflects
                    // the new system.
                    Model.Code.System = value;
                    // Model.Code.Level is shared. For QR and Han Xin it holds an
                    // ErrorCorrectionLevelEnum; for other systems it holds a plain number, such as
                    // the PDF417 level 0–8. QR and Han Xin get H through the CorrectionLevel
                    // setter. Any other system gets level 4 written directly, and only
                    // PDF417ECLevel is announced.
                    if (value==TwoDimensionalCodeSystem.QR_CODE || value==TwoDimensionalCodeSystem.HanXin)
                    {
                        this.CorrectionLevel=ErrorCorrectionLevelEnum.H;
                    }
                    else
                    {
                        Model.Code.Level =4;
                        OnPropertyChanged(nameof(this.PDF417ECLevel));
                    }
                    if (this.Encoding==TwoDimensionalCodeEncoding.ISO8859_1)
                    {
                        this.Encoding=TwoDimensionalCodeEncoding.UTF_8;
                    }
                    // For a square system both sides take the larger value; for example, 200 × 120
                    // becomes 200 × 200.
                    if (this.SizeType==SizeType.Square)
                    {
                        var value1 = Math.Max(Width, Height);
                        Width = value1;
                        Height = value1;
                    }
                    OnPropertyChanged();
                    // The call above records the change for undo; this one shows it.
                    OnPropertyChanged(nameof(CodeSystem));
                    // This is needed even on the H path, because the CorrectionLevel setter does
                    // nothing when the level is already H. The level-4 path never calls a setter
                    // at all.
                    UpdateImage();
                    // SizeType is computed from CodeSystem, so it has to be announced explicitly.
                    this.OnPropertyChanged(nameof(this.SizeType));
                }
            }
        }
        /// <summary>
        /// Keeps the other side in step after a height change. Square copies Height to Width.
        /// Uniform sets Width = Height / SizeRate, so Height 100 with SizeRate 0.5 gives Width 200.
        /// Any leaves Width alone.
        /// </summary>
        protected override void OnHeightChanged(double oldHeight, double newHeight)
        {
            base.OnHeightChanged(oldHeight, newHeight);
            if (this.SizeType==SizeType.Square)
            {
                Width = Height;
                return;
            }
            if (this.SizeType == SizeType.Uniform)
            {
                Width = Height /SizeRate ;
                return;
            }
        }
        /// <summary>
        /// Mirror of OnHeightChanged: Square copies Width to Height, and Uniform sets Height =
        /// Width × SizeRate, so Width 200 with SizeRate 0.5 gives Height 100.
        /// </summary>
        protected override void OnWidthChanged(double oldWidth, double newWidth)
        {
            base.OnWidthChanged(oldWidth, newWidth);
            if (this.SizeType==SizeType.Square)
            {
                Height = Width;
                return;
            }
            if (this.SizeType == SizeType.Uniform)
            {
                Height = Width * SizeRate;
                return;
            }
        }
        /// <summary>
        /// A new binding can change what Text returns, so the image is rebuilt and both text
        /// properties are announced.
        /// </summary>
        public override void OnBindingValueChanged()
        {
            base.OnBindingValueChanged();
            UpdateImage();
            OnPropertyChanged(nameof(Text));
            OnPropertyChanged(nameof(InputText));
        }
        /// <summary>
        /// 错误校正级别(L=7% M=15% Q=25% H=30%)
        /// </summary>
        public List<ErrorCorrectionLevelEnum> CorrectionLevels
        {
            get { return _correctionLevels; }
        }
        /// <summary>
        /// 编码类型
        /// </summary>
        public List<TwoDimensionalCodeSystem> CodeSystems 
        { 
            get { return _codeSystems; }
        }
        /// <summary>
        /// 错误校正级别
        /// </summary>
        public ErrorCorrectionLevelEnum CorrectionLevel
        {
            // Reads the shared level field as an enum. For a PDF417 code this is the 0–8 number
            // cast to the enum type.
            get => (ErrorCorrectionLevelEnum)Model.Code.Level;
            set
            {
                if (Model.Code.Level != (int)value)
                {
                    Model.Code.Level = (int)value;
                    OnPropertyChanged();
                    // The call above records the change for undo; this one shows it.
                    OnPropertyChanged(nameof(CorrectionLevel));
                    UpdateImage();
                }
            }
        }
        /// <summary>
        /// PDF417容错级别
        /// </summary>
        public static List<int> PDF417ECs
        {
            get { return _pdf417ECs; }
        }
        /// <summary>
        /// 容错级别
        /// </summary>
        /// <remarks>
        /// 范围0-8
        /// </remarks>
        public int PDF417ECLevel
        {
            // This is the same storage as CorrectionLevel, viewed as a number. The setter stores
            // any integer; 0–8 are the values listed in PDF417ECs.
            get => Model.Code.Level;
            set
            {
                if (Model.Code.Level != value)
                {
                    Model.Code.Level = value;
                    OnPropertyChanged();
                    // The call above records the change for undo; this one shows it.
                    OnPropertyChanged(nameof(PDF417ECLevel));
                    UpdateImage();
                }
            }
        }
        /// <summary>
        /// 常用的编码列表
        /// </summary>
        public List<TwoDimensionalCodeEncoding> CommonEncodings 
        { 
            get { return _commonEncodings; } 
        }
        /// <summary>
        /// 编码列表
        /// </summary>
        public List<TwoDimensionalCodeEncoding> Encodings
        {
            get { return _encodings; }
        }
        /// <summary>
        /// 编码方案
        /// </summary>
        public TwoDimensionalCodeEncoding Encoding
        {
            get => Model.Code.Encoding;
            set
            {
                if (Model.Code.Encoding != (value))
                {
                    Model.Code.Encoding = value;
                    OnPropertyChanged();
                    // The call above records the change for undo; this one shows it.
                    OnPropertyChanged(nameof(Encoding));
                    UpdateImage();
                }
            }
        }
        /// <summary>
        /// 文字
        /// </summary>
        public string Text
        {
            // With an auto-increment binding, the text is that binding's value for the document's
            // current page index, or an empty string when the value is null; Model.Code.Text is
            // then ignored.
            get
            {
                if (DataBinding is AutoIncreaseDataBindingViewModel autoIncreaseDataBindingViewModel)
                {
                    return autoIncreaseDataBindingViewModel.GetValue(OwnerDocument.ActualPageIndex)?.ToString() ?? string.Empty;
                }
                return Model.Code.Text;
            }
            set
            {
                // The model is written only when the value changes, but the notifications and
                // image rebuild run on every assignment, including an unchanged value. While an
                // auto-increment binding is active, the stored text is not what the getter
                // returns.
                if (Model.Code.Text != value)
                {
                    Model.Code.Text = value;
                }
                OnPropertyChanged();
                // The call above records the change for undo; this one shows it.
                OnPropertyChanged(nameof(Text));
                UpdateImage();
                OnPropertyChanged(nameof(InputText));
            }
        }
        /// <summary>
        /// 大小比率
        /// </summary>
        public double SizeRate
        {
            get => _sizeRate;
            set
            {
                if (_sizeRate != value)
                {
                    _sizeRate = value;
                    OnPropertyChanged(nameof(SizeRate));
                    // In Uniform mode the new ratio is applied at once by recomputing Height from
                    // Width, with _isUpdatingLayout raised only for that assignment.
                    if (this.SizeType==SizeType.Uniform)
                    {
                        _isUpdatingLayout = true;
                        Height = Width * value;
                        OnPropertyChanged(nameof(Height));
                        _isUpdatingLayout = false;
                    }
                }
            }
        }
        /// <summary>
        /// 大小类型
        /// </summary>
        public override SizeType SizeType
        {
            // Derived from CodeSystem alone: QR and Han Xin are Square, Data Matrix and PDF417 are
            // Uniform, and anything else is Any.
            get
            {
                if (CodeSystem == TwoDimensionalCodeSystem.QR_CODE||CodeSystem==TwoDimensionalCodeSystem.HanXin)
                {
                    return SizeType.Square;
                }
                if (CodeSystem==TwoDimensionalCodeSystem.DATA_MATRIX||CodeSystem==TwoDimensionalCodeSystem.PDF_417)
                {
                    return SizeType.Uniform;
                }
                return SizeType.Any;
            }
        }
        /// <summary>
        /// 输入文字绑定
        /// </summary>
        public string InputText
        {
            // Alias of Text for the input box. The Text setter already raises InputText.
            get => this.Text;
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
        /// 绘图的图形
        /// </summary>
        public Avalonia.Media.Geometry Geometry
        {
            get => _geometry;
            set
            {
                if (_geometry != value)
                {
                    _geometry = value;
                    OnPropertyChanged(nameof(Geometry));
                }
            }
        }
        /// <summary>
        /// 获取代码
        /// </summary>
        /// <returns></returns>
        public TwoDimensionalCode GetCode()
        {
            // Built fresh on each call from the effective Text, so an auto-increment value, not
            // Model.Code.Text, is what gets encoded.
            return new TwoDimensionalCode()
            {
                Level= Model.Code.Level,
                Text= this.Text,
                System= Model.Code.System,
                Encoding = this.Encoding,
            };
        }
        /// <summary>
        /// 具体的二维码/条形码图像数据
        /// </summary>
        public WriteableBitmap ImageBitmap
        {
            get => _imageBitmap;
            private set => SetProperty(ref _imageBitmap, value);
        }
        /// <summary>
        /// 更新图像
        /// </summary>
        private void UpdateImage()
        {
            // 500 is passed through to the factory. A null geometry leaves SizeRate at its
            // previous value.
            Geometry = TwoDimensionalCodeFactory.GetImage(GetCode(), 500);

            if (Geometry != null)
            {
                var bounds = Geometry.Bounds;
                // For example, bounds 400 wide and 100 high give SizeRate 0.25, which in Uniform
                // mode makes Height a quarter of Width.
                SizeRate = bounds.Height / bounds.Width;
            }
        }
        /// <summary>
        /// 图像大小
        /// </summary>
        public double ImageSize
        {
            get
            {
                // Returns the smaller side, so 200 × 120 gives 120.
                if (this.Width < this.Height)
                {
                    return this.Width;
                }
                return this.Height;
            }
        }
        public override void SetCurrentValue(object value)
        {
            base.SetCurrentValue(value);
            try
            {
                // Null and DBNull both become an empty string; any other value uses its ToString.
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
                // Exceptions from the Text setter, including those from regenerating the image,
                // are logged and swallowed rather than thrown to the caller.
                Log.Error($"Error: {ex}");
            }
        }

        public override Dictionary<string, object> GetCurrentValues()
        {
            // Without a model there are no values, and null is returned instead of a dictionary.
            if (Model==null)
            {
                return null;
            }
            // Extends the base values with the code's system, its level (stored as
            // CorrectionLevel), the effective text and the encoding. SizeRate is not stored.
            var values = base.GetCurrentValues();
            values["CodeSystem"] = CodeSystem;
            values["CorrectionLevel"] = CorrectionLevel;
            values["Text"] = Text;
            values["Encoding"] = Encoding;
            return values;
        }

        public override bool HasEditMode { get => true; }

        public override object GetOriginalValue()
        {
            // Returns the stored model text, not the auto-increment value that Text may show.
            return this.Model.Code.Text;
        }

        public override bool IsRotateAdsorptionEnabled => true;
    }
}
