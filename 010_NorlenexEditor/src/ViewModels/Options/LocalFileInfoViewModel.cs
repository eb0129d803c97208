/*
 * Wraps one local label file record (a FileInfo model) for the home list. It exposes the record's
 * path, name, extension, time, size and preview image as bindable properties, along with the
 * context-menu actions on it. Most setters write straight through to the model and raise change
 * notifications, so the model holds the state that LocalFilesManagerViewModel persists through
 * SaveLocalFilesSetting. EnsureInitialized starts a one-time background pass that reads the
 * template file, updates width and height, resolves or generates a preview, and saves only if
 * something changed. Renaming keeps the last committed name so a failed or invalid edit can be
 * rolled back, and actions on a file that no longer exists drop its record from the manager.
 */
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using norlenex.Editor.Controls;
using norlenex.Editor.Models;
using norlenex.Editor.ViewModels.Navigates;
using norlenex.Print;
using Norlenex.Templates;
using Norlenex.Templates.Mobile;
using norlenex.util;
using norlenex.Util;
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using FileInfo = norlenex.Editor.Models.FileInfo;

namespace norlenex.Editor.ViewModels.Options
{
    /// <summary>
    /// 本地文件视图模型
    /// </summary>
    public class LocalFileInfoViewModel : ObservableObject, IDisposable
    {
        #region 字段
        private FileInfo _model;
        /// <summary>
        /// Last committed name; StartRename compares against it to detect an edit and restores it
        /// on any failure.
        /// </summary>
        private string _lastName;
        private string _name;
        private bool _isNameEditing = false;

        /// <summary>
        /// Decoded preview, created on the first PreviewImage read, cleared when the preview path
        /// changes, and released by Dispose.
        /// </summary>
        private Bitmap _previewImage = null;
        /// <summary>
        /// 0 until EnsureInitialized first runs, then 1; it is swapped atomically so concurrent
        /// callers start only one initialization.
        /// </summary>
        private int _initializeStarted;
        #endregion
        #region 构造
        public LocalFileInfoViewModel(FileInfo fileInfo)
        {
            Model = fileInfo;
            // The display name comes from the path and is stored separately from the model, so the
            // model must be assigned first.
            Name = Path.GetFileNameWithoutExtension(this.FullPath);
            _lastName = Name;
        }

        /// <summary>
        /// 析构
        /// </summary>
        ~LocalFileInfoViewModel()
        {
            // Releases the cached bitmap if the object is collected without an explicit Dispose.
            this.Dispose();
        }
        #endregion
        #region 属性
        /// <summary>
        /// 文件列表管理器
        /// </summary>
        public LocalFilesManagerViewModel FileManager
        {
            get
            {
                return LocalFilesManagerViewModel.Instance;
            }
        }
        /// <summary>
        /// 文件信息Model
        /// </summary>
        public FileInfo Model
        {
            get { return _model; }
            protected set
            {
                // Replacing the model changes every forwarded property at once, so all dependent
                // bindings are notified together.
                _model = value;
                OnPropertyChanged(nameof(FullPath));
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(Extension));
                OnPropertyChanged(nameof(Time));
                OnPropertyChanged(nameof(IconPath));
                OnPropertyChanged(nameof(PreviewImagePath));
                OnPropertyChanged(nameof(Width));
                OnPropertyChanged(nameof(Height));
            }
        }

