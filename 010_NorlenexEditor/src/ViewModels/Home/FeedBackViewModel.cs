/*
 * Holds the state of the feedback form: title, content, contact and a list of uploaded images.
 * CanSubmit and CanImageUpload are recomputed from text lengths, image counts and two busy flags,
 * and every setter that affects them raises PropertyChanged for them. UploadImage asks the file
 * dialog service for one picture, uploads it through a FeedBackImageViewModel and adds it to
 * Images only on success. Submit collects the images' URL suffixes and sends the form through
 * ApiAsyncInvoker, then raises SubmitSuccess or SubmitError. The view model subscribes itself to
 * SubmitError to show the error message.
 */
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using norlenex.Editor.Controls;
using norlenex.Editor.Services;
using norlenex.Editor.ViewModels.Users;
using Norlenex.WebApi;
using Norlenex.WebApi.Model;
using norlenex.Util;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace norlenex.Editor.ViewModels.Home
{
    public partial class FeedBackViewModel : ObservableObject
    {
        private readonly IFileDialogService _dialogService;
        private string _title;
        private string _content;
        private string _contact;
        private ObservableCollection<FeedBackImageViewModel> _images;
        private bool _isImageUploading;
        private bool _isSubmitting;

        /// <summary>
        /// Initialize runs before _dialogService is assigned; only UploadImage uses the service.
        /// </summary>
        public FeedBackViewModel(IFileDialogService dialogService)
        {
            this.Initialize();
            _dialogService = dialogService;
        }

        public int MinTitleLength { get { return HomeSettings.MinFeedBackTitleLength; } }
        public int MaxTitleLength { get { return HomeSettings.MaxFeedBackTitleLength; } }
        public int MinContentLength { get { return HomeSettings.MinFeedBackContentLength; } }
        public int MaxContentLength { get { return HomeSettings.MaxFeedBackContentLength; } }
        public int MinContactLength { get { return HomeSettings.MinFeedBackContactLength; } }
        public int MaxContactLength { get { return HomeSettings.MaxFeedBackContactLength; } }
        public int MinImagesCount { get { return HomeSettings.MinFeedBackImagesCount; } }
        public int MaxImagesCount { get { return HomeSettings.MaxFeedBackImagesCount; } }
        /// <summary>
        /// Title, Content and Contact each raise CanSubmit as well, because their lengths decide
        /// it.
        /// </summary>
        public string Title { get { return _title; } set { if (_title == value) return; _title = value; OnPropertyChanged(nameof(Title)); OnPropertyChanged(nameof(CanSubmit)); } }
        public string Content { get { return _content; } set { if (_content == value) return; _content = value; OnPropertyChanged(nameof(Content)); OnPropertyChanged(nameof(CanSubmit)); } }
        public string Contact { get { return _contact; } set { if (_contact == value) return; _contact = value; OnPropertyChanged(nameof(Contact)); OnPropertyChanged(nameof(CanSubmit)); } }
        public ObservableCollection<FeedBackImageViewModel> Images
        {
            get
            {
                // Created on first read, so this getter never returns null.
                if (_images == null) _images = new ObservableCollection<FeedBackImageViewModel>();
                return _images;
            }
            set
            {
                if (_images == value) return;
                _images = value;
                OnPropertyChanged(nameof(Images));
                OnPropertyChanged(nameof(CanImageUpload));
                OnPropertyChanged(nameof(CanSubmit));
            }
        }
        /// <summary>
        /// Both busy flags feed CanImageUpload and CanSubmit, so bindings disable the commands
        /// while either flag is true.
        /// </summary>
        public bool IsImageUploading { get { return _isImageUploading; } set { if (_isImageUploading == value) return; _isImageUploading = value; OnPropertyChanged(nameof(IsImageUploading)); OnPropertyChanged(nameof(CanImageUpload)); OnPropertyChanged(nameof(CanSubmit)); } }
        public bool IsSubmitting { get { return _isSubmitting; } set { if (_isSubmitting == value) return; _isSubmitting = value; OnPropertyChanged(nameof(IsSubmitting)); OnPropertyChanged(nameof(CanImageUpload)); OnPropertyChanged(nameof(CanSubmit)); } }
        /// <summary>
        /// The count is read inside UIAction.Run. With MaxImagesCount 3, uploading stops being
        /// allowed once 3 images are listed, and also while an upload or a submit is running.
        /// </summary>
        public bool CanImageUpload
        {
            get
            {
                bool isImageCountOk = true;
                UIAction.Run(() => { isImageCountOk = Images.Count < MaxImagesCount; });
                if (!isImageCountOk) return false;
                if (IsImageUploading) return false;
                if (IsSubmitting) return false;
                return true;
            }
        }
        /// <summary>
        /// The null checks come first so the Length reads below cannot throw. For example, an empty
        /// Title (length 0 &lt; 1) or a 501-character Content blocks submission, and so does an
        /// image count outside 0..3.
        /// </summary>
        public bool CanSubmit
        {
            get
            {
                if (Title == null) return false;
                if (Content == null) return false;
                if (Contact == null) return false;

                if (Title.Length < MinTitleLength || Title.Length > MaxTitleLength) return false;
                if (Content.Length < MinContentLength || Content.Length > MaxContentLength) return false;
                if (Contact.Length < MinContactLength || Contact.Length > MaxContactLength) return false;
                bool isImageCountOk = true;
                UIAction.Run(() =>
                {
                    if (Images == null) isImageCountOk = false;
                    else if (Images.Count < MinImagesCount || Images.Count > MaxImagesCount) isImageCountOk = false;
                });
                if (!isImageCountOk) return false;
                if (IsImageUploading) return false;
                if (IsSubmitting) return false;

                return true;
            }
        }
        public UserViewModel User { get { return AppViewModel.Instance.User; } }
        /// <summary>
        /// Carries the failure reason as an ErrorCode. The constructor's Initialize attaches a
        /// handler that turns it into a message box.
        /// </summary>
        public event Action<object, ErrorCode> SubmitError;
        public event EventHandler SubmitSuccess;

        /// <summary>
        /// Each handler is removed before it is added, so it stays attached once even if Initialize
        /// runs again. Content is left null, so CanSubmit stays false until the user types some.
        /// </summary>
        private void Initialize()
        {
            try
            {
                Images.CollectionChanged -= Images_CollectionChanged;
                Images.CollectionChanged += Images_CollectionChanged;

                this.SubmitError -= FeedBackViewModel_SubmitError;
                this.SubmitError += FeedBackViewModel_SubmitError;

                Title = this.GetDefaultTitle();
                Contact = this.GetDefaultContact();
            }
            catch (System.Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// Adding or removing an image changes the count rules, so both derived flags are raised
        /// again.
        /// </summary>
        private void Images_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                OnPropertyChanged(nameof(CanImageUpload));
                OnPropertyChanged(nameof(CanSubmit));
            }
            catch (System.Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        private void FeedBackViewModel_SubmitError(object sender, ErrorCode arg)
        {
            try
            {
                UIAction.Run(async () =>
                {
                    // The message is looked up under the resource key "ErrorCode." followed by the
                    // code's string form.
                    await CustomMessageBox.ShowAsync(ResourceUtil.GetString("ErrorCode." + arg), null, MsBox.Avalonia.Enums.ButtonEnum.Ok);
                });
            }
            catch (System.Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// Builds "&lt;user name&gt; 反馈", pads it with '-' up to MinTitleLength and cuts it to
        /// MaxTitleLength. With the current limits of 1 and 100, a name such as "Ann" gives "Ann
        /// 反馈" unchanged. If anything throws, the fallback "反馈" is returned.
        /// </summary>
        public string GetDefaultTitle()
        {
            try
            {
                string title = string.Format("{0} 反馈", AppViewModel.Instance.GetCurrentUserName());
                while (title.Length < MinTitleLength) title += "-";
                if (title.Length > MaxTitleLength) title = title.Substring(0, MaxTitleLength);
                return title;
            }
            catch (System.Exception ex)
            {
                Log.Error($"Error:{ex}");
                return "反馈";
            }
        }

        /// <summary>
        /// Returns an empty string when there is no user, the user is not logged in, or the phone
        /// number is blank. An empty contact fails MinContactLength, so the user must fill it in
        /// before submitting.
        /// </summary>
        public string GetDefaultContact()
        {
            try
            {
                if (User == null) return string.Empty;
                if (!User.IsLogined || string.IsNullOrWhiteSpace(User.PhoneNumber)) return string.Empty;
                return User.PhoneNumber;
            }
            catch (System.Exception ex)
            {
                Log.Error($"Error:{ex}");
                return string.Empty;
            }
        }

        public string GetContentSuffix()
        {
            try
            {
                // Appended to the content only at submit time. Placeholder {3} is
                // GetProcessMemory() divided by 1024.0 and {4} is the constant 4; both are printed
                // with two decimals, so {4} shows as 4.00.
                string fmt = "\r\n\r\nSoft:{0} OS:{1} {2} SoftMem:{3:F2}GB/{4:F2}GB";
                return string.Format(fmt, AppViewModel.Instance.GetCurrentVersion(),
                    Environment.OSVersion.Version, Environment.Is64BitOperatingSystem ? 64 : 32,
                    EnvironmentUtil.GetProcessMemory() / 1024.0, 4);
            }
            catch (System.Exception ex)
            {
                Log.Error($"Error:{ex}");
                return string.Empty;
            }
        }

        /// <summary>
        /// Handler for each image's Delete event. A sender that is not a FeedBackImageViewModel is
        /// ignored; otherwise the item is removed through ObservableCollectionHelper.
        /// </summary>
        public void OnDeleteImaageItem(object sender, EventArgs e)
        {
            try
            {
                var model = sender as FeedBackImageViewModel;
                if (model == null) return;
                ObservableCollectionHelper.Do(Images, System.Collections.Specialized.NotifyCollectionChangedAction.Remove, model);
            }
            catch (System.Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// The toolkit's source generator exposes this method as UploadImageCommand.
        /// IsImageUploading is set here, and every exit path below clears it again.
        /// </summary>
        [RelayCommand]
        public async Task UploadImage()
        {
            try
            {
                if (!CanImageUpload) return;
                IsImageUploading = true;

                System.IO.FileInfo imgFile = null;

                try
                {
                    var resultList = await _dialogService.OpenFilesAsync("选择图片", false, new FilePickerFileType[]
                    {
                        new FilePickerFileType("图片文件") { Patterns = new[] { "*.png", "*.jpg", "*.jpeg" }, MimeTypes = new[] { "image/png", "image/jpeg" } }
                    });
                    // A cancelled dialog yields no entries, so FirstOrDefault returns null and the
                    // method ends without adding anything.
                    var firstFile = resultList.FirstOrDefault();
                    if (firstFile == null)
                    {
                        IsImageUploading = false;
                        return;
                    }
                    imgFile = new System.IO.FileInfo(firstFile.Path.LocalPath);
                    // A file that vanished after it was picked, or that has zero bytes, is skipped
                    // without a message.
                    if (!imgFile.Exists || imgFile.Length == 0L)
                    {
                        IsImageUploading = false;
                        return;
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error($"Error:{ex}");
                    UIAction.Run(async () =>
                    {
                        await CustomMessageBox.ShowAsync(ex.Message, null, MsBox.Avalonia.Enums.ButtonEnum.Ok);
                    });
                    IsImageUploading = false;
                    return;
                }

                // The upload itself runs in the delegate passed to UIAction.STAAsync.
                // IsImageUploading is cleared in that delegate's finally, so the flag stays set
                // until Upload returns.
                UIAction.STAAsync(() =>
                {
                    try
                    {
                        if (imgFile != null && imgFile.Exists)
                        {
                            FeedBackImageViewModel img = new FeedBackImageViewModel();
                            img.ImageLocalPath = imgFile.FullName;
                            // Removing the handler before adding it keeps it from being attached
                            // twice.
                            img.Delete -= this.OnDeleteImaageItem;
                            img.Delete += this.OnDeleteImaageItem;

                            // A failed upload discards the item, so Images only ever gains entries
                            // that have a server URL suffix.
                            if (img.Upload() && !string.IsNullOrWhiteSpace(img.ImageUrlSuffix))
                                ObservableCollectionHelper.Do(Images, System.Collections.Specialized.NotifyCollectionChangedAction.Add, img);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Log.Error($"Error:{ex}");
                    }
                    finally
                    {
                        IsImageUploading = false;
                    }
                });
            }
            catch (System.Exception ex)
            {
                Log.Error($"Error:{ex}");
                IsImageUploading = false;
            }
        }

        /// <summary>
        /// Each read of this property builds a new RelayCommand bound to Submit.
        /// </summary>
        public ICommand SubmitCommand { get { return new RelayCommand(Submit); } }
        public void Submit()
        {
            try
            {
                // CanSubmit includes IsSubmitting, so a second call while a request is pending
                // returns here.
                if (!this.CanSubmit) return;
                IsSubmitting = true;

                // Snapshot taken on the calling thread: at most MaxImagesCount suffixes, with
                // blank ones dropped.
                List<string> imageUrlSuffixs = Images.Take(MaxImagesCount).Where(m => !string.IsNullOrWhiteSpace(m.ImageUrlSuffix)).Select(m => m.ImageUrlSuffix).ToList();

                // The form fields are read when the invoker runs this delegate, and the
                // environment suffix is appended to the content at that point. The value 30000 is
                // the invoker's second argument; a timeout is handled by ActionTimeOut below.
                ApiAsyncInvoker<Response> invoker = new ApiAsyncInvoker<Response>(() =>
                {
                    IsSubmitting = true;
                    string title = this.Title;
                    string contentFriendly = this.Content + GetContentSuffix();
                    string contact = this.Contact;
                    return CommonApi.FeedBackUpload(title, contentFriendly, imageUrlSuffixs, contact);
                }, 30000);

                // A timeout is reported as REQUEST_TIMEOUT. The flag is reset in a separate try,
                // so a throwing SubmitError handler cannot leave the form stuck in the submitting
                // state.
                invoker.ActionTimeOut += (s, e) =>
                {
                    try
                    {
                        if (SubmitError != null) SubmitError(this, ErrorCode.REQUEST_TIMEOUT);
                    }
                    catch (System.Exception ex)
                    {
                        Log.Error($"Error:{ex}");
                    }
                    try
                    {
                        IsSubmitting = false;
                    }
                    catch (System.Exception ex)
                    {
                        Log.Error($"Error:{ex}");
                    }
                };

                // The response code is cast to ErrorCode for SubmitError. IsSubmitting is reset
                // afterwards on both the success and the failure path.
                invoker.ActionCompleted += (s, resp) =>
                {
                    try
                    {
                        if (resp.IsSuccess)
                        {
                            if (SubmitSuccess != null) SubmitSuccess.Invoke(this, EventArgs.Empty);
                        }
                        else
                        {
                            if (SubmitError != null) SubmitError.Invoke(this, (ErrorCode)resp.Code);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Log.Error($"Error:{ex}");
                    }
                    try
                    {
                        IsSubmitting = false;
                    }
                    catch (System.Exception ex)
                    {
                        Log.Error($"Error:{ex}");
                    }
                };

                // Both handlers are attached before Start is called.
                invoker.Start();
            }
            catch (System.Exception ex)
            {
                Log.Error($"Error:{ex}");
                IsSubmitting = false;
            }
        }
    }
}
