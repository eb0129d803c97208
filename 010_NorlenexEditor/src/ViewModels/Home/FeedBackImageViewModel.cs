/*
 * Represents one image attached to a feedback form. Upload shrinks the local file to fit the size
 * limits, saves it as a temporary JPEG, sends it to the server and stores the returned URL suffix.
 * Setting that suffix clears the cached bitmap. The Image getter then loads the bitmap again by
 * downloading the suffix through CloudImage and raises Image once the bitmap is ready.
 * DeleteCommand raises the Delete event so the owning list can remove this item.
 */
using Avalonia.Media.Imaging;
using SixLabors.ImageSharp;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using norlenex.util;
using System;
using System.CodeDom.Compiler;
using System.Windows.Input;
using norlenex.Editor.Controls;
using norlenex.Util;

namespace norlenex.Editor.ViewModels.Home
{
    public partial class FeedBackImageViewModel : ObservableObject
    {
        private string _imageLocalPath;
        private string _imageUrlSuffix;
        private Bitmap _image;

        public FeedBackImageViewModel() { }

        public int MaxImageWidth { get { return HomeSettings.MaxFeedBackImageWidth; } }
        public int MaxImageHeight { get { return HomeSettings.MaxFeedBackImageHeight; } }
        public string ImageLocalPath
        {
            get { return _imageLocalPath; }
            set
            {
                if (_imageLocalPath == value) return;
                _imageLocalPath = value;
                OnPropertyChanged(nameof(ImageLocalPath));
            }
        }
        public string ImageUrlSuffix
        {
            get { return _imageUrlSuffix; }
            set
            {
                if (_imageUrlSuffix == value) return;
                _imageUrlSuffix = value;
                OnPropertyChanged(nameof(ImageUrlSuffix));

                // Drops the cached bitmap so the next Image read loads it for the new suffix, and
                // tells bindings to read Image again.
                _image = null;
                OnPropertyChanged(nameof(Image));
            }
        }
        public Bitmap Image
        {
            get
            {
                // Lazy load: with no suffix there is nothing to fetch. Otherwise the download runs
                // in the delegate passed to UIAction.STAAsync, and the getter returns whatever
                // _image holds right now.
                if (_image == null)
                {
                    if (string.IsNullOrWhiteSpace(ImageUrlSuffix)) return null;

                    UIAction.STAAsync(() => {

                        Norlenex.Templates.CloudImage cimg = new Norlenex.Templates.CloudImage(ImageUrlSuffix, AppViewModel.Instance.GetCurrentUserId());
                        // Waits synchronously for the download inside the delegate, so LocalPath
                        // is checked only after the download has finished.
                        cimg.DownloadAsync().GetAwaiter().GetResult();
                        if (System.IO.File.Exists(cimg.LocalPath))
                        {
                            _image = ImageUtil.GetImageSource(cimg.LocalPath);
                            // Raised only when a bitmap was actually loaded, so bindings read
                            // Image again and get the cached value instead of starting another
                            // download.
                            if (_image != null) OnPropertyChanged(nameof(Image));
                        }
                    });
                }
                return _image;
            }
            // Unlike the other setters, this raises Image even when the same bitmap is assigned
            // again.
            set { _image = value; OnPropertyChanged(nameof(Image)); }
        }

