/*
 * Wraps an ImageElement as a bindable view-model, where most properties read and write straight
 * through to the model and raise change notifications, often in both a string-name form and a
 * lambda form. On construction, Initialize loads the picture from the model's Base64 text, from a
 * local file, or from a download run on a background task. SVG sources are flagged with IsSvg and
 * kept as text in SVGContent instead of a Bitmap. Changes to Source, ImageType, IsInverseColors
 * and Threshold reach UpdataImageToMode, and so do Width or Height in interference-point mode;
 * some call it directly and others go through StartUpdateImage's coalescing background loop.
 * Dispose releases the held bitmap and the stream behind the original image, and the finalizer
 * calls it too.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using Utils;
using Norlenex.Documents.Elements;
using Norlenex.Documents.Elements.Image;
using Utils.MVVM;

namespace Norlenex.Documents.ViewModels
{
    /// <summary>
    /// Represents an image element of a document.
    /// </summary>
    public partial class ImageViewModel : DocumentElementViewModel
    {
        #region Fields

        /// <summary>
        /// Image source for the original picture, kept so Dispose can close the stream behind it
        /// when it is a BitmapImage.
        /// </summary>
        private ImageSource _orignalImage;
        private ImageElement _model;
        private string _modeGrid;
        private string _svgContent;
        private bool _isSvg = false;
        protected Bitmap _originalBitmap;
        /// <summary>
        /// Counts update requests since the background loop in StartUpdateImage last reset it. For
        /// example, three Threshold changes during one pass leave it at 3, which leads to one
        /// further pass, not three.
        /// </summary>
        private int _updateFlag = 0;
        /// <summary>
        /// True while StartUpdateImage's task is running, so further requests only bump _updateFlag
        /// instead of starting another task.
        /// </summary>
        private bool _isUpdateTing = false;

        private List<ImageType> _imageTypes = new List<ImageType>() { ImageType.Threshold, ImageType.InterferencePoint };

        #endregion

        #region Constructor

        public ImageViewModel(ImageElement element, DocumentViewModel parent) : base(element, parent)
        {
            // Assigned before Initialize because Initialize and every property it touches read
            // through Model.
            Model = element;

            Initialize();
            // Runs after Initialize, so an ImageType forced there is already on the model when the
            // values are saved.
            SaveCurrentValues();

            // Subscribed last, so the property changes raised during Initialize never reach
            // StartUpdateImage.
            PropertyChanged += ImageViewModel_PropertyChanged;
        }

        ~ImageViewModel()
        {
            Dispose();
        }

        private void ImageViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A Width or Height change starts a refresh only in interference-point mode; in other
            // modes it leads to no update here.
            if (this.ImageType == ImageType.InterferencePoint)
            {
                if (e.PropertyName == "Width" || e.PropertyName == "Height")
                {
                    StartUpdateImage();
                }
            }
        }

        #endregion

        #region Properties


        public ImageElement Model
        {
            get { return _model; }
            private set
            {
                if (Equals(_model, value))
                    return;

                _model = value;

                // Every property that reads through Model is notified, since all of their values
                // change with the new model.
                OnPropertyChanged(nameof(ImageBase64String));
                OnPropertyChanged(nameof(Source));

                OnPropertyChanged(nameof(FileCommand));

                OnPropertyChanged(nameof(Threshold));
                OnPropertyChanged(nameof(ImageType));
                
                OnPropertyChanged(nameof(IsInverseColors));
                OnPropertyChanged(nameof(IsLockAspectRatio));
                OnPropertyChanged(nameof(SizeType));

                OnPropertyChanged(nameof(Model));
            }
        }

        public string modeGrid
        {
            get { return _modeGrid; }
            set
            {
                // Ordinal comparison, so only an exact text change raises a notification.
                if (string.Equals(_modeGrid, value, StringComparison.Ordinal))
                    return;

                _modeGrid = value;
                OnPropertyChanged(nameof(modeGrid));
            }
        }


        #endregion

        #region Method

        protected virtual void Initialize()
        {
            // For tube-series judge documents the type is written to the model directly, bypassing
            // the ImageType setter, so this line neither notifies nor calls UpdataImageToMode.
            if (Parent.GetIsTubeSeriersJudge())
            {
                Model.ImageType = ImageType.InterferencePoint;
                modeGrid = "Hidden";
            }

            // SVG is detected by extension after ToLower, so "logo.SVG" also counts. This branch
            // returns early, so no Bitmap is built and UpdataImageToMode is not called.
            if (!string.IsNullOrWhiteSpace(Source) && Source.ToLower().EndsWith(".svg"))
            {
                // Stored Base64 wins over the file; its bytes are turned into text with
                // Encoding.Default.
                if (!string.IsNullOrWhiteSpace(Model.Base64String))
                {
                    byte[] bytes = Convert.FromBase64String(Model.Base64String);
                    this.SVGContent = System.Text.Encoding.Default.GetString(bytes);
                    IsSvg = true;
                }
                else if (File.Exists(Source))
                {
                    // The file is read once, and the same bytes become both the Base64 stored on
                    // the model and the SVG text.
                    var bytes = File.ReadAllBytes(Source);
                    ImageBase64String = Convert.ToBase64String(bytes);
                    this.SVGContent = System.Text.Encoding.Default.GetString(bytes);
                    IsSvg = true;
                }
                // If there is neither Base64 nor an existing file, nothing is loaded and IsSvg
                // keeps its current value.
                return;
            }

            IsSvg = false;

            // For non-SVG images, Base64 on the model takes precedence over Source, so a saved
            // document reloads without needing the file.
            if(!string.IsNullOrWhiteSpace(Model.Base64String))
            {
                OriginalBitmap = GetHightQualityBitmap(Model.Base64String.Base64ToBitmap());
                _orignalImage = Model.Base64String.ToImageSource();
            }
            else if (!string.IsNullOrWhiteSpace(Model.Source))
            {
                // A local file yields the bitmap, the image source and a Base64 copy, and that
                // copy is written back to the model.
                if (File.Exists(Model.Source))
                {
                    OriginalBitmap = GetHightQualityBitmap(Model.Source.GetBitmap());
                    _orignalImage = Model.Source.GetImageSource();
                    ImageBase64String = Model.Source.ImageToBase64();
                }
                else
                {
                    // Otherwise Source goes to DownloadImage off the UI thread, and the results
                    // are applied through UIAction.Run. If the returned path does not exist,
                    // nothing further happens.
                    Task.Factory.StartNew(() =>
                    {
                        var filePath = DownloadImage(Model.Source);

                        if(File.Exists(filePath))
                        {
                            UIAction.Run(() =>
                            {
                                OriginalBitmap = GetHightQualityBitmap(filePath.GetBitmap());
                                _orignalImage = filePath.GetImageSource();
                                ImageBase64String = filePath.ImageToBase64();

                                // The call to UpdataImageToMode at the end of Initialize has
                                // already run by now, before the downloaded bitmap existed, so it
                                // runs again here; the hook is for any other work that needs it.
                                UpdataImageToMode();
                                OnImageDownloaded();
                            });
                        }

                    });
                }
            }

            // Runs in every non-SVG case, including when the bitmap is still being downloaded.
            UpdataImageToMode();
        }

        /// <summary>
        /// Empty by default; called on the UI thread after a downloaded image has been applied.
        /// </summary>
        protected virtual void OnImageDownloaded()
        {
        }

        /// <summary>
        /// Delegates to OwnerDocument.DownloadImage; Initialize checks the returned path with
        /// File.Exists before using it.
        /// </summary>
        protected virtual string DownloadImage(string source)
        {
            return OwnerDocument.DownloadImage(source);
        }

        /// <summary>
        /// Returns its input unchanged; each bitmap loaded by Initialize passes through it, so a
        /// derived class can substitute its own.
        /// </summary>
        protected virtual Bitmap GetHightQualityBitmap(Bitmap bitmap)
        {
            return bitmap;
        }

        #endregion

        #region MyRegion
        public string ImageBase64String
        {
            get { return Model.Base64String; }
            set
            {
                // An unchanged value still raises a notification, whereas SVGContent and IsSvg
                // return silently.
                if (Model.Base64String == value)
                {
                    OnPropertyChanged(nameof(ImageBase64String));
                    return;
                }

                Model.Base64String = value;

                OnPropertyChanged(() => ImageBase64String);
                OnPropertyChanged(nameof(ImageBase64String));
            }
        }

        public string SVGContent
        {
            get { return _svgContent; }
            set
            {
                if (_svgContent == value)
                    return;

                _svgContent = value;
                OnPropertyChanged(nameof(SVGContent));
                OnPropertyChanged(() => SVGContent);
            }
        }

        public bool IsSvg
        {
            get { return _isSvg; }
            set
            {
                if (_isSvg == value)
                    return;

                _isSvg = value;
                OnPropertyChanged(nameof(IsSvg));
                OnPropertyChanged(() => IsSvg);
            }
        }

        public Bitmap OriginalBitmap
        {
            get { return _originalBitmap; }
            set
            {
                // Reference comparison, so a different Bitmap instance always replaces the field
                // and notifies.
                if (ReferenceEquals(_originalBitmap, value))
                {
                    return;
                }

                _originalBitmap = value;
                OnPropertyChanged(nameof(OriginalBitmap));
                OnPropertyChanged(() => OriginalBitmap);
            }
        }

        /// <summary>
        /// The Source setter has already stored newSource on the model, so the Source check here
        /// sees the new path. Unlike Initialize, newSource is read as a local file and there is no
        /// download branch.
        /// </summary>
        private void OnSourceChanged(string newSource)
        {
            if (!string.IsNullOrWhiteSpace(Source) && Source.ToLower().EndsWith(".svg"))
            {
                this.ImageBase64String = newSource.ImageToBase64();
                this.SVGContent = File.ReadAllText(newSource);
                IsSvg = true;
            }
            else
            {
                IsSvg = false;

                this.ImageBase64String = newSource.ImageToBase64();
                OriginalBitmap = newSource.GetBitmap();
                _orignalImage = Model.Source.GetImageSource();

                UpdataImageToMode();
            }
        }
#endregion



        public string Source
        {
            get { return Model.Source; }
            set
            {
                // An unchanged value still refreshes FileCommand and Source bindings.
                if (Model.Source == value)
                {
                    OnPropertyChanged(nameof(FileCommand));
                    OnPropertyChanged(nameof(Source));
                    return;
                }

                // Written to the model before OnSourceChanged because its SVG check reads Source.
                Model.Source = value;
                OnSourceChanged(value);

                OnPropertyChanged(() => Source);
                OnPropertyChanged(() => ImageSource);

                OnPropertyChanged(nameof(FileCommand));
                OnPropertyChanged(nameof(Source));
            }
        }


        public int Threshold
        {
            get { return Model.Threshold; }
            set
            {
                if (Model.Threshold == value)
                {
                    OnPropertyChanged(nameof(Threshold));
                    return;
                }

                Model.Threshold = value;

                OnPropertyChanged(() => Threshold);

                // Goes through the coalescing background refresh, whereas ImageType and
                // IsInverseColors call UpdataImageToMode synchronously.
                StartUpdateImage();

                OnPropertyChanged(nameof(Threshold));
            }
        }

        public List<ImageType> ImageTypes
        {
            get { return _imageTypes; }
        }

        public ImageType ImageType
        {
            get { return Model.ImageType; }
            set
            {
                if (Model.ImageType == value)
                {
                    OnPropertyChanged(nameof(ImageType));
                    return;
                }

                Model.ImageType = value;
                // Runs on the setter's thread before the notifications are raised.
                UpdataImageToMode();

                OnPropertyChanged(() => ImageType);
                OnPropertyChanged(() => ImageSource);

                OnPropertyChanged(nameof(ImageType));
            }
        }

        /// <summary>
        /// SVG images are skipped. The counter is bumped before the running check, so a request
        /// made during a pass is seen at the loop's next test.
        /// </summary>
        private void StartUpdateImage()
        {
            if (IsSvg)
                return;

            _updateFlag++;

            if (_isUpdateTing) return;

            _isUpdateTing = true;

            Task.Factory.StartNew(() =>
            {
                try
                {
                    while (_updateFlag > 0)
                    {
                        // Reset before the call, so requests arriving during it trigger another
                        // pass.
                        _updateFlag = 0;
                        UpdataImageToMode();
                    }
                }
                catch(Exception ex)
                {
                    // An exception is logged and ends the loop; the flag below is still cleared,
                    // so the next request starts a new task.
                    LogUtil.Log(ex, "");
                }

                _isUpdateTing = false;
            });
        }

        public void AntiWhite()
        {
        }

        public override System.Windows.Size GetDefaultSize()
        {
            // Uses the shorter document side, at a rate of 0.9 when the document is more than
            // twice as wide as tall. For example, 300x100 gives widthValue 100 and rate 0.9, so
            // width 90; 200x100 gives 0.5, so width 50; a 100x200 document also gives width 50.
            var wRate = 0.5;

            double widthValue = OwnerDocument.Width;

            if (OwnerDocument.Height < OwnerDocument.Width)
            {
                widthValue = OwnerDocument.Height;

                if (OwnerDocument.Width > OwnerDocument.Height * 2)
                {
                    wRate = 0.9;
                }
            }

            double width = widthValue * wRate;
            if (width < 5) width = 5;

            double height = width;

            // With an image, the width is recomputed without the minimum of 5, and the height
            // follows the image's aspect ratio. For example, a 400x200 image at width 50 gives
            // height 25.
            if (ImageSource != null)
            {
                double rate = ImageSource.Height * 1.0 / ImageSource.Width;

                width = widthValue * wRate;
                height = width * rate;
            }

            return new System.Windows.Size(width, height);
        }

        public ImageSource ImageSource
        {
            get { return _imageSource; }
            protected set
            {
                if (ReferenceEquals(_imageSource, value))
                {
                    return;
                }

                _imageSource = value;
                OnPropertyChanged(nameof(ImageSource));
                OnPropertyChanged(() => ImageSource);
            }
        }

        private static List<SizeType> _sizeTypes = new List<SizeType>() { SizeType.NotInvariable, SizeType.LockAspectRatio, SizeType.InvariableSize };
        private ImageSource _imageSource;

        public ICommand FileCommand
        {
            get
            {
                // Each read creates a new RelayCommand bound to OpenFile.
                return new RelayCommand(OpenFile);
            }
        }

        public void OpenFile()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "File|*.png;*.bmp;*.jpeg;*.tiff;*.tif;*.jpg;*.pcx;*.tga;*.wmf;*.svg";
            dialog.Multiselect = false;

            if (!string.IsNullOrWhiteSpace(Source))
            {
                // Opens in the folder of the current Source; GetFullPath resolves a relative path
                // against the process's current directory.
                dialog.InitialDirectory = Path.GetDirectoryName(Path.GetFullPath(Source));
            }

            // When the user confirms, assigning Source loads the chosen file through the Source
            // setter.
            if (dialog.ShowDialog().Value)
            {
                Source = dialog.FileName;
            }
        }

        public bool IsInverseColors
        {
            get { return Model.IsInverseColors; }
            set
            {
                if (Model.IsInverseColors == value)
                {
                    OnPropertyChanged(nameof(IsInverseColors));
                    return;
                }

                Model.IsInverseColors = value;

                OnPropertyChanged(() => IsInverseColors);

                // Turning inversion on also forces InterferencePoint on the model; turning it off
                // leaves ImageType as it is.
                if (Model.IsInverseColors)
                {
                    Model.ImageType = ImageType.InterferencePoint;
                    OnPropertyChanged(() => ImageType);
                }

                UpdataImageToMode();

                OnPropertyChanged(nameof(IsInverseColors));
            }
        }

        /// <summary>
        /// Adds the four image keys to the base values; with no model, only the base values are
        /// returned.
        /// </summary>
        public override Dictionary<string, object> GetCurrentValues()
        {
            var v = base.GetCurrentValues();

            if (Model == null)
                return v;

            v["Source"] = Source;
            v["ImageType"] = ImageType;
            v["Threshold"] = Threshold;
            v["IsInverseColors"] = IsInverseColors;

            return v;
        }

        /// <summary>
        /// Runs the base cleanup first, then disposes the bitmap and closes any BitmapImage stream.
        /// _imageSource is cleared without a notification.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (_originalBitmap != null)
            {
                _originalBitmap.Dispose();
                _originalBitmap = null;
            }

            if (_orignalImage is System.Windows.Media.Imaging.BitmapImage)
            {
                var stream = (_orignalImage as System.Windows.Media.Imaging.BitmapImage).StreamSource;

                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                }
            }

            _imageSource = null;
        }

        public override bool CanFlip
        {
            get
            {
                return true;
            }

        }

        public List<SizeType> SizeTypes 
        { 
            get { return _sizeTypes; } 
        }

        /// <summary>
        /// Derived only from IsLockAspectRatio, so InvariableSize, although listed in SizeTypes, is
        /// never returned.
        /// </summary>
        public override SizeType SizeType
        {
            get
            {
                if (IsLockAspectRatio)
                {
                    return SizeType.LockAspectRatio;
                }

                return SizeType.NotInvariable;
            }
        }

        /// <summary>
        /// The two choices exposed for binding a lock-aspect-ratio picker.
        /// </summary>
        private static List<bool> _isLockAspectRatios = new List<bool>() { false , true};
        
        public List<bool> IsLockAspectRatios 
        {
            get { return _isLockAspectRatios; }
        }

        public bool IsLockAspectRatio
        {
            get { return Model.LockAspectRatio; }
            set
            {
                if (Model.LockAspectRatio == value)
                {
                    OnPropertyChanged(nameof(SizeType));
                    OnPropertyChanged(nameof(IsLockAspectRatio));
                    return;
                }

                Model.LockAspectRatio = value;

                OnPropertyChanged(() => IsLockAspectRatio);
                // SizeType is notified together with IsLockAspectRatio because its value is
                // derived from it.
                OnPropertyChanged(() => SizeType);

                OnPropertyChanged(nameof(SizeType));
                OnPropertyChanged(nameof(IsLockAspectRatio));
            }
        }

        public override bool IsLockAspectRatioPropertyEnabled
        {
            get
            {
                return true;
            }
        }
    }
}
