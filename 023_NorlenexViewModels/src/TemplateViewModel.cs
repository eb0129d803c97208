/*
 * A view model for one label template entry in a template list, where the entry is public or
 * private depending on Owner. It builds a preview image once, either by downloading a cloud
 * preview or by rendering one from the template JSON at DetailInfoFilePath. Its commands open the
 * template in an editor tab, save a public template to cloud storage, export it to a chosen file,
 * rename a private template's file, and delete a private entry. The commands share the application
 * singletons in AppViewModel.Instance (tabs, template lists, user). To load a template, the JSON
 * is deserialized to Template, converted with TemplateConvert to LabelInfo, and wrapped in a
 * LabelViewModel.
 */
using Norlenex.Cloud;
using Norlenex.Documents.ViewModels;
using Norlenex.Models;
using Norlenex.Templates;
using Norlenex.Templates.Mobile;
using Norlenex.ViewModels.Files;
using Norlenex.ViewModels.Navigates;
using Norlenex.ViewModels.Options;
using Norlenex.WebApi;
using Norlenex.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Utils;
using Utils.MVVM;
using Microsoft.Win32;
using System.IO;
using System.Threading.Tasks;
using WPF.Views;
using WPF.Windows;

namespace Norlenex.ViewModels
{
    /// <summary>
    /// Each command getter returns a new RelayCommand, so setters raise PropertyChanged for the
    /// command names; bound controls then read the getter again and pick up a new command object.
    /// </summary>
    public class TemplateViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// Re-entry guard for CloudStorage. It is set before the asynchronous cloud save and
        /// cleared in that work's finally block, or on an early exit or exception; a call made
        /// while it is set returns at once.
        /// </summary>
        private bool _isInCloudStorage = false;

        /// <summary>
        /// Re-entry guard for Download. It is cleared when the label can't be built, when the save
        /// dialog is cancelled, when the background save finishes, or when an exception is caught.
        /// </summary>
        private bool _isDownloading = false;

        /// <summary>
        /// 背景图（Cloud Storage 文件标识）
        /// </summary>
        private string _backgroundImage;

        /// <summary>
        /// 上一次的名称
        /// </summary>
        private string _lastName;

        /// <summary>
        /// 预览图路径
        /// </summary>
        private string _previewImagePath;

        #region ClientType
        /// <summary>
        /// 客户端类型
        /// </summary>
        private ClientType? _clientType;

        /// <summary>
        /// 客户端类型（默认为 Norlenex）
        /// </summary>
        public ClientType? ClientType
        {
            get
            {
                return _clientType;
            }
            set
            {
                // Comparison on the nullable enum, so setting the same value, including null over
                // null, raises no notification.
                if (_clientType == value)
                {
                    return;
                }
                _clientType = value;
                OnPropertyChanged("ClientType");
            }
        }
        #endregion

        #region Info
        /// <summary>
        /// Info
        /// </summary>
        private Templates.SimpleTemplateInfo _info;

        /// <summary>
        /// Info
        /// </summary>
        public Templates.SimpleTemplateInfo Info
        {
            get
            {
                return _info;
            }
            private set
            {
                // object.Equals also covers null on either side, so replacing null with null
                // raises nothing.
                if (object.Equals(_info, value))
                {
                    return;
                }
                // The setter is private; Info is assigned only by the info constructor and by
                // CacheImage's lookup in a template list.
                _info = value;
                OnPropertyChanged("Info");
            }
        }
        #endregion

        #region PrinterSeries
        /// <summary>
        /// 适用机型系列
        /// </summary>
        private string _printerSeries;

        /// <summary>
        /// 适用机型系列
        /// </summary>
        public string PrinterSeries
        {
            get
            {
                return _printerSeries;
            }
            set
            {
                // Ordinal comparison; the comma-separated value is parsed by GetSeriesTypes.
                if (string.Equals(_printerSeries, value, StringComparison.Ordinal))
                {
                    return;
                }
                _printerSeries = value;
                OnPropertyChanged("PrinterSeries");
            }
        }
        #endregion

        #region LocalGuid
        /// <summary>
        /// 本地标识
        /// </summary>
        private string _localGuid;

        /// <summary>
        /// 本地标识
        /// </summary>
        public string LocalGuid
        {
            get
            {
                return _localGuid;
            }
            set
            {
                if (string.Equals(_localGuid, value, StringComparison.Ordinal))
                {
                    return;
                }
                _localGuid = value;
                // LocalGuid is the key GetOpenedPrivateLabels and Delete match against, so the
                // command properties are re-announced before LocalGuid itself.
                OnPropertyChanged("AddFolderCommand");
                OnPropertyChanged("OpenWithParaCommand");
                OnPropertyChanged("OpenCommand");
                OnPropertyChanged("CloudStorageCommand");
                OnPropertyChanged("DownloadCommand");
                OnPropertyChanged("StartRenameCommand");
                OnPropertyChanged("DeleteCommand");
                OnPropertyChanged("LocalGuid");
            }
        }
        #endregion