        public event EventHandler Delete;
        /// <summary>
        /// Returns true only when the server answers with a non-blank file_url, which then becomes
        /// ImageUrlSuffix. A missing file returns false silently; a server failure or an exception
        /// shows a message box and returns false.
        /// </summary>
        public bool Upload()
        {
            Bitmap srcBitmap = null;
            Bitmap newBitmap = null;
            Bitmap cutBitmap = null;

            if (!System.IO.File.Exists(ImageLocalPath)) return false;

            try
            {
                srcBitmap = new Bitmap(ImageLocalPath);
                // Scales in two passes to keep the aspect ratio. For 3000x6000 with limits
                // 2000x2000, the width pass gives 2000x4000 and the height pass gives 1000x2000.
                // For 4000x1000 only the width pass applies and gives 2000x500.
                if (srcBitmap.Size.Width > MaxImageWidth || srcBitmap.Size.Height > MaxImageHeight)
                {
                    double width = srcBitmap.Size.Width;
                    double height = srcBitmap.Size.Height;
                    if (width > MaxImageWidth)
                    {
                        double ratio = MaxImageWidth / width;
                        width = MaxImageWidth;
                        height = height * ratio;
                    }
                    if (height > MaxImageHeight)
                    {
                        double rato = MaxImageHeight / height;
                        height = MaxImageHeight;
                        width = width * rato;
                    }
                    // The casts truncate, so a fractional size such as 666.67 becomes 666.
                    newBitmap = ImageUtil.Resize(srcBitmap, (int)width, (int)height);
                }
                else
                {
                    // No resize is needed, so newBitmap and srcBitmap refer to the same object.
                    newBitmap = srcBitmap;
                }

                // The rectangle starts at 0,0 and spans newBitmap's full pixel size, so CutBitmap
                // is asked for the whole image.
                var pixelRect = new Avalonia.PixelRect(0, 0, newBitmap.PixelSize.Width, newBitmap.PixelSize.Height);
                Rectangle cutSize = new Rectangle(pixelRect.X, pixelRect.Y, pixelRect.Width, pixelRect.Height);
                cutBitmap = ImageUtil.CutBitmap(newBitmap, cutSize);

                string tempDir = EnvironmentUtil.GetDocTempDir(true);
                if (!System.IO.Directory.Exists(tempDir)) System.IO.Directory.CreateDirectory(tempDir);
                // The GUID name keeps concurrent uploads from writing to the same temp file. The
                // value 90 is passed to Save along with the path.
                string cutPath = System.IO.Path.Combine(tempDir, Guid.NewGuid().ToString() + ".jpg");
                cutBitmap.Save(cutPath, 90);

                var uploadResp = Norlenex.WebApi.CommonApi.UploadFileNochange(cutPath);
                // The temporary JPEG is deleted once the upload call returns, whether or not it
                // succeeded.
                FileUtil.DeleteFile(cutPath);

                if (uploadResp.IsSuccess && !string.IsNullOrWhiteSpace(uploadResp.Data.file_url))
                {
                    // Goes through the property setter, so the cached bitmap is cleared and the
                    // next Image read loads the server copy.
                    ImageUrlSuffix = uploadResp.Data.file_url;
                    return true;
                }

                UIAction.Run(async () =>
                {
                    // The message text is looked up under the resource key "ErrorCode." followed
                    // by the enum name of the response code.
                    await CustomMessageBox.ShowAsync(ResourceUtil.GetString("ErrorCode." + ((Norlenex.WebApi.Model.ErrorCode)uploadResp.Code).ToString()), null, MsBox.Avalonia.Enums.ButtonEnum.Ok);
                });
            }
            catch (System.Exception ex)
            {
                Log.Error($"Error:{ex}");
                UIAction.Run(async () =>
                {
                    await CustomMessageBox.ShowAsync(ex.Message, null, MsBox.Avalonia.Enums.ButtonEnum.Ok);
                });
            }
            finally
            {
                if (srcBitmap != null) srcBitmap.Dispose();
                if (newBitmap != null) newBitmap.Dispose();
                if (cutBitmap != null) cutBitmap.Dispose();
            }

            return false;
        }

        /// <summary>
        /// Each read of this property builds a new RelayCommand.
        /// </summary>
        public ICommand DeleteCommand { get { return new RelayCommand(DeleteFunction); } }
        public void DeleteFunction()
        {
            try
            {
                // With no subscriber nothing happens; an exception thrown by a handler is logged
                // and not rethrown.
                if (Delete != null) Delete.Invoke(this, EventArgs.Empty);
            }
            catch (System.Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }
    }
}
