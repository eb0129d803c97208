/*
 * Shows a text element as vector outlines for carving. It builds two geometries: PathGeometry,
 * widened by WidenThickness, and TextGeometry, the plain outline. They are rebuilt at
 * construction, on ForceUpdateLayout, and through a lazy background worker whenever a property
 * that affects the outline changes. ActualRect grows the display rectangle to cover the widened
 * outline, so the element's bounds include it.
 */
using Avalonia;
using Avalonia.Media;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.VectorElements;
using norlenex.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Norlenex.Documents.ViewModels.Carving;

namespace Norlenex.Document.Views.ViewModels
{
    public class TextPathElementViewModel : TextElementViewModel, ICarvingViewModel
    {
        /// <summary>
        /// Wraps OnTextPathChanged. The property-changed handler calls Run instead of rebuilding
        /// the geometry directly.
        /// </summary>
        private LazyBackgroundWorker _lazyBackgroundWorker;


        private PathGeometry _pathGeometry;
        private PathGeometry _textGeometry;

        /// <summary>
        /// Model is set first because GetCurrentValues and OnTextPathChanged both read
        /// WidenThickness from it. The worker must exist before the handler is attached, since the
        /// handler calls it. The first geometry is built synchronously.
        /// </summary>
        public TextPathElementViewModel(TextPathElement element, DocumentViewModel parent)
            : base(element, parent)
        {
            this.Model = element;

            SaveCurrentValues();

            _lazyBackgroundWorker = new LazyBackgroundWorker(OnTextPathChanged);

            this.OnTextPathChanged();

            this.PropertyChanged += TextPathElementViewModel_PropertyChanged;
        }