        #region Owner
        /// <summary>
        /// 所属者
        /// </summary>
        private string _owner;

        /// <summary>
        /// 所属者
        /// </summary>
        public string Owner
        {
            get
            {
                return _owner;
            }
            set
            {
                if (string.Equals(_owner, value, StringComparison.Ordinal))
                {
                    return;
                }
                _owner = value;
                // IsPublic has no backing field and is computed from Owner, so it must be
                // announced here; most commands branch on IsPublic.
                OnPropertyChanged("IsPublic");
                OnPropertyChanged("AddFolderCommand");
                OnPropertyChanged("OpenWithParaCommand");
                OnPropertyChanged("OpenCommand");
                OnPropertyChanged("CloudStorageCommand");
                OnPropertyChanged("DownloadCommand");
                OnPropertyChanged("StartRenameCommand");
                OnPropertyChanged("DeleteCommand");
                OnPropertyChanged("Owner");
            }
        }
        #endregion

        #region Width
        /// <summary>
        /// 宽度（毫米）
        /// </summary>
        private double _width;

        /// <summary>
        /// 宽度（毫米）
        /// </summary>
        public double Width
        {
            get
            {
                return _width;
            }
            set
            {
                // Exact double comparison: any differing value raises, through both the string
                // overload and the expression overload of OnPropertyChanged.
                if (_width != value)
                {
                    _width = value;
                    OnPropertyChanged("Width");
                    this.OnPropertyChanged(() => Width);
                }
            }
        }
        #endregion

        #region Height
        /// <summary>
        /// 高度（毫米）
        /// </summary>
        private double _height;

        /// <summary>
        /// 高度（毫米）
        /// </summary>
        public double Height
        {
            get
            {
                return _height;
            }
            set
            {
                // Same exact comparison and double notification as Width.
                if (_height != value)
                {
                    _height = value;
                    OnPropertyChanged("Height");
                    this.OnPropertyChanged(() => Height);
                }
            }
        }
        #endregion

        #region DetailInfoFilePath
        /// <summary>
        /// 详情资源路径
        /// </summary>
        private string _detailInfoFilePath;

        /// <summary>
        /// 详情资源路径
        /// </summary>
        public string DetailInfoFilePath
        {
            get
            {
                return _detailInfoFilePath;
            }
            private set
            {
                if (string.Equals(_detailInfoFilePath, value, StringComparison.Ordinal))
                {
                    return;
                }
                // Only the constructors set this path; it points at the template JSON read by
                // CacheImage, Open, OpenWithPara, GetLabelViewModel, CloudStorage and Download.
                _detailInfoFilePath = value;
                OnPropertyChanged("AddFolderCommand");
                OnPropertyChanged("OpenWithParaCommand");
                OnPropertyChanged("OpenCommand");
                OnPropertyChanged("CloudStorageCommand");
                OnPropertyChanged("DownloadCommand");
                OnPropertyChanged("StartRenameCommand");
                OnPropertyChanged("DetailInfoFilePath");
            }
        }
        #endregion

        #region FilePath
        /// <summary>
        /// 本地路劲
        /// </summary>
        private string _filePath;

        /// <summary>
        /// 本地路劲
        /// </summary>
        public string FilePath
        {
            get
            {
                return _filePath;
            }
            set
            {
                if (string.Equals(_filePath, value, StringComparison.Ordinal))
                {
                    return;
                }
                _filePath = value;
                // IsExistLocal and Extension are computed from FilePath and have no fields, so
                // their change must be raised here together with every command that reads the
                // path.
                OnPropertyChanged("IsExistLocal");
                OnPropertyChanged("DeleteCommand");
                OnPropertyChanged("Extension");
                OnPropertyChanged("StartRenameCommand");
                OnPropertyChanged("LocationCommand");
                OnPropertyChanged("AddFolderCommand");
                OnPropertyChanged("OpenWithParaCommand");
                OnPropertyChanged("OpenCommand");
                OnPropertyChanged("CloudStorageCommand");
                OnPropertyChanged("DownloadCommand");
                OnPropertyChanged("FilePath");
                this.OnPropertyChanged(() => FilePath);
                this.OnPropertyChanged(() => IsExistLocal);
            }
        }
        #endregion

        #region IsExistLocal
        /// <summary>
        /// 判断是否本地存在
        /// </summary>
        public bool IsExistLocal
        {
            get
            {
                // File.Exists returns false for a null or empty path, so an entry without a local
                // file reports false rather than throwing.
                return File.Exists(FilePath);
            }
        }
        #endregion

