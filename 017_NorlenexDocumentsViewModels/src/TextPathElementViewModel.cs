/*
 * Builds the outline geometry of a text element for carving. PathGeometry holds the outline
 * widened by WidenThickness, and TextGeometry holds the plain outline. OnTextPathChanged rebuilds
 * both; the constructor calls it once directly, and later it runs through a LazyBackgroundWorker
 * whenever a property named in _pathDataRelativePropertys changes. Each geometry is frozen before
 * it is published, which makes it read-only and usable from any thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media;
using Norlenex.Documents;
using Norlenex.Documents.Elements;
using VectorDrawing.Core;
using Norlenex.Documents.ViewModels.Carving;
using Utils;


namespace Norlenex.Documents.ViewModels
{
    public class TextPathElementViewModel : TextElementViewModel, ICarvingViewModel
    {
        /// <summary>
        /// Wraps OnTextPathChanged; Run is called for each layout-relevant property change.
        /// </summary>
        private LazyBackgroundWorker _lazyBackgroundWorker;
        private TextPathElement mModel;
        private PathGeometry _pathGeometry;
        private PathGeometry _textGeometry;

        public TextPathElementViewModel(TextPathElement element, DocumentViewModel parent)
            : base(element, parent)
        {
            // Model must be set before SaveCurrentValues, because GetCurrentValues reads
            // WidenThickness from it and returns null without it.
            Model = element;
            SaveCurrentValues();
            _lazyBackgroundWorker = new LazyBackgroundWorker(OnTextPathChanged);
            // The first build happens at once; the handler is attached only afterwards, so changes
            // made during construction queue no further build.
            OnTextPathChanged();
            this.PropertyChanged += TextPathElementViewModel_PropertyChanged;
        }
        void TextPathElementViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only names in the static list trigger a rebuild; PathGeometry and TextGeometry are
            // not in it, so publishing the results does not start another one.
            if (_pathDataRelativePropertys.Contains(e.PropertyName))
            {
                _lazyBackgroundWorker.Run();
            }
        }

        public TextPathElement Model
        {
            get { return mModel; }
            protected set
            {
                if (Equals(mModel, value))
                {
                    return;
                }
                mModel = value;
                // WidenThickness and ActualRect both depend on the element, so they are announced
                // again with the new model.
                OnPropertyChanged("WidenThickness");
                OnPropertyChanged("ActualRect");
                OnPropertyChanged("Model");
            }
        }
       
        public override Dictionary<string, object> GetCurrentValues()
        {
            // With no element yet, there are no values to save.
            if(Model == null)
            {
                return null;
            }
            var diction = base.GetCurrentValues();
            // Adds the widen thickness so it is saved with the base values.
            diction["WidenThickness"] = WidenThickness;
            return diction;
        }

        public override bool IsCarvePropertyEnabled
        {
            get
            {
                return true;
            }
        }

        public override void ForceUpdateLayout()
        {
            base.ForceUpdateLayout();
            OnTextPathChanged();
        }

        protected virtual void OnTextPathChanged()
        {
            // Blank text, or a width, height or font size that is not positive, yields one frozen
            // empty geometry shared by both properties.
            if (string.IsNullOrWhiteSpace(Text) || Width <= 0 || Height <= 0 || FontSize <= 0)
            {
                var emptyPath = new PathGeometry();
                emptyPath.Freeze();
                PathGeometry = emptyPath;
                TextGeometry = emptyPath;
                return;
            }

            if (IsFill)
            {
                // Fill mode lays the text out unbounded and left-aligned to get its natural size;
                // the font size is scaled by the document's display scale.
                var builder = new TextOutLineBuilder(Text)
                {
                    Width = double.MaxValue,
                    Height = double.MaxValue,
                    FontSize = FontSize * OwnerDocument.FontSizeDisplayScale,
                    LineSpacing = LineSpacing,
                    CharacterSpacing = CharacterSpacing,
                    FontFamily = FontFamily,
                    IsBold = IsBold,
                    IsItalics = IsItalics,
                    TextAlignment = TextAlignment.Left,
                };
                var rows = builder.GetRows();
                var size = builder.GetSize(rows);

                // The outline is then stretched to the element box on each axis, e.g. a natural
                // size of 200 × 50 in a 100 × 50 box gives ScaleX 0.5 and ScaleY 1.
                builder.ScaleX = Width / size.Width;
                builder.ScaleY = Height / size.Height;
                // The argument sets how far the outline is widened; 0 gives the plain text outline
                // used for TextGeometry.
                var widenPath = builder.GetPathGeometry(WidenThickness);
                widenPath.Freeze();
                PathGeometry = widenPath;
                var textPath = builder.GetPathGeometry(0);
                textPath.Freeze();
                TextGeometry = textPath;
            }
            else
            {
                // Otherwise the text is laid out inside the element's width and height with its
                // own alignment and no scaling.
                var builder = new TextOutLineBuilder(Text)
                {
                    Width = Width,
                    Height = Height,
                    FontSize = FontSize * OwnerDocument.FontSizeDisplayScale,
                    LineSpacing = LineSpacing,
                    CharacterSpacing = CharacterSpacing,
                    FontFamily = FontFamily,
                    IsBold = IsBold,
                    IsItalics = IsItalics,
                    TextAlignment = TextAlignment,
                };
                var widenPath = builder.GetPathGeometry(WidenThickness);
                widenPath.Freeze();
                PathGeometry = widenPath;
                var textPath = builder.GetPathGeometry(0);
                textPath.Freeze();
                TextGeometry = textPath;
            }
        }
        protected override double GetTextHeight(string text, double fontSize)
        {
            // Height is measured by laying the text out left-aligned within the current width with
            // no height limit.
            var builder = new TextOutLineBuilder(Text)
            {
                Width = Width,
                Height = double.MaxValue,
                FontSize = FontSize * OwnerDocument.FontSizeDisplayScale,
                LineSpacing = LineSpacing,
                CharacterSpacing = CharacterSpacing,
                FontFamily = FontFamily,
                IsBold = IsBold,
                IsItalics = IsItalics,
                TextAlignment = TextAlignment.Left,
            };
            var rows = builder.GetRows();
            var size = builder.GetSize(rows);
            return size.Height;
        }



        public double WidenThickness
        {
            get
            {
                return Model.WidenThickness;
            }
            set
            {
                // The change reaches OnTextPathChanged through the "WidenThickness" entry of
                // _pathDataRelativePropertys.
                if (Model.WidenThickness != value)
                {
                    Model.WidenThickness = value;
                    OnPropertyChanged(() => WidenThickness);
                }
                // The bounds depend on the widened outline, so ActualRect is announced even when
                // nothing changed.
                OnPropertyChanged("ActualRect");
                OnPropertyChanged("WidenThickness");
            }
        }
        public PathGeometry PathGeometry
        {
            get { return _pathGeometry; }
            set
            {
                // Compared by reference; each rebuild creates new geometry objects, so every
                // rebuild raises notifications.
                if (!ReferenceEquals(_pathGeometry, value))
                {
                    _pathGeometry = value;
                    // Geometry returns PathGeometry here, so it is announced together with it.
                    OnPropertyChanged("Geometry");
                    OnPropertyChanged("ActualRect");
                    OnPropertyChanged("PathGeometry");
                    if (_pathGeometry != null)
                    {
                        // Values set from outside are frozen here too, so the property never holds
                        // a geometry that can still be changed.
                        _pathGeometry.Freeze();
                    }
                    OnPropertyChanged(() => PathGeometry);
                    OnPropertyChanged(() => ActualRect);
                }
            }
        }
        public PathGeometry TextGeometry
        {
            get { return _textGeometry; }
            set
            {
                if (!ReferenceEquals(_textGeometry, value))
                {
                    _textGeometry = value;
                    OnPropertyChanged("TextGeometry");
                    if (_textGeometry != null)
                    {
                        _textGeometry.Freeze();
                    }
                    OnPropertyChanged(() => TextGeometry);
                }
            }
        }
        /// <summary>
        /// Virtual so derived view models can expose a different shape; here it is the widened
        /// outline.
        /// </summary>
        public virtual Geometry Geometry
        {
            get { return PathGeometry; }
        }

        public override bool CanFlip
        {
            get { return false; }
        }

        public virtual bool IsCarvingPath
        {
            get { return true; }
        }

        public override bool ShowTitle
        {
            get { return false; }
        }

        #region Private Methods

        /// <summary>
        /// Names of the properties whose change affects the outline; a change to any of them runs
        /// OnTextPathChanged again through the worker.
        /// </summary>
        static List<string> _pathDataRelativePropertys = new List<string> 
        {
            "Width",             
            "Height",
            "FontSize",
            "IsBold",
            "IsItalics",
            "FontStyle",
            "FontFamily",
            "IsFill",
            "Text",
            "LineSpacing",
            "CharacterSpacing",
            "TextAlignment",
            "WidenThickness",
        };

        #endregion
    }
}
