/*
 * Image element view model that also holds two nullable paddings derived from its image as
 * nine-patch data. Initialize clears both paddings, lets the image base initialize, then computes
 * them again, and a finished download recomputes them once more. When the image bytes contain a
 * nine-patch chunk, the stretch padding and the content padding come from that chunk and the
 * original bitmap size. Otherwise one padding computed from the bitmap serves as both.
 */
namespace Norlenex.Documents.ViewModels
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows;
    using Utils;

    [Utils.ObjectPropertysViewModelFactoryAttribute(typeof(ContentBorderViewModel), typeof(ImageViewModelObjectPropertysViewModel))]
    [DocumentElementViewModel(typeof(ContentBorder))]
    public class ContentBorderViewModel : ImageViewModel
    {
        /// <summary>
        /// Both fields stay null while ImageBase64String is null or empty.
        /// </summary>
        private Thickness? _ninePatchPadding;
        private Thickness? _contentPadding;

        public ContentBorderViewModel(ContentBorder element, DocumentViewModel parent) : base(element, parent)
        {
        }

        /// <summary>
        /// Raises change notification, both by name and by expression, only when the value differs
        /// from the current one.
        /// </summary>
        public Thickness? NinePatchPadding
        {
            get
            {
                return _ninePatchPadding;
            }
            set
            {
                if (Nullable.Equals(_ninePatchPadding, value))
                {
                    return;
                }

                if (_ninePatchPadding != value)
                {
                    _ninePatchPadding = value;
                    this.OnPropertyChanged("NinePatchPadding");
                    this.OnPropertyChanged(() => NinePatchPadding);
                }
            }
        }

        public Thickness? ContentPadding
        {
            get
            {
                return _contentPadding;
            }
            set
            {
                if (Nullable.Equals(_contentPadding, value))
                {
                    return;
                }

                if (_contentPadding != value)
                {
                    _contentPadding = value;
                    this.OnPropertyChanged("ContentPadding");
                    this.OnPropertyChanged(() => ContentPadding);
                }
            }
        }

        /// <summary>
        /// Draws the image onto a white canvas of the same size, so transparent pixels come out
        /// white. The input bitmap is disposed and the caller receives the new one.
        /// </summary>
        protected override Bitmap GetHightQualityBitmap(Bitmap bitmap)
        {
            Bitmap newBitmap = new Bitmap(bitmap.Width, bitmap.Height);
            using (var graphics = Graphics.FromImage(newBitmap))
            {
                graphics.Clear(Color.White);
                graphics.DrawImage(bitmap, 0, 0, bitmap.Width, bitmap.Height);
            }

            bitmap.Dispose();
            return newBitmap;
        }

        protected override void Initialize()
        {
            // Cleared before base.Initialize so paddings from a previous image do not remain when
            // the new image string is empty.
            NinePatchPadding = null;
            ContentPadding = null;
            base.Initialize();

            InitializeBorderPadding();
        }

        private void InitializeBorderPadding()
        {
            // The chunk is read from the encoded bytes while the sizes come from OriginalBitmap,
            // so both must describe the same image.
            if (!string.IsNullOrEmpty(this.ImageBase64String))
            {
                Stream stream = new MemoryStream(Convert.FromBase64String(ImageBase64String));
                NinePatch.NinePatchResolver ninePatchResolver = new NinePatch.NinePatchResolver();
                var chunk = ninePatchResolver.GetNinePatchChunk(stream);
                if (chunk.HasValue)
                {
                    NinePatchPadding = ninePatchResolver.GetStretchPadding(OriginalBitmap.Width, OriginalBitmap.Height, chunk.Value);
                    ContentPadding = ninePatchResolver.GetPadding(OriginalBitmap.Width, OriginalBitmap.Height, chunk.Value);
                }
                else
                {
                    // Without a chunk, one padding computed from the bitmap itself is shared by
                    // both properties.
                    var padding = ninePatchResolver.GetPadding(this.OriginalBitmap);
                    NinePatchPadding = padding;
                    ContentPadding = padding;
                }
            }
        }

        /// <summary>
        /// Recomputes the paddings after the base handling, since a download can change the image
        /// they are derived from.
        /// </summary>
        protected override void OnImageDownloaded()
        {
            base.OnImageDownloaded();
            InitializeBorderPadding();
        }
    }
}