        #region Name
        /// <summary>
        /// 名称
        /// </summary>
        private string _name;

        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // The string != operator compares values, so setting an equal string raises
                // nothing.
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("StartRenameCommand");
                    OnPropertyChanged("Name");
                    this.OnPropertyChanged(() => Name);
                }
            }
        }
        #endregion

        #region IsNameEditing
        /// <summary>
        /// 是否名称编辑中
        /// </summary>
        private bool _isNameEditing;

        /// <summary>
        /// 是否名称编辑中
        /// </summary>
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
                // Set to true by Rename and reset to false in the finally block of StartRename.
                _isNameEditing = value;
                OnPropertyChanged("StartRenameCommand");
                OnPropertyChanged("IsNameEditing");
                this.OnPropertyChanged(() => IsNameEditing);
            }
        }
        #endregion

        #region MaxFilenameLength
        /// <summary>
        /// 文件名最大长度
        /// </summary>
        public int MaxFilenameLength
        {
            get
            {
                // Reads the application-wide limit on every access; no notification is raised when
                // that limit changes.
                return AppViewModel.Instance.MaxLabelFileNameLength;
            }
        }
        #endregion

        #region Extension
        /// <summary>
        /// 文件后缀
        /// </summary>
        public string Extension
        {
            get
            {
                // Path.GetExtension returns an empty string when the path has no extension and
                // null when FilePath is null; both fall back to the application's label extension.
                // For example, "C:\t\Box.abc" gives ".abc", and a null path with a
                // LabelFileExtension of "abc" gives ".abc".
                string ext = Path.GetExtension(FilePath);
                if (string.IsNullOrEmpty(ext))
                {
                    ext = AppViewModel.Instance.LabelFileExtension;
                }
                // The configured extension may lack its dot, so one is added; the result always
                // starts with ".".
                if (!ext.StartsWith("."))
                {
                    ext = "." + ext;
                }
                return ext;
            }
        }
        #endregion

        #region PreviewImage
        /// <summary>
        /// 预览图
        /// </summary>
        private ImageSource _previewImage;

        /// <summary>
        /// 预览图
        /// </summary>
        public ImageSource PreviewImage
        {
            get
            {
                return _previewImage;
            }
            set
            {
                // Reference comparison; assigning the same ImageSource instance again raises
                // nothing.
                if (_previewImage != value)
                {
                    _previewImage = value;
                    OnPropertyChanged("DeleteCommand");
                    OnPropertyChanged("PreviewImage");
                    this.OnPropertyChanged(() => PreviewImage);
                }
            }
        }
        #endregion

        #region IsPublic
        /// <summary>
        /// 公共模版
        /// </summary>
        public bool IsPublic
        {
            get
            {
                // The string Equals instance call with a null Owner returns false, so an entry
                // with no owner is treated as private.
                return DataOwner.Public.Equals(Owner, StringComparison.OrdinalIgnoreCase);
            }
        }
        #endregion

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="owner">所属者</param>
        /// <param name="name">名称</param>
        /// <param name="detailInfoFilePath">详情资源路径</param>
        /// <param name="previewImagePath">预览图（Cloud Storage 文件标识）</param>
        /// <param name="backgroundImage">背景图（Cloud Storage 文件标识）</param>
        public TemplateViewModel(string owner, string name, string detailInfoFilePath, string previewImagePath, string backgroundImage)
        {
            // The property setters run here, so the values pass through their equality checks and
            // notifications even during construction.
            Owner = owner;
            Name = name;
            // _lastName is the baseline that StartRename compares against and restores on a
            // rejected or failed rename.
            _lastName = Name;
            _previewImagePath = previewImagePath;
            DetailInfoFilePath = detailInfoFilePath;
            _backgroundImage = backgroundImage;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="owner">所属者</param>
        /// <param name="info">简略信息</param>
        /// <param name="detailInfoFilePath">详情资源路径</param>
        public TemplateViewModel(string owner, SimpleTemplateInfo info, string detailInfoFilePath)
        {
            // info is dereferenced right away through Info.Name, so this constructor needs a
            // non-null info.
            Owner = owner;
            Info = info;
            Name = Info.Name;
            _lastName = Name;
            _previewImagePath = info.PreviewImage;
            DetailInfoFilePath = detailInfoFilePath;
            _backgroundImage = info.BackgroundImage;
        }

        /// <summary>
        /// 析构函数
        /// </summary>
        ~TemplateViewModel()
        {
            // The finalizer reuses Dispose, which only releases the preview image.
            Dispose();
        }
        #endregion

        #region Dispose

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Only a BitmapImage built from a stream has a StreamSource; images loaded another way
            // skip the close. The field is cleared directly, bypassing the setter, so no
            // PropertyChanged is raised. A second call finds the field null and does nothing.
            try
            {
                // 释放图片，关闭并释放图片的流
                if (_previewImage != null)
                {
                    BitmapImage img = _previewImage as BitmapImage;
                    if (img != null)
                    {
                        if (img.StreamSource != null)
                        {
                            Stream stream = img.StreamSource;
                            stream.Close();
                            stream.Dispose();
                        }
                    }
                    _previewImage = null;
                }
            }
            catch (Exception exc)
            {
                LogUtil.Log(exc);
            }
        }
        #endregion

        #region GetSeriesTypes

        /// <summary>
        /// 获取适用机型系类
        /// </summary>
        public List<int> GetSeriesTypes()
        {
            // Splits PrinterSeries on commas and keeps each piece that parses as an int.
            // int.TryParse allows surrounding whitespace, so "1, 2,x" yields [1, 2]. Duplicates
            // are kept, and a null or blank value gives an empty list.
            List<int> seriesTypes = new List<int>();
            if (!string.IsNullOrWhiteSpace(PrinterSeries))
            {
                int series;
                foreach (var item in PrinterSeries.Split(','))
                {
                    if (int.TryParse(item, out series))
                    {
                        seriesTypes.Add(series);
                    }
                }
            }
            return seriesTypes;
        }
        #endregion

        #region 私有函数

        #region CacheImage
        /// <summary>
        /// 缓存图片
        /// </summary>
        public void CacheImage()
        {
            // Returns early once a preview exists, so the image is built only once, or again after
            // Dispose clears it.
            try
            {
                if (PreviewImage != null)
                {
                    return;
                }
                ImageSource src = null;
                // The cloud preview is tried first: the file is downloaded through CloudImage and
                // loaded from its local path.
                if (!string.IsNullOrWhiteSpace(_previewImagePath))
                {
                    CloudImage img = new CloudImage(_previewImagePath, Owner);
                    img.Download();
                    src = ImageUtil.GetImageSource(img.LocalPath);
                }
                // Falls back to rendering when there is no cloud preview identifier or the
                // downloaded image could not be loaded; without the template JSON there is nothing
                // to render, so the method stops.
                if (src == null)
                {
                    if (!File.Exists(DetailInfoFilePath))
                    {
                        return;
                    }
                    Template template = JsonUtil.Deserialize<Template>(File.ReadAllText(DetailInfoFilePath, Encoding.UTF8));
                    LabelInfo label = TemplateConvert.ToLabelInfo(template);
                    LabelViewModel vm = null;
                    // The label view model is created and its preview rendered inside
                    // UIAction.STARun; the path it produces is read back on the next line through
                    // the captured vm.
                    UIAction.STARun(() =>
                    {
                        vm = new LabelViewModel(label);
                        vm.PreviewImagePath = vm.BuildPreviewImage();
                    });
                    // The rendered path replaces the old identifier, so the template and its info
                    // written below point at the new image.
                    _previewImagePath = vm.PreviewImagePath;
                    // 官方模版，修改保存路径
                    if (IsPublic)
                    {
                        // When no info was passed in, it is looked up in the public list by the
                        // deserialized template; if none is found, the preview path is set on the
                        // template but nothing is saved.
                        if (Info == null)
                        {
                            Info = AppViewModel.Instance.PublicTemplateList.TryGetInfo(template);
                        }
                        // The path is stored in both the template and its info before
                        // SaveLocalData and SaveInfoList write them out, so later loads find the
                        // preview without rendering again.
                        template.tPreviewImage = _previewImagePath;
                        if (Info != null)
                        {
                            Info.PreviewImage = _previewImagePath;
                            AppViewModel.Instance.PublicTemplateList.SaveLocalData(template, Info);
                            AppViewModel.Instance.PublicTemplateList.SaveInfoList();
                        }
                    }
                    // 私人模版，修改保存路径
                    else
                    {
                        if (Info == null)
                        {
                            // Same lookup and persistence as the public branch, but against the
                            // private template list.
                            Info = AppViewModel.Instance.PrivateTemplateList.TryGetInfo(template);
                        }
                        template.tPreviewImage = _previewImagePath;
                        if (Info != null)
                        {
                            Info.PreviewImage = _previewImagePath;
                            AppViewModel.Instance.PrivateTemplateList.SaveLocalData(template, Info);
                            AppViewModel.Instance.PrivateTemplateList.SaveInfoList();
                        }
                    }
                    // Loads the image rendered above; if it can't be loaded, src stays null.
                    src = ImageUtil.GetImageSource(_previewImagePath);
                }
                // A null src leaves PreviewImage null, so the next CacheImage call tries again.
                PreviewImage = src;
                if (!string.IsNullOrWhiteSpace(_backgroundImage))
                {
                    // The background image is fetched ahead of time, so GetLabelViewModel finds it
                    // on disk and needs no background download.
                    new CloudImage(_backgroundImage, Owner).Download();
                }
            }
            catch (Exception exc)
            {
                // Any failure is logged, and PreviewImage keeps whatever value it had.
                LogUtil.Log(exc);
            }
        }
        #endregion

        /// <summary>
        /// 所在目录
        /// </summary>
        public ICommand LocationCommand
        {
            get
            {
                return new RelayCommand(Location);
            }
        }

        /// <summary>
        /// 所在目录
        /// </summary>
        public void Location()
        {
            try
            {
                // Reveals the local label file through FileUtil.LocationFile, but only when that
                // file exists on disk.
                string labelFilePath = FilePath;
                //判断本地是否已下载模板
                if (!File.Exists(labelFilePath))
                {
                    return;
                }
                FileUtil.LocationFile(labelFilePath);
            }
            catch (Exception exc)
            {
                LogUtil.Log(exc);
            }
        }

        /// <summary>
        /// 添加文件夹
        /// </summary>
        public ICommand AddFolderCommand
        {
            get
            {
                // Executes Open.
                return new RelayCommand(Open);
            }
        }

        /// <summary>
        /// 添加文件夹
        /// </summary>
        public void AddFolder()
        {
        }

        /// <summary>
        /// 打开（携带参数）
        /// </summary>
        public ICommand OpenWithParaCommand
        {
            get
            {
                // The command parameter is passed through as the Window to close after opening.
                return new RelayCommand<Window>(OpenWithPara);
            }
        }

        /// <summary>
        /// 打开（携带参数）
        /// </summary>
        public void OpenWithPara(Window window)
        {
            //模板文件件不存在
            if (!File.Exists(DetailInfoFilePath))
            {
                // Same flow as Open, with one addition: once one of the tab branches has run, the
                // given window is closed.
                return;
            }
            try
            {
                // With allowEditorVM true, an open private tab that has changes is returned as it
                // is, and an unchanged one is replaced by a fresh copy read from disk; see
                // GetLabelViewModel.
                LabelViewModel label = GetLabelViewModel(true, false);
                if (label == null)
                {
                    return;
                }
                if (IsPublic)
                {
                    // A public template is always added as a new tab, so it can be opened more
                    // than once.
                    AppViewModel.Instance.AddLabel(label);
                }
                else
                {
                    LabelViewModel oldLabel = GetOpenedPrivateLabels().FirstOrDefault();
                    if (oldLabel == null)
                    {
                        AppViewModel.Instance.AddLabel(label);
                    }
                    else if (oldLabel.IsChanged)
                    {
                        // The returned label is the open tab itself here, so that tab is selected
                        // and its unsaved edits are kept.
                        oldLabel.IsSelected = true;
                    }
                    else
                    {
                        // The unchanged tab is removed and the freshly loaded label takes its
                        // place.
                        AppViewModel.Instance.TabItems.Remove(oldLabel);
                        AppViewModel.Instance.AddLabel(label);
                        label.IsSelected = true;
                    }
                }
                // The window is closed only after a successful open; missing files, a null label
                // and exceptions leave it open.
                if (window != null)
                {
                    window.Close();
                }
            }
            catch (Exception exc)
            {
                LogUtil.Log(exc);
            }
        }

        /// <summary>
        /// 打开
        /// </summary>
        public ICommand OpenCommand
        {
            get
            {
                return new RelayCommand(Open);
            }
        }

        /// <summary>
        /// 打开
        /// </summary>
        public void Open()
        {
            //模板文件件不存在
            if (!File.Exists(DetailInfoFilePath))
            {
                return;
            }
            try
            {
                // See OpenWithPara for how each branch behaves; this version closes no window.
                LabelViewModel label = GetLabelViewModel(true, false);
                if (label == null)
                {
                    return;
                }
                if (IsPublic)
                {
                    AppViewModel.Instance.AddLabel(label);
                }
                else
                {
                    LabelViewModel oldLabel = GetOpenedPrivateLabels().FirstOrDefault();
                    if (oldLabel == null)
                    {
                        AppViewModel.Instance.AddLabel(label);
                    }
                    else if (oldLabel.IsChanged)
                    {
                        oldLabel.IsSelected = true;
                    }
                    else
                    {
                        AppViewModel.Instance.TabItems.Remove(oldLabel);
                        AppViewModel.Instance.AddLabel(label);
                        label.IsSelected = true;
                    }
                }
            }
            catch (Exception exc)
            {
                LogUtil.Log(exc);
            }
        }

        /// <summary>
        /// 获取打开的非官方模板标签
        /// </summary>
        private IEnumerable<LabelViewModel> GetOpenedPrivateLabels()
        {
            // Matches open labels whose DataInfo Guid or CloudGuid equals this entry's LocalGuid.
            // The query is lazy, so it reads the current tabs each time it is enumerated.
            return AppViewModel.Instance.GetOpenedLabels().Where(l => l.DataInfo != null && (l.DataInfo.Guid == LocalGuid || l.DataInfo.CloudGuid == LocalGuid));
        }

        /// <summary>
        /// 获取标签
        /// </summary>
        /// <param name="allowEditorVM">允许从编辑器获取标签视图模型</param>
        /// <param name="forceEditorVM">强制从编辑器获取标签视图模型</param>
        public LabelViewModel GetLabelViewModel(bool allowEditorVM = false, bool forceEditorVM = false)
        {
            //模板文件件不存在
            if (!File.Exists(DetailInfoFilePath))
            {
                // A missing template file returns null; every caller treats null as nothing to do.
                return null;
            }
            try
            {
                LabelViewModel vm = null;
                Template template = JsonUtil.Deserialize<Template>(File.ReadAllText(DetailInfoFilePath, Encoding.UTF8));
                if (IsPublic)
                {
                    // Clearing LocalGuid on a public entry raises the command notifications. The
                    // label's Guid is also cleared below, so the opened copy carries no local
                    // identity.
                    LocalGuid = string.Empty;
                }
                else
                {
                    // A private template takes this entry's LocalGuid, so the resulting label
                    // matches this entry's open tabs and list record.
                    template.LocalGuid = LocalGuid;
                }
                LabelInfo label = TemplateConvert.ToLabelInfo(template);
                if (!string.IsNullOrWhiteSpace(_backgroundImage))
                {
                    CloudImage img = new CloudImage(_backgroundImage, Owner);
                    // The local path is assigned even before the file exists. When it is missing,
                    // it is downloaded in the background and the label then raises BackgroundImage
                    // so the view reloads it. vm is captured by the closure, so the notification
                    // reaches the view model assigned further down if it is set by the time the
                    // download ends.
                    label.BackgroundImage = img.LocalPath;
                    if (!File.Exists(label.BackgroundImage))
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                img.Download();
                                if (vm != null)
                                {
                                    vm.OnPropertyChanged("BackgroundImage");
                                }
                            }
                            catch (Exception exc)
                            {
                                LogUtil.Log(exc);
                            }
                        });
                    }
                }
                if (IsPublic)
                {
                    label.Guid = string.Empty;
                    // A public template opens under the printer series that is currently selected
                    // in the application.
                    label.SeriesID = AppViewModel.Instance.CurrentPrinterSeries;
                    vm = new LabelViewModel(label);
                }
                else
                {
                    // Trace for the private branch. No open tab, or allowEditorVM false: a new
                    // view model is built. Open and unchanged, with forceEditorVM false: a new
                    // view model is built. Open and changed, or forceEditorVM true: the open tab's
                    // view model is returned unchanged.
                    vm = GetOpenedPrivateLabels().FirstOrDefault();
                    if (vm == null || !allowEditorVM)
                    {
                        SimpleTemplateInfo sinfo = AppViewModel.Instance.PrivateTemplateList.TryGetInfo(template);
                        bool isChanged = false;
                        // A template with no record in the private list gets an empty Guid and
                        // IsChanged true, so the editor treats it as unsaved.
                        if (sinfo == null)
                        {
                            label.Guid = string.Empty;
                            isChanged = true;
                        }
                        vm = new LabelViewModel(label, sinfo)
                        {
                            FilePath = FilePath,
                            IsChanged = isChanged
                        };
                    }
                    else if (!vm.IsChanged && !forceEditorVM)
                    {
                        SimpleTemplateInfo sinfo = AppViewModel.Instance.PrivateTemplateList.TryGetInfo(template);
                        bool isChanged = false;
                        if (sinfo == null)
                        {
                            label.Guid = string.Empty;
                            isChanged = true;
                        }
                        vm = new LabelViewModel(label, sinfo)
                        {
                            FilePath = FilePath,
                            IsChanged = isChanged
                        };
                    }
                }
                // For private templates, vm is either the freshly built view model or the open
                // editor's view model chosen above.
                return vm;
            }
            catch (Exception exc)
            {
                LogUtil.Log(exc);
                return null;
            }
        }

        /// <summary>
        /// 云存储
        /// </summary>
        public ICommand CloudStorageCommand
        {
            get
            {
                return new RelayCommand(CloudStorage);
            }
        }

        /// <summary>
        /// 云存储
        /// </summary>
        public void CloudStorage()
        {
            // Cloud storage applies only to public templates; calling this on a private entry does
            // nothing.
            if (IsPublic)
            {
                // 官方模版
                //模板文件件不存在
                if (!File.Exists(DetailInfoFilePath))
                {
                    return;
                }
                //判断是否登录云账户
                if (!AppViewModel.Instance.User.IsLogined)
                {
                    // Offers a login; if the user still isn't logged in afterwards, the method
                    // stops without saving.
                    Commands.Login();
                    if (!AppViewModel.Instance.User.IsLogined)
                    {
                        return;
                    }
                }
                try
                {
                    if (_isInCloudStorage)
                    {
                        return;
                    }
                    _isInCloudStorage = true;
                    //获取模板视图模型
                    LabelViewModel label = GetLabelViewModel();
                    if (label == null)
                    {
                        _isInCloudStorage = false;
                        return;
                    }
                    //存储模版
                    UIAction.STAAsync(() =>
                    {
                        try
                        {
                            //云空间不足时提示
                            AppViewModel.Instance.User.RefreshUserCloudStorage();
                            if (!AppViewModel.Instance.User.CanUploadTemplate)
                            {
                                // The message box is raised through UIAction.Run; the early return
                                // still passes through the finally block that clears the guard.
                                UIAction.Run(() =>
                                {
                                    CustomMessageBox.Show(ResourceUtil.GetString("Home.Option.CloudFiles.Limit.NoSpace"), null, MessageBoxButton.OK, Visibility.Visible, null, null);
                                });
                                return;
                            }
                            label.Save(LabelSaveType.CloudStorageSave);
                        }
                        catch (Exception exc)
                        {
                            LogUtil.Log(exc);
                        }
                        finally
                        {
                            // Clears the guard whether the save succeeded, failed or stopped for
                            // lack of space.
                            _isInCloudStorage = false;
                        }
                    });
                }
                catch (Exception exc)
                {
                    LogUtil.Log(exc);
                    // Covers a failure before the asynchronous work was started, which would
                    // otherwise leave the guard set.
                    _isInCloudStorage = false;
                }
            }
        }

        /// <summary>
        /// 下载
        /// </summary>
        public ICommand DownloadCommand
        {
            get
            {
                return new RelayCommand(Download);
            }
        }

        /// <summary>
        /// 下载
        /// </summary>
        public void Download()
        {
            //模板文件件不存在
            if (!File.Exists(DetailInfoFilePath))
            {
                return;
            }
            try
            {
                if (_isDownloading)
                {
                    return;
                }
                _isDownloading = true;
                //获取模板视图模型
                LabelViewModel label = GetLabelViewModel();
                if (label == null)
                {
                    _isDownloading = false;
                    return;
                }
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                // LabelFileExtension is used without a leading dot, so one is added here and "*."
                // is used in the filter.
                string ext = "." + AppViewModel.Instance.LabelFileExtension;
                saveFileDialog.DefaultExt = ext;
                saveFileDialog.Filter = string.Format("*.{0}|*.{0}",AppViewModel.Instance.LabelFileExtension);
                // The suggested name drops spaces and rewrites "*" as "x" and "/" as "--"; for
                // example "50*30 mm/A" becomes "50x30mm--A".
                saveFileDialog.FileName = label.Model.Name.Replace(" ", "").Replace("*", "x").Replace("/", "--");
                saveFileDialog.Title = ResourceUtil.GetString("Home.Option.ContentMenu.Download.Files.Title");
                bool? result = saveFileDialog.ShowDialog();
                // ShowDialog returns a nullable bool; only an explicit true continues, and
                // anything else clears the guard.
                if (result.HasValue && result.Value)
                {
                    UIAction.STAAsync(() =>
                    {
                        try
                        {
                            FileInfo fileInfo = new FileInfo(saveFileDialog.FileName);
                            Template template = TemplateConvert.ToTemplate(label.Model);
                            // The id is cleared before the template is converted back, so the
                            // exported copy keeps no id from its source.
                            template.id = string.Empty;
                            LabelInfo info = TemplateConvert.ToLabelInfo(template);
                            // The label's name comes from the chosen file name without its
                            // extension: "Box.abc" with extension ".abc" gives "Box".
                            info.Name = fileInfo.Name.Substring(0, fileInfo.Name.Length - fileInfo.Extension.Length);
                            LabelViewModel vm = new LabelViewModel(info)
                            {
                                FilePath = saveFileDialog.FileName
                            };
                            // 官方模板下载
                            if (IsPublic)
                            {
                                // Public templates are exported with CustomSaveAs and private ones
                                // with SaveAs.
                                vm.Save(LabelSaveType.CustomSaveAs);
                            }
                            // 自定义模板下载
                            else
                            {
                                vm.Save(LabelSaveType.SaveAs);
                            }
                        }
                        catch (Exception exc)
                        {
                            LogUtil.Log(exc);
                        }
                        finally
                        {
                            _isDownloading = false;
                        }
                    });
                }
                else
                {
                    _isDownloading = false;
                }
            }
            catch (Exception exc)
            {
                LogUtil.Log(exc);
                _isDownloading = false;
            }
        }

        /// <summary>
        /// 重命名
        /// </summary>
        public ICommand RenameCommand
        {
            get
            {
                return new RelayCommand(Rename);
            }
        }

        /// <summary>
        /// 重命名
        /// </summary>
        public void Rename()
        {
            try
            {
                // Only switches on editing mode; StartRename commits the new Name and switches
                // editing mode off again.
                IsNameEditing = true;
            }
            catch (Exception exc)
            {
                LogUtil.Log(exc);
            }
        }

        /// <summary>
        /// 开始重命名
        /// </summary>
        public ICommand StartRenameCommand
        {
            get
            {
                return new RelayCommand(StartRename);
            }
        }

        /// <summary>
        /// 开始重命名
        /// </summary>
        public void StartRename()
        {
            try
            {
                // Public templates are never renamed; for them, only the finally block runs and
                // ends editing mode.
                if (!IsPublic)
                {
                    try
                    {
                        string oldPath = FilePath;
                        string newPath = oldPath;
                        //两个名称一致，直接退出函数
                        if (_lastName == Name)
                        {
                            return;
                        }
                        //未输入内容，还原名称
                        if (string.IsNullOrWhiteSpace(Name))
                        {
                            // A blank or invalid name is rejected, and Name is reset to the last
                            // accepted name.
                            Name = _lastName;
                            return;
                        }
                        //检测涉及，是否为标准文件名
                        if (!FileUtil.IsValidFileName(Name))
                        {
                            Name = _lastName;
                            return;
                        }
                        string ext = Extension;
                        //文件后缀为空，原文件路径中获取文件后缀
                        if (string.IsNullOrEmpty(ext))
                        {
                            ext = Path.GetExtension(oldPath);
                        }
                        // For example, Name "Box2" with FilePath "C:\t\Box.abc" gives "Box2.abc",
                        // and newPath becomes "C:\t\Box2.abc". When no file exists at the old
                        // path, no rename happens and newPath stays the old path.
                        string fileName = string.Format("{0}{1}", Name, ext);
                        //文件重命名
                        if (File.Exists(oldPath))
                        {
                            if (!FileUtil.RenameFile(oldPath, fileName))
                            {
                                // If the file rename fails, the name is rolled back and the stored
                                // label is left untouched.
                                Name = _lastName;
                                return;
                            }
                            newPath = Path.Combine(Path.GetDirectoryName(oldPath), fileName);
                            FilePath = newPath;
                        }
                        //空白文档更新保存
                        try
                        {
                            // forceEditorVM true makes an open tab for this template be the view
                            // model updated here, even if it has unsaved changes, so its path and
                            // title follow the rename.
                            LabelViewModel vm = GetLabelViewModel(true, true);
                            if (vm != null)
                            {
                                vm.FilePath = newPath;
                                vm.Title = Name;
                                // LocalRefresh saves the label again under its new path and title.
                                vm.Save(LabelSaveType.LocalRefresh);
                            }
                        }
                        catch (Exception exc)
                        {
                            LogUtil.Log(exc);
                        }
                        // The new name becomes the baseline even when the refresh above failed,
                        // because that failure is caught and only logged.
                        _lastName = Name;
                    }
                    catch (Exception exc)
                    {
                        LogUtil.Log(exc);
                        // Any other failure restores the previous name.
                        Name = _lastName;
                    }
                }
            }
            catch (Exception exc)
            {
                LogUtil.Log(exc);
            }
            finally
            {
                // Runs on every path, including the early returns, so editing mode always ends
                // here.
                if (IsNameEditing)
                {
                    IsNameEditing = false;
                }
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        public ICommand DeleteCommand
        {
            get
            {
                return new RelayCommand(DeleteDialog);
            }
        }

        /// <summary>
        /// 删除（打开对话框）
        /// </summary>
        public void DeleteDialog()
        {
            try
            {
                // 非官方的模板，才可以删除
                if (!IsPublic)
                {
                    // When a local file exists, the dialog's checkbox decides whether that file is
                    // deleted too. Otherwise a plain OK/Cancel prompt removes only the record.
                    // Both paths use CloudFilesViewModel's private list and then refresh storage
                    // usage asynchronously.
                    if (IsExistLocal)
                    {
                        //弹出文档删除弹窗
                        DeleteLocalFileDialogView dialog = new DeleteLocalFileDialogView(ResourceUtil.GetString("Home.Option.ContentMenu.Delete.CloudFiles.MsgTip"));
                        if (dialog.ShowDialog() == MessageBoxResult.OK)
                        {
                            Delete(dialog.IsCheckedOption.HasValue && dialog.IsCheckedOption.Value, CloudFilesViewModel.Instance.PrivateTemplateList);
                            AppViewModel.Instance.User.RefreshUserCloudStorageAsync();
                        }
                    }
                    else
                    {
                        if (CustomMessageBox.Show(ResourceUtil.GetString("Home.Option.ContentMenu.Delete.CloudFiles.MsgTip"), ResourceUtil.GetString("MessageBox.Caption"), MessageBoxButton.OKCancel)
                            == MessageBoxResult.OK)
                        {
                            Delete(false, CloudFilesViewModel.Instance.PrivateTemplateList);
                            AppViewModel.Instance.User.RefreshUserCloudStorageAsync();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                LogUtil.Log(exc);
            }
        }

        /// <summary>
        /// 删除（无对话框）
        /// </summary>
        public void Delete(bool isDeleteFile = false, PrivateTemplateList privateTemplateList = null)
        {
            try
            {
                // 非官方的模板，才可以删除
                if (!IsPublic)
                {
                    string labelFilePath = FilePath;
                    //删除本地记录
                    if (privateTemplateList == null)
                    {
                        // When no list is passed, the application's private template list is used.
                        privateTemplateList = AppViewModel.Instance.PrivateTemplateList;
                    }
                    // The record is found by LocalGuid; if there is none, the list is left as it
                    // is.
                    Templates.SimpleTemplateInfo info = privateTemplateList.GetDataInfoByGuid(LocalGuid);
                    if (info != null)
                    {
                        privateTemplateList.Remove(info);
                    }
                    // Files are touched only on request: the path is removed from the recent-files
                    // and local-files views, and then the file itself is deleted.
                    if (isDeleteFile && !string.IsNullOrEmpty(labelFilePath))
                    {
                        //删除_latestFiles目录对应的文件
                        FileManagerViewModel.Instance.RemoveLatestFile(labelFilePath);
                        //删除_localFiles目录对应的文件
                        LocalFilesManagerViewModel.Instance.RemoveLocalFile(labelFilePath);
                        //删除本地文件
                        FileUtil.DeleteFile(labelFilePath);
                    }
                    // Releases the preview image after removal; for public entries the method does
                    // nothing at all.
                    Dispose();
                }
            }
            catch (Exception exc)
            {
                LogUtil.Log(exc);
            }
        }
        #endregion
    }
}
