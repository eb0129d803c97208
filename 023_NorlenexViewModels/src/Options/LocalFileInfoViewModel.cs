/*
 * View model for one local label file entry, wrapping a Norlenex.Models.FileInfo record. The
 * constructor derives a display name from the path and calls Initialize. Initialize starts a
 * background task that parses the file as a JSON mobile Template, copies its width and height, and
 * calls CacheImage to resolve a local preview image, either by downloading a cloud image or by
 * rendering one. If any of these values changed, the task saves the file list through the shared
 * LocalFilesManagerViewModel. The commands run locate, open, print, delete, and a two-step rename:
 * Rename enters edit mode, and StartRename commits the edited Name to disk or reverts it to
 * _lastName.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Norlenex.ViewModels.Navigates;
using Norlenex.Templates;
using Norlenex.Templates.Mobile;
using Utils;
using Utils.MVVM;
using WPF.Windows;
using Norlenex.Models;

namespace Norlenex.ViewModels.Options
{
    /// <summary>
    ///     本地文件信息模型
    /// </summary>
    public class LocalFileInfoViewModel : ObservableObject, IDisposable
    {
        #region Implements
        /// <summary>
        ///     初始化新实例
        /// </summary>
        /// <param name="fileInfo">本地文件</param>
        public LocalFileInfoViewModel(Norlenex.Models.FileInfo fileInfo)
        {
            // Model is set first because FullPath reads _model.FilePath. A null fileInfo leaves
            // _model null, so the FullPath read on the next line throws a NullReferenceException.
            Model = fileInfo;

            // Name holds only the base name, for example "C:\labels\box.json" gives "box".
            // StartRename adds the extension back from Extension when it renames the file.
            Name = Path.GetFileNameWithoutExtension(FullPath);
            // _lastName is the name last known to match the file on disk. StartRename compares the
            // edited Name against it and restores it whenever a rename is rejected or fails.
            _lastName = Name;

            // Initialize only queues work and returns at once, so Width, Height and
            // PreviewImagePath may change later, from a worker thread.
            Initialize();
        }

        ~LocalFileInfoViewModel()
        {
            // The finalizer only releases the preview image stream. A repeated call finds
            // _previewImage already null and does nothing.
            Dispose();
        }
        #endregion

        #region Property
        /// <summary>
        ///     本地文件管理
        /// </summary>
        public LocalFilesManagerViewModel FileManager
        {
            get
            {
                // Every instance uses the same singleton manager, which owns the saved list of
                // local files.
                return LocalFilesManagerViewModel.Instance;
            }
        }

        Norlenex.Models.FileInfo _model;

        /// <summary>
        ///     本地文件(数据模型)
        /// </summary>
        public Norlenex.Models.FileInfo Model
        {
            get { return _model; }
            protected set
            {
                // Notification is skipped when Equals reports the same model. Otherwise every
                // derived property and every command property is re-announced.
                if (Equals(_model, value)) { return; }
                _model = value;

                OnPropertyChanged("FullPath");
                OnPropertyChanged("Extension");
                OnPropertyChanged("StartRenameCommand");
                OnPropertyChanged("LocationCommand");
                OnPropertyChanged("OpenCommand");
                OnPropertyChanged("PrintCommand");
                OnPropertyChanged("DeleteCommand");
                OnPropertyChanged("Time");
                OnPropertyChanged("IconPath");
                OnPropertyChanged("PreviewImagePath");
                OnPropertyChanged("PreviewImage");
                OnPropertyChanged("Width");
                OnPropertyChanged("Height");
                OnPropertyChanged("Model");

                OnPropertyChanged(() => FullPath);
                OnPropertyChanged(() => Name);
                OnPropertyChanged(() => Extension);
                OnPropertyChanged(() => Time);
                OnPropertyChanged(() => IconPath);
                OnPropertyChanged(() => PreviewImagePath);
                OnPropertyChanged(() => Width);
                OnPropertyChanged(() => Height);
            }
        }

        /// <summary>
        ///     完整路径
        /// </summary>
        public string FullPath
        {
            get { return _model.FilePath; }
            protected set
            {
                // Only the path itself is guarded by the comparison. The notifications below are
                // raised even when the same path is assigned, so bindings for Extension and the
                // commands still refresh.
                if (_model.FilePath != value)
                {
                    _model.FilePath = value;
                    OnPropertyChanged(() => FullPath);
                }

                OnPropertyChanged("Extension");
                OnPropertyChanged("StartRenameCommand");
                OnPropertyChanged("LocationCommand");
                OnPropertyChanged("OpenCommand");
                OnPropertyChanged("PrintCommand");
                OnPropertyChanged("DeleteCommand");
                OnPropertyChanged("FullPath");
            }
        }

        string _name;

        /// <summary>
        ///     文件名
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name == value) { return; }
                _name = value;

                // StartRenameCommand is re-announced so the view fetches a fresh command after the
                // name changes.
                OnPropertyChanged("StartRenameCommand");
                OnPropertyChanged("Name");
                OnPropertyChanged(() => Name);
            }
        }

        bool _isNameEditing;

        /// <summary>
        ///     是否文件名正在编辑
        /// </summary>
        public bool IsNameEditing
        {
            get { return _isNameEditing; }
            set
            {
                if (_isNameEditing == value) { return; }
                _isNameEditing = value;

                OnPropertyChanged("StartRenameCommand");
                OnPropertyChanged("IsNameEditing");
                OnPropertyChanged(() => IsNameEditing);
            }
        }

        /// <summary>
        ///     文件名的最大长度
        /// </summary>
        public int MaxFilenameLength
        {
            get
            {
                // The limit is read from AppViewModel on every get and is not cached.
                return AppViewModel.Instance.MaxLabelFileNameLength;
            }
        }

        /// <summary>
        ///     扩展名
        /// </summary>
        public string Extension
        {
            get
            {
                // When the path has no extension, the app's label extension is used, and a missing
                // dot is added. For example, "C:\a\box" with a label extension of "ext" gives
                // ".ext".
                string ext = Path.GetExtension(FullPath);

                if (String.IsNullOrEmpty(ext))
                {
                    ext = AppViewModel.Instance.LabelFileExtension;
                }

                if (!ext.StartsWith("."))
                {
                    ext = "." + ext;
                }

                return ext;
            }
        }

        /// <summary>
        ///     最后访问时间
        /// </summary>
        public string Time
        {
            get { return _model.LastAccessTime; }
            protected set
            {
                // The model is written only on change, but "Time" is raised on every assignment.
                if (_model.LastAccessTime != value)
                {
                    _model.LastAccessTime = value;
                    OnPropertyChanged(() => Time);
                }

                OnPropertyChanged("Time");
            }
        }

        /// <summary>
        ///     图标路径
        /// </summary>
        public string IconPath
        {
            get { return _model.IconPath; }
            protected set
            {
                if (_model.IconPath != value)
                {
                    _model.IconPath = value;
                    OnPropertyChanged(() => IconPath);
                }

                OnPropertyChanged("IconPath");
            }
        }

        /// <summary>
        ///     预览图的路径
        /// </summary>
        public string PreviewImagePath
        {
            get { return _model.PreviewImagePath; }
            protected set
            {
                // A new path drops the cached image, so the next PreviewImage get loads it from
                // the new path.
                if (_model.PreviewImagePath != value)
                {
                    _model.PreviewImagePath = value;
                    OnPropertyChanged(() => PreviewImagePath);

                    _previewImage = null;
                    OnPropertyChanged(() => PreviewImage);
                }

                OnPropertyChanged("PreviewImage");
                OnPropertyChanged("PreviewImagePath");
            }
        }

        ImageSource _previewImage;

        /// <summary>
        ///     预览图
        /// </summary>
        public ImageSource PreviewImage
        {
            get
            {
                // The image is loaded lazily on first get. If GetImageSource throws, the error is
                // logged and null is returned; the field stays null, so the next get tries again.
                if (_previewImage == null)
                {
                    try
                    {
                        _previewImage = ImageUtil.GetImageSource(PreviewImagePath);
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Log(ex);
                    }
                }

                return _previewImage;
            }
            set
            {
                // This setter replaces only the cached image and leaves the model's
                // PreviewImagePath unchanged.
                if (_previewImage == value) { return; }
                _previewImage = value;
                OnPropertyChanged("PreviewImage");
                OnPropertyChanged(() => PreviewImage);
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
                // The comparison is an exact double comparison, so any difference in value writes
                // the model and notifies.
                if (_model.Width == value) { return; }

                _model.Width = value;
                OnPropertyChanged(() => Width);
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
                if (_model.Height == value) { return; }

                _model.Height = value;
                OnPropertyChanged(() => Height);
            }
        }
        #endregion

        #region Methods
        public void Dispose()
        {
            try
            {
                // Only a BitmapImage with a StreamSource holds a stream to close. Other image
                // sources are simply dropped.
                if (_previewImage != null)
                {

                    BitmapImage bmp = _previewImage as BitmapImage;
                    if (null != bmp && null != bmp.StreamSource)
                    {
                        Stream stream = bmp.StreamSource;
                        stream.Close();
                        stream.Dispose();
                    }

                    // Clearing the field means a later PreviewImage get loads the image again.
                    _previewImage = null;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        protected void Initialize()
        {
            // The task runs on the thread pool, so the property setters called inside it raise
            // PropertyChanged off the UI thread.
            Task.Factory.StartNew(() =>
            {
                // Width, Height and the preview path are snapshotted before any work, so the task
                // can afterwards tell whether anything changed and needs saving.
                var w = Width;
                var h = Height;
                var pp = PreviewImagePath;

                try
                {
                    // If the file is missing, or the JSON read yields null, the task returns
                    // before the comparison below, so nothing is saved.
                    if (!File.Exists(FullPath))
                    {
                        return;
                    }

                    Norlenex.Templates.Mobile.Template template = JsonUtil.Read<Norlenex.Templates.Mobile.Template>(FullPath);

                    if (null == template)
                    {
                        return;
                    }

                    // The parsed template is passed on to CacheImage so the file is not read a
                    // second time.
                    Width = template.tWidth;
                    Height = template.tHeight;
                    
                    CacheImage(template);
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex);
                }

                // This check also runs after a logged exception, so values changed before the
                // failure are still saved. For example, Width going from 0 to 50 triggers Save; if
                // all three values are equal, nothing is written.
                if (w != Width ||
                    h != Height ||
                    pp != PreviewImagePath)
                {
                    Save();
                }
            });
        }

        /// <summary>
        ///     保存预览图片
        /// </summary>
        protected void CacheImage(Norlenex.Templates.Mobile.Template template = null)
        {
            try
            {
                // The stored preview path is resolved through CloudImage first. Its LocalPath
                // replaces the stored path without checking that the file exists, unlike the
                // template image below.
                string imagePath = this.PreviewImagePath;

                if (!string.IsNullOrWhiteSpace(imagePath))
                {
                    CloudImage cloudImgInst = new CloudImage(imagePath, AppViewModel.Instance.GetCurrentUserId());
                    cloudImgInst.Download();

                    imagePath = cloudImgInst.LocalPath;
                    this.PreviewImagePath = imagePath;
                }

                // When called without a template, the method reads the file itself; a null result
                // ends it here, after only the first step.
                if (null == template)
                {
                    template = JsonUtil.Read<Norlenex.Templates.Mobile.Template>(FullPath);

                    if (null == template)
                    {
                        return;
                    }
                }

                // The template's own preview reference is resolved the same way, but it is adopted
                // only if the downloaded local file exists.
                string tPreviewImage = template.tPreviewImage;

                if (!string.IsNullOrWhiteSpace(tPreviewImage))
                {
                    CloudImage cloudImgInst = new CloudImage(tPreviewImage, AppViewModel.Instance.GetCurrentUserId());
                    cloudImgInst.Download();

                    tPreviewImage = cloudImgInst.LocalPath;

                    if (File.Exists(tPreviewImage))
                    {
                        this.PreviewImagePath = tPreviewImage;
                    }
                }

                // File.Exists returns false for null or empty paths, so a preview is rendered
                // whenever neither candidate names an existing file. Rendering includes the case
                // where both references were blank.
                if (!File.Exists(imagePath) &&
                    !File.Exists(tPreviewImage))
                {
                    Norlenex.Templates.LabelInfo label = TemplateConvert.ToLabelInfo(template, false);
                    LabelViewModel lblInst = null;
                    
                    // The label view model and its preview image are built inside STARun; lblInst
                    // is then read on this thread to take the resulting path.
                    UIAction.STARun(() =>
                    {
                        lblInst = new LabelViewModel(label, null, null);
                        lblInst.PreviewImagePath = lblInst.BuildPreviewImage();
                    });

                    tPreviewImage = lblInst.PreviewImagePath;
                    this.PreviewImagePath = tPreviewImage;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }
        
        /// <summary>
        ///     保存设置
        /// </summary>
        protected void Save()
        {
            // Saving writes the manager's whole local-files setting, not just this entry.
            FileManager.SaveLocalFilesSetting();
        }
        #endregion

        #region Commands
        /// <summary>
        ///     定位命令
        /// </summary>
        public ICommand LocationCommand
        {
            // Each get returns a new RelayCommand, which is why the setters re-announce the
            // command property names.
            get { return new RelayCommand(Location); }
        }

        /// <summary>
        ///     定位
        /// </summary>
        public void Location()
        {
            try
            {
                var filePath = FullPath;

                // For a missing file, the user sees a message and the entry is removed from the
                // manager's list instead of being located.
                if (!File.Exists(filePath))
                {
                    CustomMessageBox.Show(ResourceUtil.GetString("Home.Option.ContentMenu.Open.RecentFiles.NotExist"));
                    FileManager.RemoveLocalFile(filePath);
                    return;
                }

                FileUtil.LocationFile(filePath);
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        public bool IsOpened()
        {
            try
            {
                // A label counts as opened when its FilePath equals FullPath by exact,
                // case-sensitive string comparison. Any exception is logged and reported as not
                // opened.
                return AppViewModel.Instance
                    .GetOpenedLabels()
                    .FirstOrDefault(l => l.FilePath == FullPath) != null;
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
                return false;
            }
        }

        /// <summary>
        ///     打开命令
        /// </summary>
        public ICommand OpenCommand
        {
            get { return new RelayCommand(Open); }
        }

        /// <summary>
        ///     打开标签
        /// </summary>
        public void Open()
        {
            try
            {
                var filePath = FullPath;

                // A missing file is handled the same way as in Location: message, then removal
                // from the list.
                if (File.Exists(filePath))
                {
                    AppViewModel.Instance.OpenLabel(filePath, false);
                }
                else
                {
                    CustomMessageBox.Show(ResourceUtil.GetString("Home.Option.ContentMenu.Open.RecentFiles.NotExist"));
                    FileManager.RemoveLocalFile(filePath);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        /// <summary>
        ///     重命名命令
        /// </summary>
        public ICommand RenameCommand
        {
            get { return new RelayCommand(Rename); }
        }

        /// <summary>
        ///     重命名
        /// </summary>
        public void Rename()
        {
            try
            {
                // Rename only switches the view into edit mode; the disk rename happens when
                // StartRenameCommand runs.
                IsNameEditing = true;
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        /// <summary>
        ///     开始重命名命令
        /// </summary>
        public ICommand StartRenameCommand
        {
            get { return new RelayCommand(StartRename); }
        }

        string _lastName;

        /// <summary>
        ///     开始重命名
        /// </summary>
        public void StartRename()
        {
            try
            {
                var filePath = FullPath;

                // An unchanged name does nothing here, but the finally block still ends edit mode.
                if (_lastName == Name)
                {
                    return;
                }

                // Blank names and names FileUtil rejects both restore the display to _lastName
                // without touching the file.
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

                string ext = this.Extension;

                if (string.IsNullOrEmpty(ext))
                {
                    ext = Path.GetExtension(filePath);
                }

                // For example, Name "box2" with Extension ".json" gives "box2.json", which is kept
                // in the same folder as the old file.
                string newName = string.Format("{0}{1}", Name, ext);

                // If the rename on disk fails, only the display name is reverted; FullPath and the
                // saved list stay as they were.
                if (!FileUtil.RenameFile(filePath, newName))
                {
                    Name = _lastName;
                    return;
                }

                // Once the file is renamed on disk, the model path is updated and the list saved,
                // and any opened label documents for the old path take the new path and title.
                // Errors in this block are only logged, and _lastName still advances because the
                // file already carries the new name.
                try
                {
                    string newFilePath = Path.Combine(Path.GetDirectoryName(filePath), newName);

                    this.FullPath = newFilePath;
                    Save();

                    var docs = AppViewModel.Instance.GetOpenedLabels().Where(l => l.FilePath == filePath);
                    if (null != docs)
                    {
                        foreach (LabelViewModel doc in docs)
                        {
                            doc.FilePath = newFilePath;
                            doc.Title = this.Name;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex);
                }

                _lastName = Name;
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
                Name = _lastName;
            }
            finally
            {
                // Edit mode always ends, whether the rename succeeded, was rejected or threw.
                if (IsNameEditing)
                {
                    IsNameEditing = false;
                }
            }
        }

        /// <summary>
        ///     打印命令
        /// </summary>
        public ICommand PrintCommand
        {
            get { return new RelayCommand(Print); }
        }

        /// <summary>
        ///     打印
        /// </summary>
        public void Print()
        {
            try
            {
                var lbl = AppViewModel.Instance.GetLabelViewModelForOpen(FullPath, false, true);

                // If no label view model comes back for the path, nothing is printed.
                if (null == lbl)
                {
                    return;
                }

                Commands.PrintNow(lbl);

            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        /// <summary>
        ///     删除命令
        /// </summary>
        public ICommand DeleteCommand
        {
            get { return new RelayCommand(DeleteDialog); }
        }

        /// <summary>
        ///     删除一个设计对话框
        /// </summary>
        public void DeleteDialog()
        {
            try
            {
                var filePath = FullPath;

                if (CustomMessageBox.Show(ResourceUtil.GetString("Home.Option.ContentMenu.Delete.LocalFiles.MsgTip"), ResourceUtil.GetString("MessageBox.Caption"), System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.OK)
                {
                    // Only an OK answer deletes, and true is passed so the file is removed from
                    // disk as well as from the list.
                    Delete(true);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        /// <summary>
        ///     删除
        /// </summary>
        public void Delete(bool isDeleteFile = false)
        {
            try
            {
                var filePath = FullPath;

                // The entry is removed from the list before the optional disk delete. If deleting
                // the file throws, the error is logged and the entry stays removed. With the
                // default argument, only the list entry is removed.
                FileManager.RemoveLocalFile(filePath);

                if (isDeleteFile)
                {

                    FileUtil.DeleteFile(filePath);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }
        #endregion
    }
}
