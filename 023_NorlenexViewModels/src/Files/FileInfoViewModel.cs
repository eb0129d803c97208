/*
 * Wraps one recent-file record for a list view. It exposes the record's path, name, time, icon and
 * preview as bindable properties, and offers commands to open, locate, print, rename and delete
 * the file. On construction it starts a task that reads the file as a Template JSON, updates the
 * stored width and height, and resolves or renders a preview image. If any of these changed, it
 * saves the recent-files list through the shared FileManagerViewModel. Renaming takes two steps:
 * Rename turns on edit mode, and StartRename applies the edited Name to the file on disk, the
 * record and any opened labels.
 */
using Norlenex.Templates;
using Norlenex.Templates.Mobile;
using Norlenex.WebApi;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Utils;
using Utils.MVVM;
using WPF.Controls;
using WPF.Windows;
using WPF.Views;
using System.Windows;
using Norlenex.ViewModels.Navigates;

namespace Norlenex.ViewModels.Files
{
    public class FileInfoViewModel : ObservableObject, IDisposable
    {
        #region 构造方法

        /// <summary>
        /// Name starts as the file name without extension. _lastName keeps that value as the
        /// baseline StartRename compares against and restores on failure. Initialize must run after
        /// Model is set, because its task reads FullPath and writes the model.
        /// </summary>
        public FileInfoViewModel(Models.FileInfo fileInfo)
        {
            Model = fileInfo;

            Name = Path.GetFileNameWithoutExtension(FullPath);
            _lastName = Name;

            Initialize();
        }
        /// <summary>
        /// The finalizer calls Dispose to close the preview bitmap's stream if the owner never
        /// disposed the object.
        /// </summary>
        ~FileInfoViewModel()
        {
            Dispose();
        }

        #endregion

        /// <summary>
        /// Every item uses the same FileManagerViewModel instance, which holds the recent-files
        /// list that Save, Location, Open and Delete update.
        /// </summary>
        public FileManagerViewModel FileManager
        {
            get { return FileManagerViewModel.Instance; }
        }

        #region 模型属性

