/*
 * Holds the state of an image element and turns its stored picture into the bitmap that is shown.
 * Initialize loads the picture from the model's Base64String, a local file or a download, keeping
 * SVG as text and raster images as OriginalBitmap and _orignalImage. UpdataImageToMode derives
 * ImageSource from those two according to ImageType, Threshold and IsInverseColors, and the
 * ImageSource setter disposes replaced bitmaps unless they are one of the two it loaded. Threshold
 * changes, and Width or Height changes in BlackWhite mode, go through StartUpdateImage, which
 * collapses bursts of requests into a background loop that rebuilds on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using norlenex.util;
using System.IO;
using Norlenex.Document.Views.Elements;
using System.Threading.Tasks;
using System.Text;
using Norlenex.Document.Views.Image;
using Util = norlenex.Util;
using Norlenex.Documents.Elements;
using Norlenex.Documents.Elements.Image;

namespace Norlenex.Document.Views.ViewModels
{
    public class ImageViewModel : DocumentElementViewModel
    {
        /// <summary>
        /// Bitmap shown unchanged in Default mode without inversion; for Base64 input it is the
        /// same instance as _originalBitmap, for file input a separate load.
        /// </summary>
        private Bitmap? _orignalImage;
        private string _modeGrid;
        private string? _svgContent;
        private bool _isSvg;
        /// <summary>
        /// Input for the black/white and inverted conversions in UpdataImageToMode.
        /// </summary>
        protected Bitmap? _originalBitmap;
        /// <summary>
        /// True only while OnSourceChanged rebuilds the image, making the ImageSource setter resize
        /// the element to the new picture.
        /// </summary>
        private bool _syncElementSizeOnImageSourceChange;
        /// <summary>
        /// Pending rebuild requests counted by StartUpdateImage; _isUpdateTing is true while its
        /// background loop is running.
        /// </summary>
        private int _updateFlag = 0;
        private bool _isUpdateTing;
        private Bitmap? _imageSource;
        private List<ImageType> _imageTypes = new List<ImageType>() { ImageType.Default, ImageType.BlackWhite };

        /// <summary>
        /// Model is set before Initialize because Initialize reads it, and PropertyChanged is
        /// hooked only afterwards so size changes made while loading do not start a rebuild.
        /// </summary>
        public ImageViewModel(ImageElement element, DocumentViewModel parent) : base(element, parent)
        {
            Model = element;
            Initialize();

            SaveCurrentValues();
            PropertyChanged += ImageViewModel_PropertyChanged;
        }

        ~ImageViewModel()
        {
            // Dispose nulls the bitmap fields it releases, so a call here after an explicit
            // Dispose finds none of them left.
            Dispose();
        }

        private void ImageViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only the black/white bitmap depends on element size, so size changes in Default mode
            // need no rebuild.
            if (ImageType == ImageType.BlackWhite)
            {
                if (e.PropertyName == nameof(Width) || e.PropertyName == nameof(Height))
                {
                    StartUpdateImage();
                }
            }
        }

        public ImageElement Model { get; private set; }

        public string modeGrid
        {
            get => _modeGrid;
            set => _modeGrid = value;
        }

        protected virtual void Initialize()
        {
            // This path writes ImageType straight to the model, so neither a notification nor a
            // rebuild from the ImageType setter happens.
            if (Parent!.GetIsTubeSeriersJudge())
            {
                this.Model.ImageType = ImageType.BlackWhite;
                modeGrid = "Hidden";
            }

            // SVG content is taken from Base64String first and from the file only when that is
            // empty; reading the file also stores its Base64 form in the model. The SVG path never
            // calls UpdataImageToMode, so ImageSource stays null.
            if (!string.IsNullOrWhiteSpace(Source) && Source.ToLower().EndsWith(".svg"))
            {
                if (!string.IsNullOrWhiteSpace(this.Model.Base64String))
                {
                    byte[] d = Convert.FromBase64String(this.Model.Base64String);
                    SVGContent = Encoding.Default.GetString(d);
                    IsSvg = true;
                }
                else if (File.Exists(Source))
                {
                    byte[] svg = File.ReadAllBytes(Source);
                    ImageBase64String = Convert.ToBase64String(svg);
                    SVGContent = Encoding.Default.GetString(svg);
                    IsSvg = true;
                }
            }
            else
            {
                IsSvg = false;
                if (!string.IsNullOrWhiteSpace(this.Model.Base64String))
                {
                    Bitmap? bitmap = ImageUtil.FromBase64(this.Model.Base64String);
                    if (bitmap == null)
                    {
                        // Loading continues after the log: the base GetHightQualityBitmap passes
                        // the null through, leaving OriginalBitmap null, and UpdataImageToMode
                        // then sets ImageSource to null.
                        Util.Log.Error($"ImageViewModel.Initialize: FromBase64 returned null! Base64String length={this.Model.Base64String.Length}, Source={this.Model.Source}");
                    }
                    OriginalBitmap = GetHightQualityBitmap(bitmap!);
                    // Both fields hold one instance here, which DisposeGeneratedBitmap skips and
                    // Dispose releases once.
                    _orignalImage = OriginalBitmap;
                }
                else if (!string.IsNullOrWhiteSpace(this.Model.Source))
                {
                    if (File.Exists(this.Model.Source))
                    {
                        OriginalBitmap = GetHightQualityBitmap(ImageUtil.GetBitmap(this.Model.Source));
                        _orignalImage = ImageUtil.GetImageSource(this.Model.Source);
                        ImageBase64String = ImageUtil.ImageToBase64(this.Model.Source);
                    }
                    else
                    {
                        // A Source that is not a local file is downloaded off the UI thread, and
                        // the fields are assigned back on the UI thread. UpdataImageToMode below
                        // runs before the download completes. The callback calls it again, and
                        // subclasses react through OnImageDownloaded.
                        Task.Factory.StartNew(() =>
                        {
                            string filePath = DownloadImage(this.Model.Source);
                            if (File.Exists(filePath))
                            {
                                Util.UIAction.Run(() =>
                                {
                                    OriginalBitmap = GetHightQualityBitmap(ImageUtil.GetBitmap(filePath));
                                    _orignalImage = ImageUtil.GetImageSource(filePath);
                                    ImageBase64String = ImageUtil.ImageToBase64(filePath);
                                    UpdataImageToMode();
                                    OnImageDownloaded();
                                });
                            }
                        });
                    }
                }

                // Runs on every raster path; when nothing has loaded yet, _originalBitmap is null
                // and ImageSource becomes null.
                UpdataImageToMode();
            }
        }

        /// <summary>
        /// Hook for subclasses, called on the UI thread once the downloaded bitmaps are assigned
        /// and ImageSource is rebuilt.
        /// </summary>
        protected virtual void OnImageDownloaded()
        {
        }

        /// <summary>
        /// Runs on the background task; the caller goes on only if the returned path names an
        /// existing file.
        /// </summary>
        protected virtual string DownloadImage(string source)
        {
            return OwnerDocument!.DownloadImage(source);
        }

        /// <summary>
        /// The base returns the bitmap unchanged, null included; overrides can substitute another
        /// bitmap before it becomes OriginalBitmap.
        /// </summary>
        protected virtual Bitmap? GetHightQualityBitmap(Bitmap? bitmap)
        {
            return bitmap!;
        }

        public string ImageBase64String
        {
            get => Model.Base64String;
            set
            {
                // Null is stored as an empty string, so setting null while the model already holds
                // an empty string raises no notification.
                string normalized = value ?? string.Empty;
                if (Model.Base64String != normalized)
                {
                    Model.Base64String = normalized;
                    OnPropertyChanged(nameof(ImageBase64String));
                }
            }
        }

        public string? SVGContent
        {
            get => _svgContent;
            set
            {
                if (_svgContent != value)
                {
                    _svgContent = value;
                    OnPropertyChanged(nameof(SVGContent));
                }
            }
        }
        public bool IsSvg
        {
            get => _isSvg;
            set
            {
                if (_isSvg != value)
                {
                    _isSvg = value;
                    OnPropertyChanged(nameof(IsSvg));
                }
            }
        }

        public Bitmap? OriginalBitmap
        {
            get => _originalBitmap;
            set
            {
                if (_originalBitmap != value)
                {
                    _originalBitmap = value;
                    OnPropertyChanged(nameof(OriginalBitmap));
                }
            }
        }

        private void OnSourceChanged(string newSource)
        {
            // Source already holds newSource here because the setter assigns the model first; the
            // extension test is case-insensitive through ToLower.
            if (!string.IsNullOrWhiteSpace(Source) && Source.ToLower().EndsWith(".svg"))
            {
                this.ImageBase64String = ImageUtil.ImageToBase64(newSource);
                // The SVG branch leaves the bitmaps and ImageSource as they were.
                SVGContent = File.ReadAllText(newSource);
                IsSvg = true;
            }
            else
            {
                IsSvg = false;
                this.ImageBase64String = ImageUtil.ImageToBase64(newSource);
                OriginalBitmap = ImageUtil.GetBitmap(newSource);
                _orignalImage = ImageUtil.GetImageSource(this.Model.Source);
                _syncElementSizeOnImageSourceChange = true;
                // The flag is cleared in finally so later ImageSource changes do not resize the
                // element again.
                try
                {
                    UpdataImageToMode();
                }
                finally
                {
                    _syncElementSizeOnImageSourceChange = false;
                }
            }
        }

        public string Source
        {
            get =>
                this.Model.Source;
            set
            {
                // Order matters: the model is updated, the image reloaded, and only then are
                // Source and ImageSource announced.
                if (this.Model.Source != value)
                {
                    this.Model.Source = value;
                    OnSourceChanged(value);
                    OnPropertyChanged(nameof(Source));
                    OnPropertyChanged(nameof(ImageSource));
                }
            }
        }

        public int Threshold
        {
            get =>
                this.Model.Threshold;
            set
            {
                if (this.Model.Threshold != value)
                {
                    this.Model.Threshold = value;
                    OnPropertyChanged(nameof(Threshold));
                    // Queued regardless of ImageType; in Default mode the rebuild just reassigns
                    // the unconverted bitmap.
                    StartUpdateImage();
                }
            }
        }

        public List<ImageType> ImageTypes
        {
            get
            {
                return _imageTypes;
            }
        }
        public ImageType ImageType
        {
            get =>
                this.Model.ImageType;
            set
            {
                if (this.Model.ImageType != value)
                {
                    this.Model.ImageType = value;
                    // Rebuilds synchronously, before ImageType and ImageSource are announced.
                    UpdataImageToMode();
                    OnPropertyChanged(nameof(ImageType));
                    OnPropertyChanged(nameof(ImageSource));
                }
            }
        }

        /// <summary>
        /// SVG images are never converted. A call made while the loop is running only raises the
        /// counter, and the loop repeats while the counter is above zero, so a burst of size or
        /// threshold changes takes as few passes as the loop needs instead of one rebuild per
        /// change.
        /// </summary>
        private void StartUpdateImage()
        {
            if (IsSvg)
            {
                return;
            }
            _updateFlag++;
            if (_isUpdateTing)
            {
                return;
            }
            _isUpdateTing = true;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    while (_updateFlag > 0)
                    {
                        // The counter is cleared before the rebuild is handed over, so a request
                        // arriving during that rebuild leaves it above zero and triggers another
                        // pass.
                        _updateFlag = 0;
                        Util.UIAction.Run(() =>
                        {
                            UpdataImageToMode();
                        });
                    }
                }
                catch (System.Exception ex)
                {
                    Util.Log.Error($"Error: {ex}");
                }
                // Reached after an exception as well, so a failed pass does not block later
                // requests.
                _isUpdateTing = false;
            });

        }

        public void AntiWhite()
        {
        }

        /// <summary>
        /// The side is a share of the document's shorter side: half, or 0.9 when the document is
        /// more than twice as wide as tall. Examples: a 200x100 document gives 50, a 300x100 one
        /// gives 90, and a portrait one uses half its width. The 5-unit minimum applies only
        /// without an image; with one, the width is recomputed and the height follows the image's
        /// aspect, so a 400x200 image in a 200x100 document gives 50x25.
        /// </summary>
        public override Size GetDefaultSize()
        {
            double baseReference;
            baseReference = 0.5;
            double minSide = OwnerDocument!.Width;
            if (OwnerDocument.Height < OwnerDocument.Width)
            {
                minSide = OwnerDocument.Height;
                if (OwnerDocument.Width > OwnerDocument.Height * 2)
                {
                    baseReference = 0.9;
                }
            }
            var width = minSide * baseReference;
            if (width < 5d)
            {
                width = 5d;
            }
            var height = width;
            if (ImageSource != null)
            {
                var whScale = ImageSource.Size.Height * 1d / ImageSource.Size.Width;
                width = minSide * baseReference;
                height = width * whScale;
            }
            return new Size(width, height);
        }

        public Bitmap? ImageSource
        {
            get => _imageSource;
            protected set
            {
                if (_imageSource != value)
                {
                    Bitmap? oldBitmap = _imageSource;
                    // The element takes the image's size when a new source was chosen or when it
                    // has no width or height yet; a 400x300 bitmap then gives Width 40 and Height
                    // 30.
                    bool shouldInitializeElementSize = _syncElementSizeOnImageSourceChange || Width == 0 || Height == 0;
                    _imageSource = value;
                    if (shouldInitializeElementSize && _imageSource != null)
                    {
                        Width = _imageSource.Size.Width / 10d;
                        Height = _imageSource.Size.Height / 10d;
                        OnPropertyChanged(nameof(Width));
                        OnPropertyChanged(nameof(Height));
                    }
                    OnPropertyChanged(nameof(ImageSource));
                    // The old bitmap is released only after the new one is announced, so bindings
                    // have already moved off it.
                    DisposeGeneratedBitmap(oldBitmap);
                }
            }
        }

        /// <summary>
        /// Releases only bitmaps produced by UpdataImageToMode: null, either loaded original and
        /// the currently shown bitmap are skipped, and a failed Dispose is logged.
        /// </summary>
        private void DisposeGeneratedBitmap(Bitmap? bitmap)
        {
            if (bitmap == null)
            {
                return;
            }
            if (ReferenceEquals(bitmap, _orignalImage) || ReferenceEquals(bitmap, _originalBitmap))
            {
                return;
            }
            if (ReferenceEquals(bitmap, _imageSource))
            {
                return;
            }
            try
            {
                bitmap.Dispose();
            }
            catch (System.Exception ex)
            {
                Util.Log.Error($"Error disposing image bitmap: {ex}");
            }
        }
        public TopLevel? TopLevel { get; set; }

        /// <summary>
        /// Does nothing unless TopLevel has been set; a chosen file is assigned to Source, which
        /// reloads the image through OnSourceChanged.
        /// </summary>
        private async Task OpenFileAsync(Window window)
        {
            TopLevel? topLevel = TopLevel;
            if (topLevel != null)
            {
                // Start async operation to open the dialog.
                // 支持的图像格式：PNG, BMP, JPEG, TIFF, PCX, TGA, WMF, SVG
                var file = await FileDialogService.OpenSingleFileAsync(topLevel,
                    "选择图像文件",
                    new (string, string[])[]
                    {
                        ("图像文件", new[] { "*.png", "*.bmp", "*.jpeg", "*.jpg", "*.tiff", "*.tif", "*.pcx", "*.tga", "*.wmf", "*.svg" }),
                        ("所有文件", new[] { "*" })
                    });

                if (file is not null)
                {
                    Source = file.Path.LocalPath;
                }
            }
        }
        /// <summary>
        /// In BlackWhite mode the target is four times the element's pixel size, or the original
        /// size when both are zero, and the original is shrunk only when that target has fewer
        /// pixels. Example: a 100x50 pixel element targets 400x200, i.e. 80,000 pixels, so a
        /// 1000x800 original (800,000) is resized first. Every intermediate bitmap is disposed once
        /// replaced. Default mode shows an inverted copy of the original or the original itself. On
        /// an exception ImageSource keeps its previous value.
        /// </summary>
        private void UpdataImageToMode()
        {
            try
            {
                if (_originalBitmap == null)
                {
                    ImageSource = null;
                    return;
                }
                if (this.Model.ImageType == ImageType.BlackWhite)
                {
                    double sourceToW = Util.PixelUtil.ConvertToPixel(this.Width) * 4;
                    double sourceToH = Util.PixelUtil.ConvertToPixel(this.Height) * 4;
                    if (sourceToW == 0 && sourceToH == 0)
                    {
                        sourceToW = _originalBitmap.Size.Width;
                        sourceToH = _originalBitmap.Size.Height;
                    }
                    var newPixelCount = sourceToW * sourceToH;
                    var oldPixelCount = _originalBitmap.Size.Width * _originalBitmap.Size.Height;
                    Bitmap? resizedBitmap = null;
                    Bitmap? sourceBitmap = _originalBitmap;
                    if (newPixelCount < oldPixelCount)
                    {
                        resizedBitmap = ImageUtil.Resize(_originalBitmap, (int)sourceToW, (int)sourceToH);
                        sourceBitmap = resizedBitmap;
                    }
                    Bitmap wblBitmap = ImageUtil.GetWhiteBlackBitmap(sourceBitmap, Threshold);
                    if (resizedBitmap != null)
                    {
                        resizedBitmap.Dispose();
                        resizedBitmap = null;
                    }
                    if (IsInverseColors)
                    {
                        Bitmap reWBl = ImageUtil.GetInverseColorsBitmap(wblBitmap);
                        if (wblBitmap != null)
                        {
                            wblBitmap.Dispose();
                        }
                        wblBitmap = reWBl;
                    }
                    this.ImageSource = wblBitmap;
                }
                else
                {
                    if (IsInverseColors)
                    {
                        Bitmap reWBl = ImageUtil.GetInverseColorsBitmap(this._originalBitmap);
                        this.ImageSource = reWBl;
                    }
                    else
                    {
                        this.ImageSource = this._orignalImage;
                    }
                }
            }
            catch (Exception ex)
            {
                Util.Log.Error($"Error:{ex}");
            }
        }

        public bool IsInverseColors
        {
            get =>
                    this.Model.IsInverseColors;
            set
            {
                if (this.Model.IsInverseColors != value)
                {
                    this.Model.IsInverseColors = value;
                    OnPropertyChanged(nameof(IsInverseColors));
                    // Turning inversion on forces BlackWhite mode on the model; turning it off
                    // leaves the mode unchanged.
                    if (this.Model.IsInverseColors)
                    {
                        this.Model.ImageType = ImageType.BlackWhite;
                        OnPropertyChanged(nameof(ImageType));
                    }
                    UpdataImageToMode();
                }
            }
        }

        public override Dictionary<string, object?> GetCurrentValues()
        {
            // Adds the image-specific values on top of the base ones; without a Model only the
            // base values are returned.
            var result = base.GetCurrentValues();
            if (this.Model == null)
            {
                return result;
            }
            result["Source"] = this.Source;
            result["ImageType"] = this.ImageType;
            result["Threshold"] = this.Threshold;
            result["IsInverseColors"] = this.IsInverseColors;
            return result;
        }

        public override void Dispose()
        {
            base.Dispose();

            // _imageSource is cleared first so the current-source check in DisposeGeneratedBitmap
            // does not skip it; a shared original is released by the steps below.
            var image = _imageSource;
            _imageSource = null;
            DisposeGeneratedBitmap(image);
            // When the two originals are one instance it is disposed only once, through
            // _originalBitmap; errors are ignored.
            if (_orignalImage != null && !ReferenceEquals(_orignalImage, _originalBitmap))
            {
                try { _orignalImage.Dispose(); } catch { }
            }
            _orignalImage = null;
            if (_originalBitmap != null)
            {
                try { _originalBitmap.Dispose(); } catch { }
                _originalBitmap = null;
            }
        }

        public override bool CanFlip => true;
        private static List<SizeType> _sizeTypes = new List<SizeType> { SizeType.Any, SizeType.Uniform, SizeType.Square };

        public List<SizeType> SizeTypes
        {
            get
            {
                return _sizeTypes;
            }
        }

        /// <summary>
        /// Derived from IsLockAspectRatio: Uniform when locked, otherwise Any; Square is offered in
        /// SizeTypes but never returned here.
        /// </summary>
        public override SizeType SizeType
        {
            get
            {
                if (IsLockAspectRatio)
                {
                    return SizeType.Uniform;
                }
                else
                {
                    return SizeType.Any;
                }
            }
        }

        private static List<bool> _isLockAspectRatios = new List<bool> { false, true };
        public List<bool> IsLockAspectRatios
        {
            get
            {
                return _isLockAspectRatios;
            }
        }
        public bool IsLockAspectRatio
        {
            get => this.Model.LockAspectRatio;
            set
            {
                if (this.Model.LockAspectRatio != value)
                {
                    this.Model.LockAspectRatio = value;
                    OnPropertyChanged(nameof(IsLockAspectRatio));
                    // SizeType is announced too because its value is derived from this flag.
                    OnPropertyChanged(nameof(SizeType));
                }
            }
        }

        public override bool IsLockAspectRatioPropertyEnabled => true;
    }
}
