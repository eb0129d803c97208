/*
 * Backs one entry in the template list: its name, size, file path and preview bitmap, plus the
 * commands the list's UI binds to. Whether a template is public or private comes from comparing
 * Owner with DataOwner.Public, and that choice steers opening, cloud saving, downloading, renaming
 * and deleting. Most commands start from the JSON detail file at DetailInfoFilePath.
 * GetLabelViewModel parses it into a mobile Template, converts it with TemplateConvert and wraps
 * it in a LabelViewModel, which is then handed to the shared AppViewModel instance (tabs, template
 * lists, user). CacheImage loads or builds the preview bitmap off the UI thread and assigns it on
 * the UI thread. Bool flags stop cloud saving and downloading from starting twice.
 */
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using MsBox.Avalonia.Enums;
using Norlenex.Document.Views.ViewModels;
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels.Files;
using norlenex.Editor.ViewModels.Navigates;
using norlenex.Editor.ViewModels.Options;
using Norlenex.Templates;
using Norlenex.Templates.Cloud;
using Norlenex.WebApi;
using Norlenex.WebApi.Model;
using norlenex.Editor.Services;
using norlenex.Util;
using norlenex.util;
using System.Text;
using System.Windows.Input;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Linq;
using Norlenex.Documents.ViewModels;


namespace norlenex.Editor.ViewModels
{
    /// <summary>
    /// Disposal only concerns the preview bitmap. PreviewImage's setter disposes each bitmap it
    /// replaces, so a bitmap has exactly one owner at a time.
    /// </summary>
    public class TemplateViewModel : ObservableObject, IDisposable
    {

        /// <summary>
        /// Only the dialog-service constructor sets this. When it is still null, Download resolves
        /// it from App.ServiceProvider the first time a save dialog is needed.
        /// </summary>
        IFileDialogService _dialogService;

        /// <summary>
        /// _lastName keeps the last committed name. StartRename compares the edited Name against it
        /// and restores it when a rename is rejected. Info stays null here, so CacheImage looks it
        /// up later and EnsureDetailFileAsync can only search by LocalGuid.
        /// </summary>
        public TemplateViewModel(string owner, string name, string? detailInfoFilePath, string? previewImagePath, string? backgroundImage)
        {
            Owner = owner;
            Name = name;
            _lastName = Name;
            _previewImagePath = previewImagePath;
            DetailInfoFilePath = detailInfoFilePath;
            _backgroundImage = backgroundImage;
        }

        /// <summary>
        /// The preview and background paths come from info. Later lookups therefore reuse this Info
        /// instead of searching the template lists.
        /// </summary>
        public TemplateViewModel(string owner, SimpleTemplateInfo info, string? detailInfoFilePath)
        {
            Owner = owner;
            Info = info;
            Name = Info.Name;
            _lastName = Name;
            _previewImagePath = info.PreviewImage;
            DetailInfoFilePath = detailInfoFilePath;
            _backgroundImage = info.BackgroundImage;
        }

        /// <summary>
        /// Sets nothing but the dialog service. Owner is left null, and
        /// DataOwner.Public.Equals(null, ...) is false, so IsPublic reports false for such an
        /// instance.
        /// </summary>
        public TemplateViewModel(IFileDialogService dialogService)
        {
            _dialogService = dialogService;
        }

        ~TemplateViewModel()
        {
            Dispose();
        }



        /// <summary>
        /// Re-entry guard for CloudStorage. It is set before the upload work is queued and cleared
        /// in that work's finally block or on any early exit.
        /// </summary>
        private bool _isInCloudStorage = false;
        /// <summary>
        /// Re-entry guard for Download. Every exit path of Download resets it, including a
        /// cancelled dialog and the catch blocks.
        /// </summary>
        private bool _isDownloading = false;

        private double _width;
        private double _height;

        public ClientType? ClientType { set; get; }
        public SimpleTemplateInfo? Info { get; private set; }

        /// <summary>
        /// 打印机型号
        /// </summary>
        public string? PrinterSeries { get; set; }
        public string? LocalGuid { get; set; }
        public string Owner { get; set; }

        //模板数据大小
        public double Width
        {
            set
            {
                // Notifies only on a real change, so binding the same size again raises no
                // PropertyChanged.
                if (_width != value)
                {
                    _width = value;
                    OnPropertyChanged(nameof(Width));
                }
            }
            get
            {
                return _width;
            }
        }
        public double Height
        {
            set
            {
                if (_height != value)
                {
                    _height = value;
                    OnPropertyChanged(nameof(Height));
                }
            }
            get
            {
                return _height;
            }
        }

        //背景图
        private string? _backgroundImage;

        //文件路径
        private string? _filePath;

        public string? DetailInfoFilePath { get; private set; }
        /// <summary>
        /// IsExistLocal is computed from this path, so both notifications are raised on every
        /// assignment, even when the same path is assigned again.
        /// </summary>
        public string? FilePath
        {
            set
            {
                _filePath = value;
                OnPropertyChanged(nameof(FilePath));
                OnPropertyChanged(nameof(IsExistLocal));
            }
            get
            {
                return _filePath;
            }
        }