        Models.FileInfo _model;
        /// <summary>
        /// 模型
        /// </summary>
        public Models.FileInfo Model
        {
            get { return _model; }
            // An equal model does nothing. A new model raises change notices for every property
            // and command derived from it, both by name and by expression, so bindings re-read
            // them. Name is not recomputed from the new path.
            protected set
            {
                if (object.Equals(_model, value))
                    return;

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
        /// 文件全路径
        /// </summary>
        public string FullPath
        {
            // Reads and writes go straight to the model, so the model must be set before FullPath
            // is used.
            get { return _model.FilePath; }
            protected set
            {
                if (_model.FilePath != value)
                {
                    _model.FilePath = value;
                    OnPropertyChanged(() => FullPath);
                }

                // These notices are raised even when the path is unchanged, so bindings to the
                // commands fetch fresh instances.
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
        /// 文件名
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name == value)
                    return;

                _name = value;

                // Changing the name re-raises StartRenameCommand, so a binding that commits the
                // edit picks up a fresh command.
                OnPropertyChanged("StartRenameCommand");
                OnPropertyChanged("Name");
                OnPropertyChanged(() => Name);
            }
        }

        bool _isNameEditing;
        /// <summary>
        /// 是否编辑文件名称（改名）
        /// </summary>
        public bool IsNameEditing
        {
            // Rename sets this true to show the editor, and StartRename clears it in its finally
            // block whatever the outcome.
            get { return _isNameEditing; }
            set
            {
                if (_isNameEditing == value)
                    return;

                _isNameEditing = value;

                OnPropertyChanged("StartRenameCommand");
                OnPropertyChanged("IsNameEditing");
                OnPropertyChanged(() => IsNameEditing);
            }
        }

        public int MaxFilenameLength
        {
            // Read from the shared AppViewModel on each access rather than cached.
            get { return AppViewModel.Instance.MaxLabelFileNameLength; }
        }

        /// <summary>
        /// 文件扩展名
        /// </summary>
        public string Extension
        {
            get
            {
                // A path without an extension falls back to the app's label file extension. A
                // configured value without a leading dot, such as "lbl", becomes ".lbl".
                var extension = Path.GetExtension(FullPath);
                if (String.IsNullOrEmpty(extension))
                    extension = AppViewModel.Instance.LabelFileExtension;
                if (!extension.StartsWith("."))
                    extension = "." + extension;
                return extension;
            }
        }

        /// <summary>
        /// 最后修改时间
        /// </summary>
        public string Time
        {
            // The value comes from the model's LastAccessTime string, despite the summary.
            get { return _model.LastAccessTime; }
            protected set
            {
                if (_model.LastAccessTime != value)
                {
                    _model.LastAccessTime = value;
                    OnPropertyChanged(() => Time);
                }

                // The name-based notice is raised even when the value is unchanged.
                OnPropertyChanged("Time");
            }
        }

        /// <summary>
        /// 图标路径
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

        public string PreviewImagePath
        {
            get { return _model.PreviewImagePath; }
            protected set
            {
                // A new path drops the cached ImageSource, so the next PreviewImage read loads the
                // image from the new path.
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
        public ImageSource PreviewImage
        {
            get
            {
                // The image is loaded lazily on first read. A failed load is logged and leaves the
                // cache null, so the next read tries again.
                if (_previewImage == null)
                {
                    try
                    {
                        _previewImage = ImageUtil.GetImageSource(PreviewImagePath);
                    }
                    catch (Exception e) { LogUtil.Log(e); }
                }
                return _previewImage;
            }
            set
            {
                if (_previewImage == value)
                    return;

                // Setting the image replaces the cache directly. Dispose later closes its stream
                // only if it is a BitmapImage with a StreamSource.
                _previewImage = value;
                OnPropertyChanged("PreviewImage");
                OnPropertyChanged(() => PreviewImage);
            }
        }
        public double Width
        {
            get { return _model.Width; }
        }
        public double Height
        {
            get { return _model.Height; }
        }

        #endregion

        #region IDisposable ==============================

        public void Dispose()
        {
            try
            {
                // Closes the stream behind a BitmapImage preview, if it has one, and drops the
                // cache. A later PreviewImage read reloads from PreviewImagePath. A second call
                // finds the cache null and does nothing.
                if (_previewImage != null)
                {
                    BitmapImage bitmap = _previewImage as BitmapImage;
                    if (bitmap != null && bitmap.StreamSource != null)
                    {
                        Stream stream = bitmap.StreamSource;
                        stream.Close();
                        stream.Dispose();
                    }
                    _previewImage = null;
                }
            }
            catch (Exception e) { LogUtil.Log(e); }
        }

        #endregion

        #region Initialize ==============================

        protected void Initialize()
        {
            // The work runs as a separate task started with Task.Factory.StartNew, so the
            // constructor returns before the template is read. The task writes the model's fields
            // and raises property notices from that task.
            Task.Factory.StartNew(() =>
            {
                // The width, height and preview path are captured first, so the end of the task
                // can tell whether reading the template changed any of them.
                double width = Width;
                double height = Height;
                string previewImage = PreviewImagePath;
                try
                {
                    // A missing file or a null template returns from the task before the change
                    // check, so nothing is saved in those cases.
                    if (!File.Exists(FullPath))
                        return;

                    Template template = JsonUtil.Read<Template>(FullPath);
                    if (template == null)
                        return;
                    _model.Width = template.tWidth;
                    _model.Height = template.tHeight;
                    // For tube series, the width becomes the first paragraph's length instead of
                    // the template width. The height stays as tHeight.
                    if (TemplateApi.IsTubeSeries(template.series))
                    {
                        if (template.templateTubeParagraph != null && template.templateTubeParagraph.Count > 0)
                        {
                            _model.Width = template.templateTubeParagraph.First().paragraphLength;
                        }
                    }

                    CacheImage(template);
                }
                catch (Exception e) { LogUtil.Log(e); }
                // The check also runs after a caught exception, so changes made before the failure
                // are still saved.
                if (width != Width || height != Height || previewImage != PreviewImagePath)
                {
                    Save();
                }
            });
        }

        /// <summary>
        /// 缓存云图片
        /// </summary>
        /// <param name="template"></param>
        protected void CacheImage(Template template = null)
        {
            // Tries three preview sources in order: the record's own preview path, the template's
            // tPreviewImage, and finally a newly rendered preview. A remote image is downloaded
            // through CloudImage for the current user and replaced by its local path.
            try
            {
                #region 预览图
                string previewImage = PreviewImagePath;
                if (!String.IsNullOrWhiteSpace(previewImage))
                {
                    CloudImage cloudImage = new CloudImage(previewImage, AppViewModel.Instance.GetCurrentUserId());
                    cloudImage.Download();
                    previewImage = cloudImage.LocalPath;
                    // The record's path becomes the local path whether or not that file now
                    // exists. The existence check comes later.
                    PreviewImagePath = previewImage;
                }
                #endregion
                // With no template passed in, it is read from FullPath. If that yields null, only
                // the record's own preview has been resolved.
                if (template == null)
                {
                    template = JsonUtil.Read<Template>(FullPath);
                    if (template == null)
                        return;
                }
                #region tPreviewImage
                string previewImage2 = template.tPreviewImage;
                if (!String.IsNullOrWhiteSpace(previewImage2))
                {
                    CloudImage cloudImage2 = new CloudImage(previewImage2, AppViewModel.Instance.GetCurrentUserId());
                    cloudImage2.Download();
                    previewImage2 = cloudImage2.LocalPath;
                    // The template's image replaces the record's preview only if its local file
                    // exists.
                    if (File.Exists(previewImage2))
                        PreviewImagePath = previewImage2;
                }
                #endregion

                // A preview is rendered only when neither local file exists. The LabelViewModel is
                // built inside UIAction.STARun and read after it returns. If it was not assigned,
                // the null access is caught and logged.
                if (!File.Exists(previewImage) && !File.Exists(previewImage2))
                {
                    LabelInfo label = template.ToLabelInfo();
                    LabelViewModel viewmodel = null;
                    UIAction.STARun(() =>
                        {
                            viewmodel = new LabelViewModel(label);
                            viewmodel.PreviewImagePath = viewmodel.BuildPreviewImage();
                        });
                    PreviewImagePath = viewmodel.PreviewImagePath;
                }
            }
            catch (Exception e) { LogUtil.Log(e); }
        }

        protected void Save()
        {
            // Called after the background refresh and after a rename, so changed paths, sizes or
            // previews reach the saved recent-files list.
            FileManager.SaveLatestFiles();
        }

        #endregion

        #region Commands ==============================

        /// <summary>
        /// 打开文件位置命令
        /// </summary>
        public ICommand LocationCommand
        {
            // Each read creates a new RelayCommand. This is why the property setters raise notices
            // for the command names.
            get { return new RelayCommand(Location); }
        }
        /// <summary>
        /// 打开文件位置
        /// </summary>
        public void Location()
        {
            try
            {
                string filepath = FullPath;
                // A missing file shows a localized message and is removed from the recent list
                // instead of being revealed.
                if(!File.Exists(filepath))
                {
                    CustomMessageBox.Show(ResourceUtil.GetString("Home.Option.ContentMenu.Open.RecentFiles.NotExist"));
                    FileManager.RemoveLatestFile(filepath);
                    return;
                }
                FileUtil.LocationFile(filepath);
            }
            catch(Exception e) { LogUtil.Log(e); }
        }

        /// <summary>
        /// 判断是否已打开
        /// </summary>
        /// <returns></returns>
        public bool IsOpened()
        {
            try
            {
                // Matches opened labels by exact path string. Any exception is logged and gives
                // false.
                return AppViewModel.Instance.GetOpenedLabels()
                    .FirstOrDefault(l => l.FilePath == FullPath) != null;
            }
            catch (Exception e) { LogUtil.Log(e); return false; }
        }

        /// <summary>
        /// 打开文件命令
        /// </summary>
        public ICommand OpenCommand
        {
            get { return new RelayCommand(Open); }
        }
        /// <summary>
        /// 打开文件
        /// </summary>
        public void Open()
        {
            try
            {
                string filepath = this.FullPath;
                // Uses the same missing-file handling as Location. An existing file is passed to
                // AppViewModel to open as a label.
                if(!File.Exists(filepath))
                {
                    CustomMessageBox.Show(ResourceUtil.GetString("Home.Option.ContentMenu.Open.RecentFiles.NotExist"));
                    FileManager.RemoveLatestFile(filepath);
                    return;
                }
                AppViewModel.Instance.OpenLabel(filepath);
            }
            catch (Exception e) { LogUtil.Log(e); }
        }

        /// <summary>
        /// 重命名文件命令
        /// </summary>
        public ICommand RenameCommand
        {
            get { return new RelayCommand(Rename); }
        }
        /// <summary>
        /// 重命名文件
        /// </summary>
        public void Rename()
        {
            try
            {
                // This only enters edit mode. The edited name is applied later by StartRename.
                IsNameEditing = true;
            }
            catch (Exception e) { LogUtil.Log(e); }
        }

        /// <summary>
        /// 开始重命名文件命令
        /// </summary>
        public ICommand StartRenameCommand
        {
            get { return new RelayCommand(StartRename); }
        }
        /// <summary>
        /// The name last known to match the file on disk. It is restored into Name whenever a
        /// rename is rejected or fails.
        /// </summary>
        string _lastName;
        /// <summary>
        /// 开始重命名文件
        /// </summary>
        public void StartRename()
        {
            try
            {
                string filepath = FullPath;
                // An unchanged name returns at once, and the finally block still ends edit mode.
                if (_lastName == Name)
                    return;
                // Blank or invalid names are reverted silently rather than reported.
                if (String.IsNullOrWhiteSpace(Name))
                {
                    Name = _lastName;
                    return;
                }
                if (!FileUtil.IsValidFileName(Name))
                {
                    Name = _lastName;
                    return;
                }
                string extension = Extension;
                if (String.IsNullOrEmpty(extension))
                    extension = Path.GetExtension(filepath);
                // For example, Name "report" with Extension ".json" gives "report.json". The new
                // full path is then built from the old file's folder.
                string newFileName = String.Format("{0}{1}", Name, extension);
                // If the disk rename fails, the old name comes back and no record or label is
                // touched.
                if (!FileUtil.RenameFile(filepath, newFileName))
                {
                    Name = _lastName;
                    return;
                }

                // Once the disk rename has succeeded, failures in this block are only logged.
                // _lastName still advances, because the file now has the new name.
                try
                {
                    string newFilePath = Path.Combine(Path.GetDirectoryName(filepath), newFileName);
                    FullPath = newFilePath;
                    this.Save();

                    // Opened labels that still point at the old path are moved to the new path and
                    // retitled with the new name.
                    var labels = AppViewModel.Instance.GetOpenedLabels().Where(l => l.FilePath == filepath);
                    if (labels != null)
                    {
                        foreach (var label in labels)
                        {
                            label.FilePath = newFilePath;
                            label.Title = Name;
                        }
                    }
                }
                catch (Exception e) { LogUtil.Log(e); }
                _lastName = Name;
            }
            catch(Exception e)
            { LogUtil.Log(e); Name = _lastName; }
            finally
            {
                // Edit mode ends here whether the rename succeeded, was rejected or threw.
                if (IsNameEditing)
                    IsNameEditing = false;
            }
        }

        /// <summary>
        /// 打印命令
        /// </summary>
        public ICommand PrintCommand
        {
            get { return new RelayCommand(Print); }
        }
        /// <summary>
        /// 打印
        /// </summary>
        public void Print()
        {
            try
            {
                // Gets a label view model for the path from AppViewModel and passes it straight to
                // PrintNow. A null result means nothing is printed.
                var viewmodel = AppViewModel.Instance.GetLabelViewModelForOpen(FullPath, false, true);
                if (viewmodel == null)
                    return;
                Commands.PrintNow(viewmodel);
            }
            catch (Exception e) { LogUtil.Log(e); }
        }

        /// <summary>
        /// 删除命令
        /// </summary>
        public ICommand DeleteCommand
        {
            get { return new RelayCommand(DeleteDialog); }
        }
        /// <summary>
        /// 删除
        /// </summary>
        public void DeleteDialog()
        {
            try
            {
                string path = FullPath;
                var dialog = new DeleteLocalFileDialogView();
                // Only an OK result deletes. The dialog's option decides whether the file on disk
                // goes too, and a null option counts as unchecked.
                if (dialog.ShowDialog() == MessageBoxResult.OK)
                    Delete(dialog.IsCheckedOption == true);
            }
            catch (Exception e) { LogUtil.Log(e); }
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="isDeleteFile">是否删除源文件，默认false(false表示只删除记录)</param>
        public void Delete(bool isDeleteFile = false)
        {
            try
            {
                // The record is removed from the recent list before the disk delete. If deleting
                // the file then fails, the entry is still gone and the error is logged.
                string path = FullPath;
                FileManager.RemoveLatestFile(path);
                if (isDeleteFile)
                    FileUtil.DeleteFile(path);
            }
            catch (Exception e) { LogUtil.Log(e); }
        }

        #endregion
    }
}
