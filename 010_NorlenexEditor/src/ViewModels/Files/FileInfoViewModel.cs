/*
 * Wraps one recent-file record for the file list and keeps its display properties in step with the
 * record and the label file on disk. Most properties read and write the shared `_model` and raise
 * change notifications. `Name` is held apart and only reaches the disk through `StartRename`.
 * `EnsureInitialized` starts a one-time background pass that reads the template JSON, refreshes
 * width, height and preview image, and saves the recent-file list through `FileManager` when any
 * of them changed. The commands open, locate, rename, print and delete the file through the
 * `AppViewModel` and `FileManager` singletons, and most of them drop the entry from the recent
 * list when the file is gone.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using norlenex.Editor.Controls;
using norlenex.Editor.Models;
using norlenex.Editor.ViewModels.Navigates;
using norlenex.Languages;
using norlenex.util;
using norlenex.Util;
using Norlenex.Templates;
using Norlenex.Templates.Mobile;
using Norlenex.WebApi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Norlenex.Templates.Cloud;
using MsBox.Avalonia.Enums;

namespace norlenex.Editor.ViewModels.Files
{
    public class FileInfoViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// Every property except `Name`, `IsNameEditing` and `PreviewImage` reads or writes this
        /// record, and the getters dereference it without a null check.
        /// </summary>
        private norlenex.Editor.Models.FileInfo _model;
        /// <summary>
        /// The name as last committed on disk. `StartRename` compares `Name` with it to detect an
        /// edit, and puts it back into `Name` whenever a rename is rejected or fails.
        /// </summary>
        private string _lastName;
        #region Atrribute
        /// <summary>
        /// The name shown in the edit box. Typing here changes nothing on disk until `StartRename`
        /// runs.
        /// </summary>
        private string _name;

        public FileManagerViewModel FileManager
        {
            get { return FileManagerViewModel.Instance; }
        }

        public norlenex.Editor.Models.FileInfo Model
        {
            get { return _model; }
            // Replacing the model changes every derived value at once, so all of them are notified
            // together. `Name` is left out because it lives in `_name` and the constructor sets
            // it.
            protected set
            {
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
        /// <summary>
        /// 文件全路径
        /// </summary>
        public string FullPath
        {
            get { return _model.FilePath; }
            protected set
            {
                if (_model.FilePath == value) return;

                _model.FilePath = value;

                OnPropertyChanged(nameof(FullPath));
            }
        }

        /// <summary>
        /// 文件名称
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name == value) return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        private bool _isNameEditing;
        public bool IsNameEditing
        {
            get { return _isNameEditing; }
            set
            {
                if (_isNameEditing == value) return;
                _isNameEditing = value;
                OnPropertyChanged(nameof(this.IsNameEditing));
            }
        }
        /// <summary>
        /// Read from the app-wide settings on every access rather than stored per file.
        /// </summary>
        public int MaxFilenameLength
        {
            get { return AppViewModel.Instance.MaxLabelFileNameLength; }
        }
        /// <summary>
        /// 后缀名
        /// </summary>
        public string Extension
        {
            get
            {
                // For example, "D:\l\Box.abc" gives ".abc". A path with no extension falls back to
                // the app's label extension, and a leading dot is added when missing, so "abc"
                // becomes ".abc".
                string extension = Path.GetExtension(FullPath);
                if (string.IsNullOrEmpty(extension))
                {
                    extension = AppViewModel.Instance.LabelFileExtension;
                }

                if (!extension.StartsWith("."))
                {
                    extension = "." + extension;
                }
                return extension;
            }
        }
        /// <summary>
        /// 上次使用日期
        /// </summary>
        public string Time
        {
            get { return _model.LastAccessTime; }
            protected set
            {
                if (_model.LastAccessTime == value) return;

                _model.LastAccessTime = value;

                OnPropertyChanged(nameof(Time));
            }
        }

        /// <summary>
        /// 文件图标
        /// </summary>
        public string IconPath
        {
            get { return _model.IconPath; }
            protected set
            {
                if (_model.IconPath == value) return;

                _model.IconPath = value;

                OnPropertyChanged(nameof(IconPath));
            }
        }

        public string PreviewImagePath
        {
            get { return _model.PreviewImagePath; }
            protected set
            {
                if (_model.PreviewImagePath == value) return;

                _model.PreviewImagePath = value;
                OnPropertyChanged(nameof(PreviewImagePath));
                // Clearing the cached bitmap and notifying `PreviewImage` makes the next read load
                // the image from the new path.
                _previewImage = null;
                OnPropertyChanged(nameof(PreviewImage));
            }
        }

        private Bitmap _previewImage;
        public Bitmap PreviewImage
        {
            get
            {
                // The image is loaded lazily through `ImageUtil.GetImageSource`. A failure is
                // logged and leaves the field null, so the next read tries again.
                if (_previewImage == null)
                {
                    try
                    {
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
                // A bitmap assigned here is used until a new `PreviewImagePath` clears it.
                if(_previewImage == value) return;

                _previewImage = value;
                OnPropertyChanged(nameof(PreviewImage));
            }
        }

        /// <summary>
        /// 文件宽度
        /// </summary>
        public double Width
        {
            get { return _model.Width; }
            protected set
            {
                if (_model.Width == value) return;

                _model.Width = value;

                OnPropertyChanged(nameof(Width));
            }
        }

        /// <summary>
        /// 文件高度
        /// </summary>
        public double Height
        {
            get { return _model.Height; }
            protected set
            {
                if (_model.Height == value) return;

                _model.Height = value;

                OnPropertyChanged(nameof(Height));
            }
        }
        #endregion
        public FileInfoViewModel(norlenex.Editor.Models.FileInfo fileInfo)
        {
            // The model must be set first, because `Name` is derived from `FullPath`, which reads
            // `_model`. "D:\l\Box.abc" gives the name "Box", and `_lastName` starts equal to it,
            // so committing without an edit does nothing.
            Model = fileInfo;
            this.Name = Path.GetFileNameWithoutExtension(FullPath);
            _lastName = this.Name;
        }
        ~FileInfoViewModel()
        {
            // Runs `Dispose` so the cached bitmap is released when the object is collected without
            // an explicit call. Repeated calls find a null field and do nothing more.
            Dispose();
        }

        public void Dispose()
        {
            try
            {
                if (_previewImage != null)
                {
                    _previewImage?.Dispose();
                    _previewImage = null;
                }
            }
            catch(Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// 0 until the first `EnsureInitialized` call. `Interlocked.Exchange` sets it to 1 and
        /// returns the old value, so across threads only the first caller runs `Initialize`. Later
        /// calls return at once, whatever the first run's outcome.
        /// </summary>
        private int _initializeStarted;
        public void EnsureInitialized()
        {
            if (Interlocked.Exchange(ref _initializeStarted, 1) != 0) return;

            this.Initialize();
        }
        protected void Initialize()
        {
            // The work runs on a pool thread and is not awaited, so the property setters below
            // raise their notifications from that thread.
            Task.Factory.StartNew(() =>
            {
                // These snapshots let the check at the end decide whether anything changed and the
                // list needs saving.
                double formerWidth = this.Width;
                double formerHeight = this.Height;
                string formerImage = this.PreviewImagePath;
                try
                {
                    if (!File.Exists(FullPath))
                    {
                        // An early return from the lambda skips the save check as well, so a
                        // missing file or unreadable template saves nothing.
                        return;
                    }

                    Template template = JsonUtil.Read<Template>(FullPath);
                    if (template == null)
                    {
                        return;
                    }

                    this.Width = template.tWidth;
                    this.Height = template.tHeight;
                    // For tube-series templates that have paragraphs, the width is replaced by the
                    // first paragraph's length while the height stays `tHeight`.
                    if (TemplateApi.IsTubeSeries(template.series) && template.templateTubeParagraph != null && template.templateTubeParagraph.Count > 0)
                    {
                        this.Width = template.templateTubeParagraph.First().paragraphLength;
                    }
                    CacheImage(template);
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
                // This check runs even after a logged exception, so values changed before the
                // exception are still saved.
                if (formerWidth != this.Width || formerHeight != this.Height || formerImage != this.PreviewImagePath)
                {
                    Save();
                }
            });
        }

        /// <summary>
        /// Resolves a local preview image in three steps, each able to overwrite
        /// `PreviewImagePath`. First the current path is downloaded for the current user. Then the
        /// template's `tPreviewImage` is downloaded. If neither gives an existing file, a preview
        /// is rendered from the template. The downloads block until done, so callers such as
        /// `Initialize` run it off the UI thread.
        /// </summary>
        protected void CacheImage(Template template = null)
        {
            try
            {
                string imagePath = PreviewImagePath;
                if (!string.IsNullOrWhiteSpace(imagePath))
                {
                    CloudImage cloudImage = new CloudImage(imagePath, AppViewModel.Instance.GetCurrentUserId());
                    cloudImage.DownloadAsync().GetAwaiter().GetResult();
                    imagePath = cloudImage.LocalPath;
                    // The downloaded local path is stored even if the file did not arrive, and
                    // `imagePath` keeps it for the existence check below.
                    PreviewImagePath = imagePath;
                }

                if (template == null)
                {
                    // The template is read from disk only when the caller did not pass one in.
                    template = JsonUtil.Read<Template>(FullPath);
                    if (template == null)
                    {
                        return;
                    }
                }

                string screenImagePath = template.tPreviewImage;
                if (!string.IsNullOrWhiteSpace(screenImagePath))
                {
                    CloudImage cloudImage = new CloudImage(screenImagePath, AppViewModel.Instance.GetCurrentUserId());
                    cloudImage.DownloadAsync().GetAwaiter().GetResult();
                    screenImagePath = cloudImage.LocalPath;
                    // The template's preview replaces the earlier path only when its local copy
                    // exists, so it takes priority over the first source.
                    if (File.Exists(screenImagePath))
                    {
                        PreviewImagePath = screenImagePath;
                    }
                }

                // `File.Exists` returns false for empty or null paths, so an entry with no usable
                // image at all falls through to rendering.
                if (!File.Exists(imagePath) && !File.Exists(screenImagePath))
                {
                    LabelInfo label = TemplateConvert.ToLabelInfo(template);
                    LabelViewModel temp = null;
                    // The label view model is built and rendered inside `UIAction.STARun`.
                    // `temp?.` covers the case where the delegate did not assign it, which leaves
                    // `PreviewImagePath` null.
                    UIAction.STARun(() =>
                    {
                        temp = new LabelViewModel(label);
                        temp.PreviewImagePath = temp.BuildPreviewImage();
                    });
                    screenImagePath = temp?.PreviewImagePath;
                    PreviewImagePath = screenImagePath;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        #region 保存文件
        /// <summary>
        /// 保存文件
        /// </summary>
        protected void Save()
        {
            // Persists the whole latest-files list through `FileManager`, not just this entry.
            FileManager.SaveLatestFiles();
        }
        #endregion
        #region 定位文件
        public ICommand LocationCommand
        {
            get
            {
                // Each read of a command property creates a new `RelayCommand`.
                return new RelayCommand(Location);
            }
        }

        public void Location()
        {
            try
            {
                string filePath = FullPath;
                // A file that no longer exists is dropped from the recent list instead of being
                // located.
                if (!File.Exists(filePath))
                {
                    FileManager.RemoveLatestFile(filePath);
                    return;
                }
                FileUtil.LocationFile(filePath);
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }
        #endregion
        #region 打开
        public bool IsOpened()
        {
            try
            {
                // Paths are compared with `==`, which is ordinal and case-sensitive, so the same
                // file written with different case or separators counts as not opened.
                return AppViewModel.Instance.GetOpenedLabels().FirstOrDefault(l => l.FilePath == FullPath) != null;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
            return false;
        }

        public ICommand OpenCommand
        {
            get
            {
                return new RelayCommand(Open);
            }
        }
        public void Open()
        {
            try
            {
                string filePath = FullPath;
                // An existing file is opened through the app. A missing one is removed from the
                // recent list instead.
                if (File.Exists(filePath))
                {
                    AppViewModel.Instance.OpenLabelAsync(filePath);
                }
                else
                {
                    FileManager.RemoveLatestFile(filePath);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }
        #endregion
        #region 重命名
        public ICommand RenameCommand
        {
            get
            {
                return new RelayCommand(Rename);
            }
        }
        public void Rename()
        {
            try
            {
                // Only switches the item into edit mode. The rename itself happens in
                // `StartRename` when the edit is committed.
                this.IsNameEditing = true;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }
        public ICommand StartRenameCommand
        {
            get
            {
                return new RelayCommand(StartRename);
            }
        }
        /// <summary>
        /// Commits an edited name. An unchanged name does nothing. A blank or invalid name reverts.
        /// Otherwise the new file name is built from `Name` plus `Extension` and the file is
        /// renamed on disk. Then `FullPath` is updated, the list is saved and open editors are
        /// retargeted. For example, "D:\l\Box.abc" with `Name` "Crate" becomes "D:\l\Crate.abc".
        /// </summary>
        public void StartRename()
        {
            try
            {
                // The old path is captured before `FullPath` changes, because editors are matched
                // on it below.
                string filePath = FullPath;
                if (this._lastName == this.Name)
                {
                    return;
                }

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

                string filename = Extension;
                if (string.IsNullOrEmpty(filename))
                {
                    filename = Path.GetExtension(filePath);
                }
                filename = string.Format("{0}{1}", Name, filename);
                
                //重命名文件
                if (!FileUtil.RenameFile(filePath, filename))
                {
                    // A failed disk rename restores the previous name, so the list never shows a
                    // name that does not match the file.
                    Name = _lastName;
                    return;
                }

                // The file is already renamed at this point, so errors here are only logged and
                // `_lastName` still moves to the new name.
                try
                {
                    string target = System.IO.Path.Combine(Path.GetDirectoryName(filePath), filename);
                    FullPath = target;
                    Save();

                    // Open editors still carry the old path. Each one gets the new path and the
                    // new title.
                    IEnumerable<LabelViewModel> editors = AppViewModel.Instance.GetOpenedLabels().Where(l => l.FilePath == filePath);
                    if (editors != null)
                    {
                        foreach (LabelViewModel editor in editors)
                        {
                            editor.FilePath = target;
                            editor.Title = Name;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }

                _lastName = this.Name;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
                // Any unexpected failure in the commit reverts the displayed name.
                Name = _lastName;
            }
            finally
            {
                // Runs on every exit, including the early returns, so the item always leaves edit
                // mode.
                if(IsNameEditing) IsNameEditing = false;
            }
        }
        #endregion
        #region 打印
        public ICommand PrintCommand
        {
            get
            {
                return new RelayCommand(Print);
            }
        }
        public void Print()
        {
            try
            {
                // A null result means there is nothing to print, and the method returns quietly.
                LabelViewModel label = AppViewModel.Instance.GetLabelViewModelForOpen(FullPath,false,true);
                if (label == null)
                {
                    return;
                }
                Navigates.Commands.PrintNow(label);
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }
        #endregion
        #region 删除
        public ICommand DeleteCommand
        {
            get
            {
                return new RelayCommand(DeleteDialog);
            }
        }

        /// <summary>
        /// Because it is `async void`, nothing can reach a caller, so all errors are caught and
        /// logged here. Only an Ok result proceeds, and the dialog's option, with null treated as
        /// false, decides whether the file itself is also deleted.
        /// </summary>
        public async void DeleteDialog()
        {
            try
            {
                string filePath = FullPath;
                DeleteLocalFileDialogView dialog = new DeleteLocalFileDialogView();
                ButtonResult result = await dialog.ShowDialog(null);
                if (result == ButtonResult.Ok)
                {
                    Delete(dialog.IsCheckedOption ?? false);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        public void Delete(bool isDeleteFile=false)
        {
            try
            {
                string filePath = FullPath;
                // The recent-list entry is removed before the file deletion is attempted, so it is
                // dropped even if deleting the file throws.
                FileManager.RemoveLatestFile(filePath);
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
