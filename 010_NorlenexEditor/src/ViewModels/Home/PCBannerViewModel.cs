/*
 * Wraps a `Banner` for the PC home page by adding a base image, mapped to its local cloud cache
 * path, next to the base class's `ImagePath`. The display paths pick the layout. With a base
 * image, the content image is drawn over it. Without one, `ImagePath` becomes the base layer and
 * there is no content layer. Bitmaps are loaded lazily from a file or an asset URI and cached once
 * loaded.
 */
using System;
using System.IO;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Norlenex.Templates;
using Norlenex.WebApi.Model;
using norlenex.Util;
using Norlenex.Templates.Cloud;

namespace norlenex.Editor.ViewModels.Home
{
    public class PCBannerViewModel : BannerViewModel
    {
        private Bitmap _baseImage;
        private Bitmap _contentImage;
        public PCBannerViewModel(Banner banner) : base(banner)
        {
            // Only maps `poster_pc_image` to a local path and does not download. `IsValid` later
            // checks whether that file exists.
            CloudImage cloudImage = new CloudImage(banner.poster_pc_image, DataOwner.Public);
            this.BaseImagePath = cloudImage.LocalPath;
        }

        public string BaseImagePath { get; private set; }

        public bool IsValid
        {
            get
            {
                // Valid when either the base image or the content image exists on disk.
                if (!string.IsNullOrEmpty(BaseImagePath) && File.Exists(BaseImagePath)) return true;
                if (!string.IsNullOrEmpty(ImagePath) && File.Exists(ImagePath)) return true;
                return false;
            }
        }

        public string DisplayBaseImagePath
        {
            get
            {
                if (string.IsNullOrEmpty(BaseImagePath)) return ImagePath;
                return BaseImagePath;
            }
        }

        public string DisplayContentImagePath
        {
            get
            {
                // Empty without a base image, so the single image is not drawn twice.
                if (string.IsNullOrEmpty(BaseImagePath)) return string.Empty;
                return ImagePath;
            }
        }

        /// <summary>
        /// Loaded from disk, or through AssetLoader for a URI, on first read and then cached.
        /// </summary>
        public Bitmap BaseImage
        {
            get
            {
                if (_baseImage == null)
                {
                    _baseImage = LoadBitmap(this.DisplayBaseImagePath);
                }
                return _baseImage;
            }
        }

        /// <summary>
        /// When DisplayContentImagePath is empty, this is null.
        /// </summary>
        public Bitmap ContentImage
        {
            get
            {
                if (_contentImage == null)
                {
                    _contentImage = LoadBitmap(this.DisplayContentImagePath);
                }
                return _contentImage;
            }
        }

        /// <summary>
        /// An empty path gives null, which is not cached, so each read tries again cheaply. An
        /// existing file is opened directly. Any other string is parsed as a URI and opened through
        /// `AssetLoader`, and failures there are not caught.
        /// </summary>
        private static Bitmap LoadBitmap(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            if (File.Exists(path)) return new Bitmap(path);
            return new Bitmap(AssetLoader.Open(new Uri(path)));
        }
    }
}