        /// <summary>
        /// 本地是否存在
        /// </summary>
        public bool IsExistLocal => File.Exists(FilePath);

        /// <summary>
        /// Committed name, updated only after StartRename succeeds. Name itself can hold an
        /// uncommitted edit while IsNameEditing is true.
        /// </summary>
        private string _lastName;
        private string _name;

        /// <summary>
        /// 模板名称
        /// </summary>
        public string Name
        {
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
            get { return _name; }
        }

        private bool _isNameEditing = false;

        /// <summary>
        /// Set by Rename to show the edit box. StartRename's finally block clears it on every
        /// outcome, including rejected and unchanged names.
        /// </summary>
        public bool IsNameEditing
        {
            set
            {
                if (_isNameEditing == value)
                {
                    return;
                }
                _isNameEditing = value;
                OnPropertyChanged(nameof(IsNameEditing));
            }
            get { return _isNameEditing; }
        }

        /// <summary>
        /// Read from the app settings on each access, so a changed limit applies the next time the
        /// edit box binds.
        /// </summary>
        public int MaxFilenameLength { get => AppViewModel.Instance.MaxLabelFileNameLength; }

        private string _previewImagePath;

        /// <summary>
        /// Always returns a value starting with a dot. For FilePath "C:\t\Box.abc" the result is
        /// ".abc". For a null path or one with no extension, the app's LabelFileExtension is used,
        /// and "abc" becomes ".abc".
        /// </summary>
        public string Extension
        {
            get
            {
                var ext = Path.GetExtension(FilePath);
                if (string.IsNullOrEmpty(ext))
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

        private Avalonia.Media.Imaging.Bitmap? _previewImage;

        public Avalonia.Media.Imaging.Bitmap? PreviewImage
        {
            get { return _previewImage; }
            // Raises the change before disposing the old bitmap, so bound views switch to the new
            // image first. Dispose errors are swallowed so a bad old bitmap cannot block the swap.
            set
            {
                if (_previewImage != value)
                {
                    var oldImage = _previewImage;
                    _previewImage = value;
                    OnPropertyChanged(nameof(PreviewImage));

                    // 释放旧的图片资源
                    if (oldImage != null && oldImage != value)
                    {
                        try
                        {
                            oldImage.Dispose();
                        }
                        catch
                        {
                            // ignore dispose errors
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The comparison ignores case. A null Owner compares unequal and is treated as private.
        /// </summary>
        public bool IsPublic { get => DataOwner.Public.Equals(Owner, StringComparison.OrdinalIgnoreCase); }

        /// <summary>
        /// Explicitly releases PreviewImage to free native memory.
        /// Call this when template is being switched or no longer needed.
        /// </summary>
        public void ReleasePreviewImage()
        {
            // Goes through the setter, so the old bitmap is disposed and bound views are told the
            // image is gone.
            PreviewImage = null;
        }

        /// <summary>
        /// Unlike ReleasePreviewImage, this clears the field directly and raises no
        /// PropertyChanged. Calling it again is harmless because the field is already null. Delete
        /// and the finalizer both call it.
        /// </summary>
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
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }


        /// <summary>
        /// 获取支持的打印机型号集合
        /// </summary>
        /// <returns></returns>
        public List<int> GetSeriesTypes()
        {
            // Parses a comma-separated list and skips entries that are not integers. "1, 2,x,3"
            // yields [1, 2, 3], because int.TryParse accepts surrounding spaces. A null or blank
            // PrinterSeries gives an empty list.
            List<int> size = new List<int>();
            if (!string.IsNullOrWhiteSpace(PrinterSeries))
            {
                string[] s = PrinterSeries.Split(',');
                int t;
                foreach (var item in s)
                {
                    if (int.TryParse(item, out t))
                    {
                        size.Add(t);
                    }
                }
            }
            return size;
        }



        /// <summary>
        /// 图片预览缓存并缓存预览图路径
        /// </summary>
        /// <returns></returns>
        public async Task CacheImage(CancellationToken cancellationToken = default)
        {
            // Tries two sources in order. The first is the stored preview path, downloaded through
            // CloudImage. The second, if that yields no bitmap, is a preview rendered from the
            // detail file, whose path is then saved into the template lists. Cancellation is
            // checked between every slow step. Any exception is logged and swallowed, so callers
            // never see failures.
            try
            {
                // An already-loaded bitmap is kept, and nothing is downloaded or rebuilt.
                if (PreviewImage != null)
                {
                    return;
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // Generate preview on-demand if not exists
                Avalonia.Media.Imaging.Bitmap? image = null;

                if (!string.IsNullOrWhiteSpace(_previewImagePath))
                {
                    // Load from cache file
                    var old = new Norlenex.Templates.CloudImage(_previewImagePath, Owner);
                    // ConfigureAwait(false) continues on a pool thread. That is why all later UI
                    // work is marshalled through Dispatcher.UIThread or UIAction.
                    await old.DownloadAsync().ConfigureAwait(false);

                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    // Only load small thumbnail for preview
                    image = norlenex.util.ImageUtil.GetImageSource(old.LocalPath, 480);
                }

                // Reached when there is no stored preview path or the cached file could not be
                // turned into a bitmap.
                if (image == null)
                {
                    // Generate preview on-demand from template data
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    // File.Exists is false for a null path, so a template without a detail file
                    // simply gets no preview.
                    if (!File.Exists(DetailInfoFilePath))
                    {
                        return;
                    }

                    var t = JsonUtil.Deserialize<Norlenex.Templates.Mobile.Template>(File.ReadAllText(DetailInfoFilePath, Encoding.UTF8));
                    if (t == null)
                    {
                        return;
                    }

                    try
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }

                        // Build the preview synchronously on the UI thread
                        var label = Norlenex.Templates.TemplateConvert.ToLabelInfo(t);
                        // Invoke blocks this pool thread until the UI thread has built the
                        // LabelViewModel and rendered the preview. Its return value replaces
                        // _previewImagePath. Cancellation inside returns null, which the check
                        // after the catch turns into an early return.
                        _previewImagePath = Dispatcher.UIThread.Invoke(() =>
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                return null;
                            }

                            var tempVM = new LabelViewModel(label, null, true);
                            try
                            {
                                var newPreviewPath = tempVM.BuildPreviewImageInPlace();
                                tempVM.PreviewImagePath = newPreviewPath;
                                return newPreviewPath;
                            }
                            finally
                            {
                                // The temporary view model is disposed whether rendering succeeds
                                // or throws; only the returned image path is kept.
                                tempVM.Dispose();
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        // On failure _previewImagePath keeps its previous value, and the check
                        // below decides whether to continue.
                        Log.Error($"Error regenerating preview: {ex}");
                    }

                    if (cancellationToken.IsCancellationRequested || string.IsNullOrWhiteSpace(_previewImagePath))
                    {
                        return;
                    }

                    //缓存预览图路径
                    if (IsPublic)
                    {
                        Info ??= AppViewModel.Instance.PublicTemplateList.TryGetInfo(t);
                        t.tPreviewImage = _previewImagePath;
                        if (Info != null)
                        {
                            Info.PreviewImage = _previewImagePath;
                            AppViewModel.Instance.PublicTemplateList.SaveLocalData(t, Info);
                            AppViewModel.Instance.PublicTemplateList.SaveInfoList();
                        }
                    }
                    else
                    {
                        Info ??= AppViewModel.Instance.PrivateTemplateList.TryGetInfo(t);
                        t.tPreviewImage = _previewImagePath;
                        if (Info != null)
                        {
                            Info.PreviewImage = _previewImagePath;
                            AppViewModel.Instance.PrivateTemplateList.SaveLocalData(t, Info);
                            AppViewModel.Instance.PrivateTemplateList.SaveInfoList();
                        }
                    }

                    // Loads the freshly rendered file at the same thumbnail size as the cached
                    // branch.
                    image = norlenex.util.ImageUtil.GetImageSource(_previewImagePath, 480);
                }

                // No one owns the bitmap yet, so it is disposed here if the work was cancelled.
                if (cancellationToken.IsCancellationRequested)
                {
                    image?.Dispose();
                    return;
                }

                // Captures the bitmap in a local for the queued UI action. RunAsync is not
                // awaited, so the assignment happens later, and cancellation is checked again
                // there before the setter takes ownership.
                var img = image;
                UIAction.RunAsync(() =>
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        // 如果已取消，释放图片资源
                        img?.Dispose();
                        return;
                    }
                    PreviewImage = img;
                });

                //背景图保存本地
                if (!string.IsNullOrWhiteSpace(_backgroundImage))
                {
                    var old = new Norlenex.Templates.CloudImage(_backgroundImage, Owner);
                    await old.DownloadAsync().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// 定位查找文件
        /// </summary>
        public ICommand LocationCommand => new RelayCommand(Location);

        /// <summary>
        /// Does nothing when FilePath is null or the file is gone; otherwise FileUtil.LocationFile
        /// is given the path.
        /// </summary>
        public void Location()
        {
            try
            {
                var path = FilePath;
                if (!File.Exists(path))
                {
                    return;
                }
                FileUtil.LocationFile(path);
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }



        #region 存储模式路径
        /// <summary>
        /// 添加文件夹
        /// </summary>
        public ICommand AddFolderCommand => new RelayCommand(Open);

        public void AddFolder()
        {
        }

        #endregion

        /// <summary>
        /// 创建模板
        /// </summary>
        public ICommand OpenWithParaCommand => new RelayCommand<Window>(OpenWithPara);

        /// <summary>
        /// Synchronous open used from a window, which is closed afterwards even when an existing
        /// tab was only focused. It applies the same tab rules as the final step of OpenAsync but
        /// skips the debounce and the cloud fetch.
        /// </summary>
        public void OpenWithPara(Window? window)
        {
            if (!File.Exists(DetailInfoFilePath))
            {
                //操作太快了，模板详情还在传输中，取消操作
                return;
            }
            try
            {
                // With allowEditorVM true and forceEditorVM false, an open tab with unsaved
                // changes is returned as is. Any other case yields a new view model. The branches
                // below rely on that split.
                var label = GetLabelViewModel(true);
                if (label == null)
                {
                    return;
                }

                if (IsPublic)
                {
                    AppViewModel.Instance.AddLabel(label, true);
                }
                else
                {
                    var p = GetOpenedPrivateLabels().FirstOrDefault();
                    if (p == null)
                    {
                        AppViewModel.Instance.AddLabel(label, true);
                    }
                    else
                    {
                        // An edited tab is only brought to the front, so its unsaved changes are
                        // never discarded. An unedited tab is replaced by the fresh view model.
                        if (p.IsChanged)
                        {
                            p.IsSelected = true;
                        }
                        else
                        {
                            AppViewModel.Instance.TabItems.Remove(p);
                            AppViewModel.Instance.AddLabel(label, true);
                            label.IsSelected = true;
                        }
                    }
                }
                window?.Close();
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }


        /// <summary>
        /// 创建模板
        /// </summary>
        public ICommand OpenCommand => new AsyncRelayCommand(OpenAsync);


        /// <summary>
        /// Fire-and-forget wrapper. OpenAsync catches and logs its own exceptions, so none escape
        /// the discarded task.
        /// </summary>
        public void Open()
        {
            _ = OpenAsync();
        }

        /// <summary>
        /// Steps, in order: focus an already edited private tab, claim the open key, fetch the
        /// detail file from the cloud if needed, yield to the dispatcher, then build and add the
        /// label on the UI thread. The opening flag and the key are released in the finally block.
        /// </summary>
        public async Task OpenAsync()
        {
            try
            {
                //先检查是否已经打开该私有模板，如果是就更正焦点
                if (!IsPublic)
                {
                    // Checked before the debounce, so clicking an edited private template just
                    // focuses its tab and never claims an open key.
                    var exist = GetOpenedPrivateLabels().FirstOrDefault();
                    if (exist != null && exist.IsChanged)
                    {
                        exist.IsSelected = true;
                        return;
                    }
                }

                // 防抖：避免同一模板被重复打开
                var openKey = IsPublic ? "public:" + (LocalGuid ?? DetailInfoFilePath ?? string.Empty)
                    : "private:" + (LocalGuid ?? DetailInfoFilePath ?? string.Empty);
                // The key is "public:" or "private:" followed by LocalGuid, else
                // DetailInfoFilePath, else an empty string. A private template with LocalGuid "g1"
                // uses "private:g1". When the key is already taken, the method returns before the
                // inner try, so EndLabelOpen is not called for a key it never began.
                if (!AppViewModel.Instance.TryBeginLabelOpen(openKey))
                    return;

                try
                {
                    // Set before the first await and cleared in the finally block, so it is true
                    // for the whole open sequence.
                    AppViewModel.Instance.SetOpeningLabel(true);
                    // Awaiting an empty action queued at Loaded priority lets the dispatcher
                    // process work queued at higher priority before the open continues.
                    await Dispatcher.UIThread.InvokeAsync(() => { }, DispatcherPriority.Loaded);

                    // ConfigureAwait(true) returns to the captured context, so the remaining
                    // dispatcher calls start from the UI context.
                    if (!await EnsureDetailFileAsync().ConfigureAwait(true))
                        return;

                    await Task.Run(() =>
                    {
                        if (File.Exists(DetailInfoFilePath))
                            File.ReadAllText(DetailInfoFilePath, Encoding.UTF8);
                    }).ConfigureAwait(true);

                    // Rechecked after the cloud step and the background read; a missing file ends
                    // the open quietly.
                    if (!File.Exists(DetailInfoFilePath))
                        return;

                    // Another yield at Render priority plus a 48 ms delay before the label is
                    // built on the UI thread.
                    await Dispatcher.UIThread.InvokeAsync(() => { }, DispatcherPriority.Render);
                    await Task.Delay(48).ConfigureAwait(true);

                    // Same tab rules as OpenWithPara. An edited open tab is focused. An unedited
                    // one is removed and replaced. A public template always gets a new tab.
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        var label = GetLabelViewModel(true);
                        if (label == null)
                            return;

                        if (IsPublic)
                        {
                            AppViewModel.Instance.AddLabel(label, true);
                        }
                        else
                        {
                            var p = GetOpenedPrivateLabels().FirstOrDefault();
                            if (p == null)
                            {
                                AppViewModel.Instance.AddLabel(label, true);
                            }
                            else
                            {
                                if (p.IsChanged)
                                {
                                    p.IsSelected = true;
                                }
                                else
                                {
                                    AppViewModel.Instance.TabItems.Remove(p);
                                    AppViewModel.Instance.AddLabel(label, true);
                                    label.IsSelected = true;
                                }
                            }
                        }
                    });
                }
                finally
                {
                    AppViewModel.Instance.SetOpeningLabel(false);
                    AppViewModel.Instance.EndLabelOpen(openKey);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
                AppViewModel.Instance.SetOpeningLabel(false);
            }
        }

        /// <summary>
        /// 确保详情文件存在。本地缺失时按模板 Guid 分页查询云端模板列表，
        /// 匹配到后保存到本地。
        /// </summary>
        private async Task<bool> EnsureDetailFileAsync()
        {
            // Returns true at once when the detail file exists. Otherwise it searches the cloud
            // list (public or private, matching IsPublic) for a template whose guid matches one of
            // the known ids.
            if (!string.IsNullOrWhiteSpace(DetailInfoFilePath) && File.Exists(DetailInfoFilePath))
                return true;

            // Case-insensitive set, so ids that differ only in letter case count as the same id.
            // Info.CloudGuid, Info.Guid and LocalGuid are all tried.
            var searchIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (Info != null)
            {
                if (!string.IsNullOrWhiteSpace(Info.CloudGuid))
                    searchIds.Add(Info.CloudGuid);
                if (!string.IsNullOrWhiteSpace(Info.Guid))
                    searchIds.Add(Info.Guid);
            }
            if (!string.IsNullOrWhiteSpace(LocalGuid))
                searchIds.Add(LocalGuid);

            // Without any id nothing can be matched, so the search is not attempted.
            if (searchIds.Count == 0)
            {
                Log.Error($"EnsureDetailFileAsync: missing cloud id, path={DetailInfoFilePath}");
                return false;
            }

            try
            {
                // The paged HTTP calls run on a pool thread. The lambda returns true only when a
                // match was saved and the detail file now exists.
                var found = await Task.Run(() =>
                {
                    const int pageSize = 12;
                    // At most 100 pages of 12, so no more than 1200 templates are scanned.
                    const int maxPages = 100;
                    var page = 0;
                    // Starting at int.MaxValue lets the first iteration run before the server has
                    // reported a total.
                    var total = int.MaxValue;
                    var fetched = 0;

                    while (fetched < total && page < maxPages)
                    {
                        page++;
                        Response<List<Norlenex.WebApi.Model.Template>>? response;
                        if (IsPublic)
                        {
                            // Public listings are queried in the configured language, with "zh-CN"
                            // when no language is set.
                            response = TemplateApi.GetPublicTemplateList(
                                AppViewModel.Instance.Settings?.Language?.ID ?? "zh-CN", page, pageSize);
                        }
                        else
                        {
                            response = TemplateApi.GetPrivateTemplateList(page, pageSize);
                        }

                        // A failed or empty response ends the search, and the method reports not
                        // found.
                        if (response == null || !response.IsSuccess || response.Data == null)
                            break;

                        // A non-positive Total falls back to this page's count. With Total 30 the
                        // pages hold 12, 12 and 6. After the third page fetched reaches 30, and
                        // its short count also breaks the loop.
                        total = response.Total > 0 ? response.Total : response.Data.Count;
                        fetched += response.Data.Count;

                        foreach (var item in response.Data)
                        {
                            var template = TemplateConvert.ToTemplate(item);
                            var guid = template?.GetGuid();
                            if (string.IsNullOrWhiteSpace(guid) || !searchIds.Contains(guid))
                                continue;

                            // The current Info, possibly null, is passed along with the matched
                            // template, so the saved record is tied to this entry when one exists.
                            var info = Info;
                            if (IsPublic)
                                AppViewModel.Instance.PublicTemplateList.SaveLocalData(template!, info);
                            else
                                AppViewModel.Instance.PrivateTemplateList.SaveLocalData(template!, info);
                            // The first match ends the search. The result depends on whether
                            // saving put a file at DetailInfoFilePath; a null path yields false.
                            return File.Exists(DetailInfoFilePath);
                        }

                        // A page shorter than pageSize is the last one, so no further request is
                        // made.
                        if (response.Data.Count < pageSize)
                            break;
                    }

                    return false;
                }).ConfigureAwait(true);

                if (!found)
                    Log.Error($"EnsureDetailFileAsync: template not found or save failed, path={DetailInfoFilePath}");

                return found;
            }
            catch (Exception ex)
            {
                Log.Error($"EnsureDetailFileAsync Error:{ex}");
                return false;
            }
        }

        /// <summary>
        /// Evaluated lazily against the currently open labels on each enumeration. An open label
        /// matches when either its Guid or its CloudGuid equals LocalGuid.
        /// </summary>
        private IEnumerable<LabelViewModel> GetOpenedPrivateLabels()
        {
            return AppViewModel.Instance.GetOpenedLabels()
                .Where(l => l.DataInfo != null && (l.DataInfo.Guid == LocalGuid || l.DataInfo.CloudGuid == LocalGuid));
        }



        /// <summary>
        /// 获取模板详情 - 从获取的JSON解析为对象
        /// </summary>
        /// <param name="allowEditorVM">是否允许返回模板已打开的编辑器原本，一般用于判断模板是否已经打开的情景，最好与forceEditorVM结合使用</param>
        /// <param name="forceEditorVM">是否强制返回模板已打开的编辑器原本，才使allowEditorVM真正返回已打开的VM原本，否则即使templateVM已打开也会
        /// 返回新的VM</param>
        /// <returns></returns>
        public LabelViewModel? GetLabelViewModel(bool allowEditorVM = false, bool forceEditorVM = false)
        {
            // Returns null until the detail file exists, so callers can treat null as "not ready"
            // as well as "failed".
            if (!File.Exists(DetailInfoFilePath))
            {
                //操作太快了，模板详情还在传输中，取消操作
                return null;
            }

            try
            {
                LabelViewModel? label = null;
                // Parse and conversion errors fall into the catch below, which logs them and
                // returns null.
                var t = JsonUtil.Deserialize<Norlenex.Templates.Mobile.Template>(File.ReadAllText(DetailInfoFilePath, Encoding.UTF8));
                // For public templates this clears LocalGuid on this view model itself, not only
                // on the returned label. Later open keys and tab lookups see the empty value.
                if (IsPublic)
                {
                    //公有模板不设置localGuid
                    LocalGuid = string.Empty;
                }
                else
                {
                    // Stamping LocalGuid into the template carries the local record's id into the
                    // converted document.
                    t.LocalGuid = LocalGuid;
                }

                var document = TemplateConvert.ToLabelInfo(t);

                // The document points at the cached background path right away. If the file is
                // missing, its download starts in the background without waiting, so the image may
                // only appear later. Download errors are logged inside the task.
                if (!string.IsNullOrWhiteSpace(_backgroundImage))
                {
                    var old = new Norlenex.Templates.CloudImage(_backgroundImage, Owner);
                    document.BackgroundImage = old.LocalPath;
                    if (!File.Exists(document.BackgroundImage))
                    {
                        Task.Factory.StartNew(async () =>
                        {
                            try
                            {
                                await old.DownloadAsync().ConfigureAwait(false);
                            }
                            catch (Exception ex)
                            {
                                Log.Error($"Error:{ex}");
                            }
                        });
                    }
                }

                // A public template always becomes a new document with an empty Guid and the
                // current printer series, with no Info record attached.
                if (IsPublic)
                {
                    document.Guid = string.Empty;
                    document.SeriesID = AppViewModel.Instance.CurrentPrinterSeries;
                    label = new LabelViewModel(document);
                }
                else
                {
                    // Private outcomes: with no open tab, or allowEditorVM false, a new view model
                    // is built. With an open but unedited tab and forceEditorVM false, a new one
                    // is built too. Otherwise, meaning the open tab has edits or forceEditorVM is
                    // true, that tab's own view model is returned.
                    label = GetOpenedPrivateLabels().FirstOrDefault();
                    if (label == null || !allowEditorVM)
                    {
                        //打印模式或者没打过过或者不允许返回原本，都返回新的VM
                        var p = AppViewModel.Instance.PrivateTemplateList.TryGetInfo(t);
                        var isChanged = false;
                        // Without a record in the private list, the Guid is cleared and the label
                        // is marked changed, so it behaves like an unsaved new document.
                        if (p == null)
                        {
                            document.Guid = string.Empty;
                            isChanged = true;
                        }
                        label = new LabelViewModel(document, p)
                        {
                            FilePath = FilePath,
                            IsChanged = isChanged
                        };
                    }
                    else if (!label.IsChanged && !forceEditorVM)
                    {
                        //原生状态
                        var p = AppViewModel.Instance.PrivateTemplateList.TryGetInfo(t);
                        var isChanged = false;
                        if (p == null)
                        {
                            document.Guid = string.Empty;
                            isChanged = true;
                        }
                        label = new LabelViewModel(document, p)
                        {
                            FilePath = FilePath,
                            IsChanged = isChanged
                        };
                    }
                }
                return label;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
                return null;
            }
        }


        #region 下载

        /// <summary>
        /// 下载图层
        /// </summary>
        public ICommand CloudStorageCommand => new RelayCommand(CloudStorage);

        /// <summary>
        /// Applies only to public templates; private ones are left unchanged. The user must be
        /// logged in. If not, the login command runs and the method continues only if login
        /// succeeded.
        /// </summary>
        public void CloudStorage()
        {
            if (IsPublic)
            {
                //云端上传
                if (!File.Exists(DetailInfoFilePath))
                {
                    //操作太快了，模板详情还在传输中，取消操作
                    return;
                }

                if (!AppViewModel.Instance.User.IsLogined)
                {
                    Navigates.Commands.Login();
                    if (!AppViewModel.Instance.User.IsLogined)
                    {
                        return;
                    }
                }

                try
                {
                    // Blocks a second upload while one is queued or running.
                    if (_isInCloudStorage)
                    {
                        return;
                    }
                    _isInCloudStorage = true;
                    var template = GetLabelViewModel();
                    if (template == null)
                    {
                        _isInCloudStorage = false;
                        return;
                    }
                    // The label is built here on the calling thread; refreshing cloud storage,
                    // checking the quota and saving run inside STAAsync. The finally block inside
                    // clears the guard once that work ends, however it ends.
                    UIAction.STAAsync(() =>
                    {
                        try
                        {
                            // Storage is refreshed first, so CanUploadTemplate reflects the
                            // current quota before the PublicPrint save.
                            AppViewModel.Instance.User.RefreshUserCloudStorage();
                            if (!AppViewModel.Instance.User.CanUploadTemplate)
                            {
                                return;
                            }
                            template.Save(LabelSaveType.PublicPrint);
                        }
                        catch (Exception ex)
                        {
                            Log.Error($"Error:{ex}");
                        }
                        finally
                        {
                            _isInCloudStorage = false;
                        }
                    });
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                    _isInCloudStorage = false;
                }
            }
        }

        /// <summary>
        /// 下载本地
        /// </summary>
        public ICommand DownloadCommand => new RelayCommand(Download);

        /// <summary>
        /// async void, so the outer catch is the only place errors are handled. Every exit resets
        /// _isDownloading.
        /// </summary>
        public async void Download()
        {
            if (!File.Exists(DetailInfoFilePath))
            {
                //操作太快了，模板详情还在传输中，取消操作
                return;
            }

            try
            {
                if (_isDownloading)
                {
                    return;
                }
                _isDownloading = true;
                var label = GetLabelViewModel();
                if (label == null)
                {
                    _isDownloading = false;
                    return;
                }

                if (_dialogService == null)
                {
                    _dialogService = App.ServiceProvider.GetRequiredService<IFileDialogService>();
                }

                // Filter pattern of the form "*.abc", built from the configured label extension
                // and used both as the pattern and as the MIME type.
                var ext = $"*.{AppViewModel.Instance.LabelFileExtension}";
                // Builds the suggested file name. "A 4*6/x.y" becomes "A4x6--x_y": spaces are
                // removed, "*" becomes "x", "/" becomes "--", and "." becomes "_".
                var donwloadInitName = label.Model.Name
                        .Replace(" ", "")
                        .Replace("*", "x")
                        .Replace("/", "--")
                        .Replace(".", "_");


                //唤出窗口
                var file = await _dialogService.SaveFileAsync(
                    ResourceUtil.GetString("Home.Option.ContentMenu.Download.Files.Title"),
                    donwloadInitName,
                    FileManagerViewModel.Instance.GetDefaultDirectory(),
                    new FilePickerFileType("文件")
                    {
                        Patterns = new[] { $"{ext}" },
                        MimeTypes = new[] { $"{ext}" }
                    });

                // A null result means the dialog was cancelled, and the else branch only resets
                // the guard.
                if (file != null)
                {
                    var success = false;
                    try
                    {
                        var path2 = file.Path.LocalPath;

                        System.IO.FileInfo fi = new System.IO.FileInfo(path2);
                        var template = TemplateConvert.ToTemplate(label.Model);
                        // Clearing the id keeps the saved copy from reusing the source template's
                        // record id.
                        template.id = string.Empty;

                        var model = TemplateConvert.ToLabelInfo(template);
                        // The model is named after the chosen file without its extension;
                        // "D:\out\Box1.abc" gives "Box1".
                        model.Name = fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length);
                        LabelViewModel label1 = new LabelViewModel(model)
                        {
                            FilePath = path2
                        };

                        //公有下载到本地会修改名称，不进行替换
                        if (IsPublic)
                        {
                            label1.Save(LabelSaveType.NewFile);
                        }
                        else
                        {
                            label1.Save(LabelSaveType.FileStoreType);
                        }
                        success = true;
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Error:{ex}");
                    }
                    finally
                    {
                        // The guard is cleared before the toast, so a new download can start while
                        // the toast is showing.
                        _isDownloading = false;
                    }

                    if (success)
                    {
                        var successText = ResourceUtil.GetString("Home.Option.ContentMenu.Download.Success");
                        // Falls back to a built-in text when the resource string is missing or
                        // empty.
                        if (string.IsNullOrEmpty(successText))
                        {
                            successText = "下载完成";
                        }
                        ToastService.SuccessAsync(successText);
                    }
                }
                else
                {
                    _isDownloading = false;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
                _isDownloading = false;
            }
        }

        #endregion


        /// <summary>
        /// 启动标题编辑框
        /// </summary>
        public ICommand RenameCommand => new RelayCommand(Rename);

        /// <summary>
        /// Only switches the edit box on. StartRename commits or rejects the edited Name.
        /// </summary>
        public void Rename()
        {
            try
            {
                IsNameEditing = true;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// 开始编辑
        /// </summary>
        public ICommand StartRenameCommand => new RelayCommand(StartRename);

        /// <summary>
        /// Only private templates are renamed; for public ones this just ends editing. An unchanged
        /// name returns at once. A blank or invalid name restores _lastName. The file on disk is
        /// renamed first, then the label record. The finally block always leaves editing mode.
        /// </summary>
        public void StartRename()
        {
            try
            {
                if (!IsPublic)
                {
                    try
                    {
                        var filePath = FilePath;

                        var newFilePath = filePath;
                        if (_lastName == Name)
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

                        var ext = Extension;
                        if (string.IsNullOrEmpty(ext))
                        {
                            ext = Path.GetExtension(filePath);
                        }

                        // New file name in the old extension. Name "Box" with ".abc" gives
                        // "Box.abc", placed in the same directory as the current file.
                        var new_name = $"{Name}{ext}";
                        // When no local file exists, the disk rename is skipped, and only the
                        // label record is saved under the new title with the old path.
                        if (File.Exists(newFilePath))
                        {
                            //文件已经存在在路径下，需要判断看看能否命名为此名称，不能则还原
                            bool result = FileUtil.RenameFile(filePath, new_name);
                            // A failed rename, for example because the name is taken, restores the
                            // old name and leaves the path unchanged.
                            if (!result)
                            {
                                Name = _lastName;
                                return;
                            }
                            newFilePath = Path.Combine(Path.GetDirectoryName(filePath)!, new_name);
                            FilePath = newFilePath;
                        }

                        //公有模板保存到本地时才会打开调用，不考虑修改公有模板名称
                        try
                        {
                            // forceEditorVM makes an open tab's own view model come back. The open
                            // editor then gets the new title and path before the RenameFile save.
                            var template = GetLabelViewModel(true, true);
                            if (template != null)
                            {
                                template.FilePath = newFilePath;
                                template.Title = Name;
                                template.Save(LabelSaveType.RenameFile);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error($"Error:{ex}");
                        }

                        // The name becomes the committed one only after both steps. An exception
                        // before this restores _lastName in the catch below.
                        _lastName = Name;
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Error:{ex}");
                        Name = _lastName;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
            finally
            {
                if (IsNameEditing)
                {
                    IsNameEditing = false;
                }
            }
        }



        /// <summary>
        /// 删除模板
        /// </summary>
        public ICommand DeleteCommand => new RelayCommand(DeleteDialog);

        /// <summary>
        /// Public templates cannot be deleted. When a local file exists, the dialog offers a
        /// checkbox to delete that file as well. Otherwise a plain OK/Cancel box removes only the
        /// record. After a confirmed delete, the cloud storage refresh is started and not awaited.
        /// </summary>
        public async void DeleteDialog()
        {
            try
            {
                if (IsPublic)
                {
                    return;
                }

                if (IsExistLocal)
                {
                    var confirmTextFormat = ResourceUtil.GetString("Home.Option.ContentMenu.Delete.CloudFiles.MsgTip");
                    var dialog = new DeleteLocalFileDialogView(
                        confirmTextFormat,
                        null,
                        true);
                    var result = await dialog.ShowDialog(null);
                    if (result == MsBox.Avalonia.Enums.ButtonResult.Ok)
                    {
                        // IsCheckedOption is a nullable bool, and only an explicit true deletes
                        // the file.
                        bool? isDeleteFile = dialog.IsCheckedOption;
                        Delete(isDeleteFile == true, CloudFilesViewModel.Instance.PrivateTemplateList);
                        AppViewModel.Instance.User.RefreshUserCloudStorageAsync();
                    }
                }
                else
                {
                    var msg = ResourceUtil.GetString("Home.Option.ContentMenu.Delete.CloudFiles.MsgTip");
                    var result = await CustomMessageBox.ShowAsync(msg, ResourceUtil.GetString("MessageBox.Caption"), ButtonEnum.OkCancel);
                    if (result == ButtonResult.Ok)
                    {
                        Delete(false, CloudFilesViewModel.Instance.PrivateTemplateList);
                        AppViewModel.Instance.User.RefreshUserCloudStorageAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }




        /// <summary>
        /// 仅删除本地记录和文件(不调接口)
        /// </summary>
        public void Delete(bool isDeleteFile = false, PrivateTemplateList? privateTemplateList = null)
        {
            try
            {
                // Removes the record from the given list, or from the app's private list when none
                // is passed. It then deletes the file only if asked and releases the preview. No
                // server call is made.
                if (!IsPublic)
                {
                    //删除存储和缓存
                    var filePath = FilePath;
                    privateTemplateList ??= AppViewModel.Instance.PrivateTemplateList;
                    // A LocalGuid with no matching record is skipped, and the file step still
                    // runs.
                    var info = privateTemplateList.GetDataInfoByGuid(LocalGuid);
                    if (info != null)
                    {
                        privateTemplateList.Remove(info);
                    }

                    //如果文件存在则删除
                    if (isDeleteFile && !string.IsNullOrEmpty(filePath))
                    {
                        FileManagerViewModel.Instance.RemoveLatestFile(filePath);
                        FileUtil.DeleteFile(filePath);
                    }

                    //释放预览图资源
                    Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

    }
}
