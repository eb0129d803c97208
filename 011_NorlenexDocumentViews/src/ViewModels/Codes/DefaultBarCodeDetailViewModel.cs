/*
 * Shared base for barcode detail view models. OnTextChanged recomputes Geometry from the parent's
 * text, and the default IsValid is simply whether that geometry is non-null, so Geometry must be
 * assigned before validity is announced. Computed grid properties place the barcode image and its
 * caption in a two-row layout according to the parent's TextPosition, and a missing parent is
 * treated as Bottom.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.Models.BarCodes;
using Norlenex.BarCodes;

namespace Norlenex.Document.Views.ViewModels.Codes
{
    /// <summary>
    /// 默认的条码解析和转换，利用Puty.Zxing.dll
    /// </summary>
    public abstract class DefaultBarCodeDetailViewModel: BarCodeDetailViewModel
    {
        /// <summary>
        /// Cached result of the last GetGeometry call. It is written only through the Geometry
        /// setter so that bindings are notified.
        /// </summary>
        private Geometry _geometry;

        /// <summary>
        /// 获取条码的几何图形
        /// </summary>
        /// <returns></returns>
        public virtual Avalonia.Media.Geometry GetGeometry()
        {
            // The default path performs no text check. A null result from the factory is what
            // makes the default IsValid false.
            return Models.BarCodes.BarCodeFactory.GetPathGeometry(new Models.BarCodes.BarCode()
            {
                System = this.CodeSystem,
                Text = Parent.Text
            },
            500, 100);
        }

        public Avalonia.Media.Geometry Geometry
        {
            get => _geometry;
            set
            {
                if (_geometry != value)
                {
                    _geometry = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Layout by TextPosition: Bottom gives Row0 Star, Row1 Auto, image in row 0 and text in
        /// row 1. Top gives Row0 Auto, Row1 Star, image in row 1 and text in row 0. None gives Row0
        /// Star, Row1 zero height, and the image in row 0 spanning both rows.
        /// </summary>
        public GridLength Row0Height=>(Parent?.TextPosition ?? Norlenex.BarCodes.TextPosition.Bottom)!=TextPosition.Top ? GridLength.Star : GridLength.Auto;
        public GridLength Row1Height
        {
            get
            {
                var textPosition = Parent?.TextPosition ?? Norlenex.BarCodes.TextPosition.Bottom;
                if (textPosition == TextPosition.None)
                {
                    return new GridLength(0);
                }
                else if (textPosition == TextPosition.Top)
                {
                    return GridLength.Star;
                }
                return GridLength.Auto;
            }
        }
        public int ImageRow => (Parent?.TextPosition ?? Norlenex.BarCodes.TextPosition.Bottom) == TextPosition.Top ? 1 : 0;
        public int TextRow => (Parent?.TextPosition ?? Norlenex.BarCodes.TextPosition.Bottom) == TextPosition.Top ? 0 : 1;
        public int ImageRowSpan => (Parent?.TextPosition ?? Norlenex.BarCodes.TextPosition.Bottom) == TextPosition.None ? 2 : 1;
        public bool ShowText
        {
            get
            {
                var textPosition= Parent?.TextPosition ?? Norlenex.BarCodes.TextPosition.Bottom;
                return IsValid && textPosition!= TextPosition.None;
            }
        }
        /// <summary>
        /// 子窗体刚载入
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            OnTextChanged();
            NotifyLayoutChanged();
        }
        /// <summary>
        /// 是否有效
        /// </summary>
        public override bool IsValid => Geometry != null;

        public override void OnTextChanged()
        {
            Geometry = GetGeometry();
            OnPropertyChanged("IsValid");
            OnPropertyChanged(nameof(ShowText));
        }

        /// <summary>
        /// These layout values are computed from Parent.TextPosition with no stored state, so
        /// bindings refresh only when this raises them.
        /// </summary>
        public void NotifyLayoutChanged()
        {
            OnPropertyChanged(nameof(Row0Height));
            OnPropertyChanged(nameof(Row1Height));
            OnPropertyChanged(nameof(ImageRow));
            OnPropertyChanged(nameof(TextRow));
            OnPropertyChanged(nameof(ImageRowSpan));
            OnPropertyChanged(nameof(ShowText));
        }
    }
}