        /// <summary>
        /// Only names in the list below schedule a rebuild, so other notifications, including
        /// PathGeometry's own, do not start one.
        /// </summary>
        private void TextPathElementViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_pathDataRelativePropertys.Contains(e.PropertyName))
            {
                _lazyBackgroundWorker.Run();
            }
        }

        public new TextPathElement Model { get; protected set; }

        /// <summary>
        /// Adds WidenThickness to the base snapshot, or returns null while Model is not yet set.
        /// </summary>
        public override Dictionary<string, object> GetCurrentValues()
        {
            if (this.Model == null)
            {
                return null;
            }

            var result = base.GetCurrentValues();
            result["WidenThickness"] = this.WidenThickness;

            return result;
        }

        /// <summary>
        /// WidenThickness is included because the widened outline depends on it.
        /// </summary>
        private static List<string> _pathDataRelativePropertys = new List<string> { "Width", "Height", "FontSize", "IsBold", "IsItalics", "FontStyle", "FontFamily", "IsFill", "Text", "LineSpacing", "CharacterSpacing", "TextAlignment", "WidenThickness" };

        public override bool IsCarvePropertyEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Rebuilds the geometry immediately after the base layout, instead of going through the
        /// worker.
        /// </summary>
        public override void ForceUpdateLayout()
        {
            base.ForceUpdateLayout();

            OnTextPathChanged();
        }

        protected virtual void OnTextPathChanged()
        {
            // Blank text or a non-positive width, height or font size leaves both geometries as
            // the same empty PathGeometry.
            if (string.IsNullOrWhiteSpace(this.Text) || this.Width <= 0 || this.Height <= 0 || this.FontSize <= 0)
            {
                var geometry = new PathGeometry();
                PathGeometry = geometry;
                TextGeometry = geometry;
                return;
            }

            if (this.IsFill)
            {
                // The font size is multiplied by the document's display scale, so 12 at a scale of
                // 1.5 lays out at 18.
                var fontSize = this.FontSize * this.OwnerDocument.FontSizeDisplayScale;
                var builder = new TextOutLineBuilder(this.Text)
                {
                    Width = double.MaxValue,
                    Height = double.MaxValue,
                    FontSize = fontSize,
                    LineSpacing = this.LineSpacing,
                    CharacterSpacing = this.CharacterSpacing,
                    FontFamily = this.FontFamily,
                    IsBold = this.IsBold,
                    IsItalics = this.IsItalics,
                    TextAlignment = TextAlignment.Left
                };

                // Fill mode lays the text out with no size limit and left alignment, measures its
                // natural size, then stretches it to the box. A natural size of 50 by 20 in a 100
                // by 40 element gives ScaleX 2 and ScaleY 2.
                var rows = builder.GetRows();
                var size = builder.GetSize(rows);
                builder.ScaleX = this.Width / size.Width;
                builder.ScaleY = this.Height / size.Height;

                // Only the widened path uses WidenThickness. TextGeometry is built with 0 to keep
                // the plain outline.
                var geometry1 = builder.GetPathGeometry(this.WidenThickness);
                this.PathGeometry = geometry1;

                var geometry2 = builder.GetPathGeometry(0);
                this.TextGeometry = geometry2;
            }
            else
            {
                // Without fill, the builder fits the text into Width and Height using the
                // element's own alignment, and does no scaling.
                var fontSize = this.FontSize * this.OwnerDocument.FontSizeDisplayScale;
                TextOutLineBuilder builder = new TextOutLineBuilder(this.Text)
                {
                    Width = this.Width,
                    Height = this.Height,
                    FontSize = fontSize,
                    LineSpacing = this.LineSpacing,
                    CharacterSpacing = this.CharacterSpacing,
                    FontFamily = this.FontFamily,
                    IsBold = this.IsBold,
                    IsItalics = this.IsItalics,
                    TextAlignment = this.TextAlignment
                };

                var geometry1 = builder.GetPathGeometry(this.WidenThickness);
                this.PathGeometry = geometry1;

                var geometry2 = builder.GetPathGeometry(0);
                this.TextGeometry = geometry2;


            }





        }

        /// <summary>
        /// Measures the element's own Text at its scaled FontSize, within the current Width and
        /// with unlimited height, and returns the laid-out height.
        /// </summary>
        protected override double GetTextHeight(string text, double fontSize)
        {

            var fontSizeValue = this.FontSize * this.OwnerDocument.FontSizeDisplayScale;
            TextOutLineBuilder builder = new TextOutLineBuilder(this.Text)
            {
                Width = this.Width,
                Height = double.MaxValue,
                FontSize = fontSizeValue,
                LineSpacing = this.LineSpacing,
                CharacterSpacing = this.CharacterSpacing,
                FontFamily = this.FontFamily,
                IsBold = this.IsBold,
                IsItalics = this.IsItalics,
                TextAlignment = TextAlignment.Left
            };

            var rows = builder.GetRows();
            var size = builder.GetSize(rows);

            return size.Height;
        }

        /// <summary>
        /// A change is announced, and since WidenThickness is in the list of layout properties,
        /// this schedules a geometry rebuild.
        /// </summary>
        public double WidenThickness
        {
            get => this.Model.WidenThickness;
            set
            {
                if (this.Model.WidenThickness != value)
                {
                    this.Model.WidenThickness = value;

                    this.OnPropertyChanged(nameof(WidenThickness));
                }
            }
        }

        /// <summary>
        /// ActualRect depends on this geometry's bounds, so it is announced as well whenever a
        /// different geometry object is set.
        /// </summary>
        public PathGeometry PathGeometry
        {
            get => _pathGeometry;
            set
            {
                if (_pathGeometry != value)
                {
                    _pathGeometry = value;
                    this.OnPropertyChanged(nameof(PathGeometry));
                    this.OnPropertyChanged(nameof(ActualRect));
                }
            }
        }

        public PathGeometry TextGeometry
        {
            get => _textGeometry;
            set
            {
                if (_textGeometry != value)
                {
                    _textGeometry = value;
                    this.OnPropertyChanged(nameof(TextGeometry));
                }
            }
        }

        /// <summary>
        /// Virtual so derived types can supply another shape. ActualRect measures whatever this
        /// returns.
        /// </summary>
        public virtual Geometry Geometry => this.PathGeometry;

        /// <summary>
        /// With no widening, or an empty or missing geometry, the display rectangle is used as it
        /// is. Otherwise the geometry bounds are passed through RectUtil.Rotate with RotateAngle,
        /// offset by Left and Top, and united with the display rectangle. Bounds of (-2, -2, 104,
        /// 44) at Left 10 and Top 20 with angle 0 become (8, 18, 104, 44) before the union.
        /// </summary>
        public override Rect ActualRect
        {
            get
            {
                if (this.WidenThickness == 0)
                {
                    return this.DisplayRect;
                }

                var rect = this.DisplayRect;
                if (this.Geometry == null || this.Geometry.Bounds == new Rect(0, 0, 0, 0))
                {
                    return this.DisplayRect;
                }

                Rect pathRect = this.Geometry.Bounds;
                pathRect = Geometrys.RectUtil.Rotate(pathRect, this.RotateAngle);
                Rect actualPathRect = new Rect(this.Left + pathRect.Left, this.Top + pathRect.Top, pathRect.Width, pathRect.Height);
                actualPathRect = actualPathRect.Union(rect);

                return actualPathRect;
            }
        }

        public override bool CanFlip => false;



        public virtual bool IsCarvingPath => true;

        public override bool ShowTitle => false;





    }
}