        public string FullPath
        {
            get
            {
                return _model.FilePath;
            }
            protected set
            {
                if (_model.FilePath == value)
                {
                    return;
                }
                _model.FilePath = value;
                OnPropertyChanged(nameof(FullPath));
            }
        }
        /// <summary>
        /// Name lives only in this view model, so typing during a rename touches neither the model
        /// nor the file until StartRename succeeds.
        /// </summary>
        public string Name 
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name == value)
                {
                    return;
                }
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        public bool IsNameEditing 
        { 
            get 
            { 
                return _isNameEditing; 
            } 
            set
            {
                if (_isNameEditing == value)
                {
                    return;
                }
                _isNameEditing = value;
                OnPropertyChanged(nameof(IsNameEditing));
            }
        }
        public int MaxFilenameLength 
        { 
            get
            {
                return AppViewModel.Instance.MaxLabelFileNameLength;
            }
        }
        public string Extension 
        { 
            get 
            {
                // A path without an extension falls back to the app's label extension, and a
                // configured value without a leading dot gets one added.
                var extension = Path.GetExtension(this.FullPath);
                if (string.IsNullOrEmpty(extension))
                {
                    //标签文件扩展名
                    extension = AppViewModel.Instance.LabelFileExtension;
                }

                if (!extension.StartsWith("."))
                {
                    extension = "." + extension; // 确保扩展名以点开头
                }
                return extension;
            } 
        }
        public string Time
        {
            get
            {
                return _model.LastAccessTime;
            }
            protected set
            {
                if (_model.LastAccessTime == value)
                {
                    return;
                }
                _model.LastAccessTime = value;
                OnPropertyChanged(nameof(Time));
            }
        }
        public string IconPath
        {
            get
            {
                return _model.IconPath;
            }
            protected set
            {
                if (_model.IconPath == value)
                {
                    return;
                }
                _model.IconPath = value;
                OnPropertyChanged(nameof(IconPath));
            }
        }
        public string PreviewImagePath 
        {
            get
            {
                return _model.PreviewImagePath;
            }
            protected set
            {
                if (_model.PreviewImagePath == value)
                {
                    return;
                }
                _model.PreviewImagePath = value;
                OnPropertyChanged(nameof(PreviewImagePath));
                // Dropping the cached bitmap and announcing PreviewImage makes the next read
                // decode the new file.
                _previewImage = null;
                OnPropertyChanged(nameof(PreviewImage));
            }
        }
        public Bitmap PreviewImage
        {
            get
            {
                if (_previewImage == null)
                {
                    //预览图以 480 像素宽度缓存
                    try
                    {
                        // Decoded at 480 pixels wide. A failed load is only logged and leaves the
                        // field null, so the next read tries again.
                        _previewImage = ImageUtil.GetImageSource(PreviewImagePath, 480);
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Error:{ex}");
                    }
                }
                return _previewImage;
            }
            set
            {
                if (_previewImage == value)
                {
                    return;
                }
                _previewImage = value;
                OnPropertyChanged(nameof(PreviewImage));
            }
        }
        public double Width 
        {
            get
            {
                return _model.Width;
            }
            protected set
            {
                if (_model.Width == value)
                {
                    return;
                }
                _model.Width = value;
                OnPropertyChanged(nameof(Width));
            }
        }
        public double Height
        {
            get
            {
                return _model.Height;
            }
            protected set
            {
                if (_model.Height == value)
                {
                    return;
                }
                _model.Height = value;
                OnPropertyChanged(nameof(Height));
            }
        }
        #endregion
        #region 函数
        public void Dispose()
        {
            try
            {
                // After disposal the field is null, so a later PreviewImage read would decode the
                // file again.
                if (_previewImage != null)
                {
                    _previewImage?.Dispose();
                    _previewImage = null;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        public void EnsureInitialized()
        {
            // Only the first call proceeds. Later calls, including ones racing on other threads,
            // return at once, and the flag is never reset, so a failed initialization is not
            // retried.
            if (Interlocked.Exchange(ref _initializeStarted, 1) != 0)
            {
                return;
            }
            this.Initialize();
        }

        protected void Initialize()
        {
            // Runs on a background task, so parsing, downloads and preview generation do not block
            // the caller; change notifications raised inside come from that task's thread.
            Task.Factory.StartNew(() =>
            {
                // Snapshot taken before any change, so the comparison after the try block can tell
                // whether anything needs saving.
                double originalWidth = Width;
                double originalHeight = Height;
                string originalPreviewImagePath = PreviewImagePath;

                try
                {
                    //是否存在文件
                    if (!File.Exists(FullPath))
                    {
                        // A missing file leaves the record untouched; returning here ends the
                        // task, so nothing is saved.
                        return;
                    }

                    //解析标签文件
                    var templateInfo = JsonUtil.Read<Template>(FullPath);
                    if (templateInfo == null)
                    {
                        //解析失败
                        return;
                    }

                    //save width height
                    Width = templateInfo.tWidth;
                    Height = templateInfo.tHeight;
                    //cache image
                    CacheImage(templateInfo);

                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }

                // Runs even after an exception, so partial updates made before the failure, such
                // as a new width and height without a preview, are still persisted.
                if (originalWidth != Width || originalHeight != Height || originalPreviewImagePath != PreviewImagePath)
                {
                    //保存信息
                    Save();
                }
            });
        }
        /// <summary>
        /// 缓存图片
        /// </summary>
        protected void CacheImage(Template template = null)
        {
            try
            {
                // An existing preview path is first resolved through CloudImage for the current
                // user, and its LocalPath replaces the stored path. GetResult blocks the calling
                // thread until the download finishes.
                var previewImagePath = this.PreviewImagePath;
                if (!string.IsNullOrWhiteSpace(previewImagePath))
                {
                    var cloudImage = new Norlenex.Templates.CloudImage(previewImagePath, AppViewModel.Instance.GetCurrentUserId());
                    cloudImage.DownloadAsync().GetAwaiter().GetResult();
                    previewImagePath = cloudImage.LocalPath;
                    this.PreviewImagePath = previewImagePath;
                }

                //解析标签文件
                if (template == null)
                {
                    template = JsonUtil.Read<Template>(this.FullPath);
                    if (template == null)
                    {
                        //解析失败
                        return;
                    }
                }
                // The template's own preview reference is resolved the same way, and it overrides
                // the stored path only if the local file exists.
                var previewPath = template.tPreviewImage;
                if (!string.IsNullOrWhiteSpace(previewPath))
                {
                    var cloudImage = new Norlenex.Templates.CloudImage(previewPath, AppViewModel.Instance.GetCurrentUserId());
                    cloudImage.DownloadAsync().GetAwaiter().GetResult();
                    previewPath = cloudImage.LocalPath;
                    if (File.Exists(previewPath))
                    {
                        this.PreviewImagePath = previewPath;
                    }
                }

                //如果没有预览图片,则生成
                if (!File.Exists(previewImagePath) && !File.Exists(previewPath))
                {
                    var label = TemplateConvert.ToLabelInfo(template, false);
                    LabelViewModel labelVm = null;
                    // The label view model is built and rendered inside UIAction.STARun, and
                    // labelVm is read only after that call returns.
                    UIAction.STARun(() =>
                    {
                        labelVm = new LabelViewModel(label);
                        //生成预览图
                        labelVm.PreviewImagePath = labelVm.BuildPreviewImage();
                    });
                    previewPath = labelVm.PreviewImagePath;
                    this.PreviewImagePath = previewPath;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        protected void Save()
        {
            //保存
            this.FileManager.SaveLocalFilesSetting();
        }
        #endregion
        #region 操作
        /// <summary>
        /// Each read of this property creates a new RelayCommand.
        /// </summary>
        public ICommand LocationCommand => new RelayCommand(Location);
        /// <summary>
        /// 定位文件
        /// </summary>
        public void Location()
        {
            try
            {
                var filePath = this.FullPath;
                // A file that no longer exists has its stale record removed instead of being
                // located.
                if (!File.Exists(filePath))
                {
                    this.FileManager.RemoveLocalFile(filePath);
                    return;
                }
                FileUtil.LocationFile(filePath);
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }
        /// <summary>
        /// 当前文件是否已经被打开操作
        /// </summary>
        public bool IsOpened()
        {
            try
            {
                // Paths are compared by exact string equality, so a path differing in case or
                // separators counts as not opened.
                var label = AppViewModel.Instance.GetOpenedLabels().FirstOrDefault(l => l.FilePath == this.FullPath);
                return label != null;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
                // Any error is logged and reported as not opened.
                return false;
            }
        }

        public ICommand OpenCommand => new RelayCommand(Open);
        /// <summary>
        /// 打开文件
        /// </summary>
        public void Open()
        {
            try
            {
                var filePath = FullPath;
                // An existing file opens in the editor; otherwise the stale record is removed from
                // the manager.
                if (File.Exists(filePath))
                {
                    AppViewModel.Instance.OpenLabelAsync(filePath, false);
                    return;
                }

                //移除文件信息
                this.FileManager.RemoveLocalFile(filePath);
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }
        public ICommand RenameCommand => new RelayCommand(Rename);
        /// <summary>
        /// 重命名菜单
        /// </summary>
        public void Rename()
        {
            try
            {
                // Only switches the item into edit mode; StartRename commits the new name.
                IsNameEditing = true;
            }
            catch(Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }
        public ICommand StartRenameCommand => new RelayCommand(StartRename);
        /// <summary>
        /// 重命名文件
        /// </summary>
        public void StartRename()
        {
            try
            {
                var filePath = FullPath;
                // An unchanged name is a no-op, but the finally block still leaves edit mode.
                if (_lastName == Name)
                {
                    return;
                }
                // Blank or invalid names revert to the last committed name without touching the
                // file.
                if (string.IsNullOrWhiteSpace(Name))
                {
                    Name = _lastName;
                    return;
                }
                if (!FileUtil.IsValidFileName(Name))
                {
                    Name = _lastName;
                    return;
                }

                var extension = Extension;
                if (string.IsNullOrEmpty(extension))
                {
                    extension = Path.GetExtension(filePath);
                }
                // For example, name "box" with extension ".abc" gives "box.abc", renamed within
                // the same directory.
                string filename = $"{Name}{extension}";
                if (!FileUtil.RenameFile(filePath, filename))
                {
                    // A failed rename on disk reverts the displayed name.
                    Name = _lastName;
                    return;
                }
                //打开的标签中的路径
                try
                {
                    //修改文件信息
                    var newFilePath = Path.Combine(Path.GetDirectoryName(filePath), filename);
                    // The new path keeps the original directory. The record is saved, and open
                    // labels still pointing at the old path are moved to the new path and title.
                    this.FullPath = newFilePath;
                    //保存
                    Save();

                    //修改已打开的标签中的路径
                    var labels = AppViewModel.Instance.GetOpenedLabels().Where(l => l.FilePath == filePath);
                    if (labels != null)
                    {
                        foreach (var label in labels)
                        {
                            label.FilePath = newFilePath;
                            label.Title = Name;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }

                // Committed even if updating the record or the open labels failed, because the
                // file on disk has already been renamed.
                _lastName = Name;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
                // Any other failure reverts the displayed name to the last committed one.
                Name = _lastName;
            }
            finally
            {
                // Edit mode is always left, whether the rename succeeded, was rejected or failed.
                if (IsNameEditing)
                {
                    IsNameEditing = false;
                }
            }
        }

        public ICommand PrintCommand => new RelayCommand(Print);

        /// <summary>
        /// 打印
        /// </summary>
        public void Print()
        {
            try
            {
                // Gets a label view model for this path; a null result ends printing without any
                // message.
                var label = AppViewModel.Instance.GetLabelViewModelForOpen(this.FullPath, false, true);
                if (label == null)
                {
                    return;
                }

                //立即打印
                Navigates.Commands.PrintNow(label);
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// 删除菜单
        /// </summary>
        public ICommand DeleteCommand => new RelayCommand(DeleteDialog);

        /// <summary>
        /// 删除对话框
        /// </summary>
        public async void DeleteDialog()
        {
            try
            {
                // The confirmation dialog is the only path that also deletes the file from disk,
                // and only an Ok result proceeds.
                var dlg = new DeleteLocalFileDialogView(ResourceUtil.GetString("Home.Option.ContentMenu.Delete.LocalFiles.MsgTip"));
                if (await dlg.ShowDialog(null) == MsBox.Avalonia.Enums.ButtonResult.Ok)
                {
                    //删除本地文件记录
                    Delete(true);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// 删除操作
        /// </summary>
        /// <param name="isDeleteFile">是否删除文件</param>
        public void Delete(bool isDeleteFile = false)
        {
            try
            {
                var filePath = this.FullPath;
                // The record is removed before the file, so the entry disappears from the list
                // even if deleting the file fails.
                this.FileManager.RemoveLocalFile(filePath);
                //同时删除文件
                if (isDeleteFile)
                {
                    FileUtil.DeleteFile(filePath);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }
        #endregion
    }
}
