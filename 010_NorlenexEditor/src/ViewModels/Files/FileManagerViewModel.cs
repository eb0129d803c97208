/*
 * Keeps the app's recent-file and recent-directory lists as one shared instance, stores them as
 * JSON under the document data directory, and offers a filtered, paged view of the files for a
 * home-page option. The constructor starts a background task that moves older record files to the
 * new place, loads both lists, and builds the LatestFileInfos view models. Only after that does it
 * hook the collection-changed handlers. From then on, each LatestFiles change is copied into
 * LatestFileInfos and saved in the background, and each LatestFileInfos change queues a UI-thread
 * rebuild of the filtered source and the current page. _latestRecordsLock guards the record
 * collections across threads, and reads and writes of a file lock on its interned path string.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Input;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MsBox.Avalonia.Enums;
using norlenex.Editor.Controls;
using norlenex.Editor.Models;
using norlenex.Editor.ViewModels.Options;
using Norlenex.Templates.Cloud;
using norlenex.util;
using norlenex.Util;
using Path = System.IO.Path;
using FileInfo = System.IO.FileInfo;

namespace norlenex.Editor.ViewModels.Files
{
    public class FileManagerViewModel : ObservableObject, IOptionViewModel
    {
        /// <summary>
        /// Legacy plain path lists sit in the app data directory: LatestFiles.json, and
        /// LatestDirectorys.json under the same name as the new one. The current records,
        /// LatestFileInfos.json and LatestDirectorys.json, sit in the document data directory.
        /// </summary>
        private static readonly string LastestFilesRecordFileName = "LatestFiles.json";
        private static readonly string LastestFileInfosFileName = "LatestFileInfos.json";
        private static readonly string LastestDirectorysRecordFileName = "LatestDirectorys.json";
        /// <summary>
        /// Enforced only in AddLatestFile, which drops the last (oldest) entry when an insert
        /// pushes the count past 500. Loading and upgrading do not trim.
        /// </summary>
        public const int MaxFileRecordCount = 500;
        /// <summary>
        /// Guards LatestFiles and LatestDirectorys, and the snapshot copies of LatestFileInfos.
        /// Monitor locks are re-entrant, so a CollectionChanged handler running under this lock on
        /// the same thread can take it again.
        /// </summary>
        private readonly object _latestRecordsLock = new object();

        /// <summary>
        /// Read by the CanExecute of SearchCommand and ClearCommand while those operations run.
        /// </summary>
        private bool _isSearching;
        private bool _isClearing;

        private string _name;
        private string _tipText;
        private Geometry _iconGeo;
        private bool _isSelected;
        private string _searchText;
        /// <summary>
        /// While true, collection changes do not start background saves (see Refresh).
        /// </summary>
        private bool isRefreshing = false;
        private ObservableCollection<FileInfoViewModel> _latestFileInfos;
        private ObservableCollection<FileInfoViewModel> _displayLatestFileInfos;
        /// <summary>
        /// Full filtered list that paging slices. It is replaced as a whole by ShowPagedFiles and
        /// InitializeRecent, never edited in place.
        /// </summary>
        private List<FileInfoViewModel> _displaySource = new();
        /// <summary>
        /// One-based page number. It is kept in range by HomeOptionPager.ClampPage whenever the
        /// source or the page changes.
        /// </summary>
        private int _currentPage = 1;

        /// <summary>
        /// Set by the view hooks and read inside the UI action queued by InitializeRecent, which
        /// may be scheduled from the loader thread.
        /// </summary>
        private volatile bool _isViewAttached;
        /// <summary>
        /// True once a page has been placed into DisplayLatestFileInfos. OnViewAttached uses it to
        /// skip rebuilding an already shown page, and InitializeRecent resets it while detached.
        /// </summary>
        private volatile bool _displayReady;

        //用单例实现的原因是，用于提供给Home主页对应的模块的生命周期同时提供对应的数据
        private FileManagerViewModel()
        {
            // Removing before adding leaves at most one subscription of this handler.
            AppViewModel.Instance.LanguageChanged -= Instance_LanguageChanged;
            AppViewModel.Instance.LanguageChanged += Instance_LanguageChanged;

            LatestFiles = new ObservableCollection<Models.FileInfo>();
            LatestDirectorys = new ObservableCollection<string>();

            // Runs on a pool thread, so creating Instance returns at once with empty collections
            // that fill later. Upgrade must come first so the loaders see any migrated files.
            // InitializeRecent needs LatestFiles already loaded because it snapshots it.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Upgrade();
                    LoadLatestDirectorys();
                    LoadLatestFiles();

                    InitializeRecent();
                }
                catch (Exception e)
                {
                    Log.Error($"Error:{e}");
                }
                finally
                {
                    // Hooked in finally so later changes are mirrored and saved even if loading
                    // failed. Because the hooks come last, the clears and adds done during loading
                    // start no saves and do no mirroring.
                    LatestFiles.CollectionChanged += LatestFiles_CollectionChanged;
                    LatestDirectorys.CollectionChanged += LatestDirectorys_CollectionChanged;
                }
            });
        }

        /// <summary>
        /// Built once at type initialization, which also starts the background load.
        /// </summary>
        public static FileManagerViewModel Instance { get; private set; } = new FileManagerViewModel();

        /// <summary>
        /// App最近打开或者创建的文档的列表
        /// </summary>
        public ObservableCollection<Models.FileInfo> LatestFiles { get; private set; }

        public ObservableCollection<string> LatestDirectorys { get; private set; }

        private string GetRecordFilePath()
        {
            return Path.Combine(EnvironmentUtil.GetAppDataDir(false), LastestFilesRecordFileName);
        }

        /// <summary>
        /// Older document-data location of the file info list, used only as a copy source during
        /// the upgrade.
        /// </summary>
        private string GetOldFileInfoListPath()
        {
            return Path.Combine(EnvironmentUtil.GetOldDocDataDir(false), LastestFileInfosFileName);
        }

        private string GetFileInfoListPath()
        {
            return Path.Combine(EnvironmentUtil.GetDocDataDir(true), LastestFileInfosFileName);
        }

        /// <summary>
        /// Legacy directory list in the app data directory. GetNewDirectoryRecordsFilePath uses the
        /// same file name under the document data directory.
        /// </summary>
        private string GetDirectoryRecordsFilePath()
        {
            return Path.Combine(EnvironmentUtil.GetAppDataDir(false), LastestDirectorysRecordFileName);
        }

        private string GetNewDirectoryRecordsFilePath()
        {
            return Path.Combine(EnvironmentUtil.GetDocDataDir(true), LastestDirectorysRecordFileName);
        }

        /// <summary>
        /// Migrates files before directories. Each step catches and logs its own errors, so one
        /// failing does not stop the other.
        /// </summary>
        private void Upgrade()
        {
            UpgradeLetestFiles();
            UpgradeLetestDirectorys();
        }

        /// <summary>
        /// Three-stage migration. If the new list exists, nothing is done. Otherwise it is copied
        /// from the older document location. If it is still missing, the legacy list of plain paths
        /// is converted. Example: a legacy list ["a.txt","a.txt","gone.txt"] where gone.txt is
        /// absent gives one entry for a.txt, stamped with its file system last-access time.
        /// </summary>
        private void UpgradeLetestFiles()
        {
            try
            {
                var newFilePath = GetFileInfoListPath();
                if (File.Exists(newFilePath))
                {
                    return;
                }

                var oldFilePath = GetOldFileInfoListPath();
                if (File.Exists(oldFilePath))
                {
                    FileUtil.CopyFile(oldFilePath, newFilePath, false, true);
                }

                if (File.Exists(newFilePath))
                {
                    return;
                }

                var oldRecordFilePath = GetRecordFilePath();
                if (File.Exists(oldRecordFilePath))
                {
                    var contents = File.ReadAllText(oldRecordFilePath, Encoding.UTF8);

#pragma warning disable CS0618
                    var files = JsonUtil.Deserialize<List<string>>(contents);
#pragma warning restore CS0618
                    // A null result writes no new file, so this conversion is tried again on the
                    // next start.
                    if (files == null)
                    {
                        return;
                    }

                    lock (_latestRecordsLock)
                    {
                        LatestFiles.Clear();
                        foreach (var file in files)
                        {
                            // Skips paths that no longer exist on disk and repeats of a path
                            // already added. The duplicate check is a linear scan per entry.
                            if (File.Exists(file) && LatestFiles.FirstOrDefault(f => f.FilePath == file) == null)
                            {
                                var info = new FileInfo(file);
                                Models.FileInfo latestFileInfo = new Models.FileInfo();
                                latestFileInfo.FilePath = file;
                                // Same text format that AddLatestFile uses for its timestamps.
                                latestFileInfo.LastAccessTime = info.LastAccessTime.ToString("yyyy-MM-dd HH:mm:ss");
                                LatestFiles.Add(latestFileInfo);
                            }
                        }
                    }

                    // Writing the new file makes the first check return early on every later
                    // start.
                    SaveLatestFiles();
                }
            }
            catch (Exception e)
            {
                Log.Error($"Error:{e}");
            }
        }

        /// <summary>
        /// Same migration for directories, except entries are only de-duplicated and not checked on
        /// disk.
        /// </summary>
        private void UpgradeLetestDirectorys()
        {
            try
            {
                if (File.Exists(GetNewDirectoryRecordsFilePath()))
                {
                    return;
                }

                var oldFilePath = GetDirectoryRecordsFilePath();
                if (!File.Exists(oldFilePath))
                {
                    return;
                }

                var contents = File.ReadAllText(oldFilePath, Encoding.UTF8);

#pragma warning disable CS0618
                var directories = JsonUtil.Deserialize<List<string>>(contents);
#pragma warning restore CS0618
                if (directories == null)
                {
                    return;
                }

                lock (_latestRecordsLock)
                {
                    LatestDirectorys.Clear();
                    foreach (var file in directories)
                    {
                        if (!LatestDirectorys.Contains(file))
                        {
                            LatestDirectorys.Add(file);
                        }
                    }
                }

                SaveLatestDirectorys();
            }
            catch (Exception e)
            {
                Log.Error($"Error:{e}");
            }
        }

        /// <summary>
        /// Replaces LatestFiles with the stored list. The read happens under the interned-path lock
        /// shared with the save methods, and the collection update happens under the records lock.
        /// A missing file or null JSON leaves the list empty. Among duplicates, the first entry
        /// with a given FilePath wins.
        /// </summary>
        private void LoadLatestFiles()
        {
            var filePath = GetFileInfoListPath();
            List<Models.FileInfo>? files = null;
            if (File.Exists(filePath))
            {
                string content;
                // string.Intern returns one instance for equal strings, so every method that locks
                // on the same path uses the same monitor.
                var gw = string.Intern(filePath);
                lock (gw)
                {
                    content = File.ReadAllText(filePath, Encoding.UTF8);
                }

                files = JsonUtil.Deserialize<List<Models.FileInfo>>(content);
            }

            lock (_latestRecordsLock)
            {
                // Once the handlers are hooked, this Clear and each Add raise CollectionChanged
                // under the lock. Each one mirrors into LatestFileInfos and, unless IsRefreshing,
                // starts a save.
                LatestFiles.Clear();
                if (files == null)
                {
                    return;
                }

                foreach (var file in files)
                {
                    if (LatestFiles.FirstOrDefault(f => f.FilePath == file.FilePath) == null)
                    {
                        LatestFiles.Add(file);
                    }
                }
            }
        }

        /// <summary>
        /// Same as LoadLatestFiles for directories: a missing file or null JSON leaves an empty
        /// list, and later duplicates are dropped.
        /// </summary>
        private void LoadLatestDirectorys()
        {
            var filePath = GetNewDirectoryRecordsFilePath();
            List<string>? directories = null;
            if (File.Exists(filePath))
            {
                string content;
                var gw = string.Intern(filePath);
                lock (gw)
                {
                    content = File.ReadAllText(filePath, Encoding.UTF8);
                }

                directories = JsonUtil.Deserialize<List<string>>(content);
            }

            lock (_latestRecordsLock)
            {
                LatestDirectorys.Clear();
                if (directories == null)
                {
                    return;
                }

                foreach (var directory in directories)
                {
                    if (!LatestDirectorys.Contains(directory))
                    {
                        LatestDirectorys.Add(directory);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on whichever thread changed LatestFiles, usually while it holds _latestRecordsLock.
        /// Every single add or remove, including each one during a load, schedules its own full
        /// save.
        /// </summary>
        private void LatestFiles_CollectionChanged(object? sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            //影响最近的文件列表
            ChangeLatestFileInfosItems(e);

            // A save started during a reload would snapshot whatever is in the list at that
            // moment, possibly a cleared or partly refilled one, and write it back over the file
            // being read.
            if (!IsRefreshing)
            {
                Task.Run(() =>
                {
                    try
                    {
                        SaveLatestFiles();
                    }
                    catch (Exception exception)
                    {
                        Log.Error($"Error:{exception}");
                    }
                });
            }
        }

        private void LatestDirectorys_CollectionChanged(object? sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (!IsRefreshing)
            {
                Task.Run(() =>
                {
                    try
                    {
                        SaveLatestDirectorys();
                    }
                    catch (Exception exception)
                    {
                        Log.Error($"Error:{exception}");
                    }
                });
            }
        }

        /// <summary>
        /// Serializes a copy taken with JsonUtil.CopyLocked and the records lock, so the file write
        /// does not hold that lock. The write takes the interned-path lock used by LoadLatestFiles.
        /// Errors are logged, not thrown, so callers cannot tell whether it succeeded.
        /// </summary>
        public void SaveLatestFiles()
        {
            try
            {
                var filePath = GetFileInfoListPath();
                var copy = JsonUtil.CopyLocked(LatestFiles, _latestRecordsLock);
                var text = JsonUtil.ToJsonString(copy);
                foreach (var fileInfo in copy)
                {
                    Log.Debug("SaveLatestFiles file name is:" + fileInfo.PreviewImagePath);
                }

                lock (string.Intern(filePath))
                {
                    File.WriteAllText(filePath, text, Encoding.UTF8);
                }
            }
            catch (Exception e)
            {
                Log.Error($"Error:{e}");
            }
        }

        /// <summary>
        /// Same approach as SaveLatestFiles for the directory list.
        /// </summary>
        private void SaveLatestDirectorys()
        {
            try
            {
                var filePath = GetNewDirectoryRecordsFilePath();
                var text = JsonUtil.ToJsonString(JsonUtil.CopyLocked(LatestDirectorys, _latestRecordsLock));
                lock (string.Intern(filePath))
                {
                    File.WriteAllText(filePath, text, Encoding.UTF8);
                }
            }
            catch (Exception e)
            {
                Log.Error($"Error:{e}");
            }
        }

        /// <summary>
        /// Moves a path to the front as a new entry stamped with the current time. Example: [b, a,
        /// c] plus a gives [a, b, c]. With 500 entries and a new path, the count reaches 501 and
        /// the last entry is dropped. The old entry object is replaced, so its other fields are not
        /// carried over. Each Remove and Insert raises CollectionChanged on this thread inside the
        /// lock.
        /// </summary>
        public void AddLatestFile(string filePath)
        {
            try
            {
                lock (_latestRecordsLock)
                {
                    //如果已经存在，先移除，然后再插入到第1位
                    var oldInfo = LatestFiles.FirstOrDefault(f => f.FilePath == filePath);
                    if (oldInfo != null)
                    {
                        LatestFiles.Remove(oldInfo);
                    }

                    Models.FileInfo info = new Models.FileInfo();
                    info.FilePath = filePath;

                    Log.Info("Instert to latest file name is:" + info.PreviewImagePath);

                    info.LastAccessTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    LatestFiles.Insert(0, info);
                    if (LatestFiles.Count > MaxFileRecordCount)
                    {
                        LatestFiles.RemoveAt(LatestFiles.Count - 1);
                    }

                    // The directory list is de-duplicated by moving the folder to the front, and
                    // it has no size cap.
                    var directory = Path.GetDirectoryName(filePath);
                    LatestDirectorys.Remove(directory);
                    LatestDirectorys.Insert(0, directory);
                }
            }
            catch (Exception e)
            {
                Log.Error($"Error:{e}");
            }
        }

        /// <summary>
        /// Removes every entry with this path. Each removal is mirrored into LatestFileInfos and
        /// schedules its own save.
        /// </summary>
        public void RemoveLatestFile(string filePath)
        {
            try
            {
                lock (_latestRecordsLock)
                {
                    var exists = LatestFiles.Where(f => f.FilePath == filePath).ToList();

                    exists?.ForEach(x => { LatestFiles.Remove(x); });
                }
            }
            catch (Exception e)
            {
                Log.Error($"Error:{e}");
            }
        }

        /// <summary>
        /// Write errors are not caught here and reach the caller. The file is then not added to the
        /// recent list.
        /// </summary>
        public void SaveFile(string filePath, string content, bool needLatest = true)
        {
            lock (string.Intern(filePath))
            {
                File.WriteAllText(filePath, content, Encoding.UTF8);
            }

            if (needLatest)
            {
                AddLatestFile(filePath);
            }
        }

        /// <summary>
        /// Returns an empty string both for a missing file and for a failed read, so an empty file
        /// looks the same as a failure. The path is recorded only after a successful read.
        /// </summary>
        public string ReadFile(string filePath, bool needLatest = true)
        {
            if (File.Exists(filePath))
            {
                try
                {
                    var content = string.Empty;
                    var gw = string.Intern(filePath);
                    lock (gw)
                    {
                        content = File.ReadAllText(filePath, Encoding.UTF8);
                    }

                    if (needLatest)
                    {
                        AddLatestFile(filePath);
                    }

                    return content;
                }
                catch (Exception e)
                {
                    Log.Error($"Error:{e}");
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gives a per-user folder, Files/&lt;uid&gt;, under the document data directory.
        /// Logged-out sessions use DataOwner.Default. The folder is created if absent.
        /// </summary>
        public string GetDefaultDirectory()
        {
            var uid = AppViewModel.Instance.User != null && AppViewModel.Instance.User.IsLogined
                ? AppViewModel.Instance.GetCurrentUserId()
                : DataOwner.Default;
            var defaultDirectory = Path.Combine(EnvironmentUtil.GetDocDataDir(true), "Files", uid);
            if (!Directory.Exists(defaultDirectory))
            {
                Directory.CreateDirectory(defaultDirectory);
            }

            return defaultDirectory;
        }

        /// <summary>
        /// Gives the front of the directory list, the most recently used folder. When the list is
        /// empty it falls back to the default folder, computed after the lock is released.
        /// </summary>
        public string GetLatestDirectory()
        {
            lock (_latestRecordsLock)
            {
                if (LatestDirectorys.Count > 0)
                {
                    return LatestDirectorys.First();
                }
            }

            return GetDefaultDirectory();
        }

        /// <summary>
        /// Loaded lazily from resources. Instance_LanguageChanged clears the field so the next get
        /// reloads it in the new language. TipText uses the same resource key.
        /// </summary>
        public string Name
        {
            get
            {
                if (this._name == null)
                {
                    this._name = ResourceUtil.GetString("Home.Option.RecentFiles");
                }

                return this._name;
            }
            set
            {
                if (this._name == value)
                {
                    return;
                }

                this._name = value;
                this.OnPropertyChanged(nameof(this.Name));
            }
        }

        public string TipText
        {
            get
            {
                if (this._tipText == null)
                {
                    this._tipText = ResourceUtil.GetString("Home.Option.RecentFiles");
                }

                return this._tipText;
            }
            set
            {
                if (this._tipText == value)
                {
                    return;
                }

                this._tipText = value;
                this.OnPropertyChanged(nameof(this.TipText));
            }
        }

        /// <summary>
        /// If the resource is missing or is not a Geometry, the field stays null and the lookup is
        /// retried on each get.
        /// </summary>
        public Geometry? IconGeo
        {
            get
            {
                if (this._iconGeo == null)
                {
                    this._iconGeo =
                        ResourceUtil.GetObject("Geometrys.Icons.Home.Options.RecentFiles") as Geometry;
                }

                return this._iconGeo;
            }
            set
            {
                if (this._iconGeo == value)
                {
                    return;
                }

                this._iconGeo = value;
                this.OnPropertyChanged(nameof(this.IconGeo));
            }
        }

        public bool IsSelected
        {
            get { return this._isSelected; }
            set
            {
                if (this._isSelected == value)
                {
                    return;
                }

                this._isSelected = value;
                this.OnPropertyChanged(nameof(IsSelected));
            }
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (_searchText == value)
                {
                    return;
                }

                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
            }
        }

        /// <summary>
        /// Raises a change on every set, even with an equal value. Refresh sets it from a
        /// background task.
        /// </summary>
        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        /// <summary>
        /// View models mirroring LatestFiles in the same order. Created lazily, so the handler
        /// wiring in InitializeRecent hooks this instance.
        /// </summary>
        public ObservableCollection<FileInfoViewModel> LatestFileInfos
        {
            get
            {
                if (this._latestFileInfos == null)
                {
                    this._latestFileInfos = new ObservableCollection<FileInfoViewModel>();
                }

                return this._latestFileInfos;
            }
            set
            {
                this._latestFileInfos = value;
                this.OnPropertyChanged(nameof(this.LatestFileInfos));
            }
        }

        public ObservableCollection<FileInfoViewModel> DisplayLatestFileInfos
        {
            get
            {
                if (_displayLatestFileInfos == null)
                {
                    _displayLatestFileInfos = new ObservableCollection<FileInfoViewModel>();
                }

                return _displayLatestFileInfos;
            }
            // Also raises IsEmptyDisplayResult, because it depends on the collection that was
            // swapped.
            set
            {
                _displayLatestFileInfos = value;
                OnPropertyChanged(nameof(DisplayLatestFileInfos));
                OnPropertyChanged(nameof(IsEmptyDisplayResult));
            }
        }

        public bool IsEmptyDisplayResult => DisplayLatestFileInfos.Count == 0;

        /// <summary>
        /// A set is clamped with HomeOptionPager.ClampPage against TotalCount before it is
        /// compared. A request that clamps to the current page does nothing. Otherwise the page is
        /// re-sliced and all pager properties and command states are refreshed.
        /// </summary>
        public int CurrentPage
        {
            get => _currentPage;
            set
            {
                var normalized = HomeOptionPager.ClampPage(value, TotalCount);
                if (_currentPage == normalized)
                {
                    return;
                }

                _currentPage = normalized;
                OnPropertyChanged(nameof(CurrentPage));
                ApplyCurrentPageToDisplay();
                NotifyPagerProperties();
            }
        }

        /// <summary>
        /// Counts the filtered items, not all recent files.
        /// </summary>
        public int TotalCount => _displaySource?.Count ?? 0;

        public int TotalPages => HomeOptionPager.TotalPages(TotalCount);

        public bool CanGoPreviousPage => CurrentPage > 1 && TotalCount > 0;

        public bool CanGoNextPage => CurrentPage < TotalPages && TotalCount > 0;

        public bool IsPagerVisible => TotalCount > 0;

        public string PageInfoText => HomeOptionPager.FormatPageInfo(CurrentPage, TotalPages, TotalCount);

        private RelayCommand? _firstPageCommand;
        private RelayCommand? _previousPageCommand;
        private RelayCommand? _nextPageCommand;
        private RelayCommand? _lastPageCommand;

        /// <summary>
        /// Commands are created once and cached so NotifyPagerProperties can refresh their
        /// CanExecute. First and Previous share one predicate, and Next and Last share the other.
        /// </summary>
        public RelayCommand FirstPageCommand => _firstPageCommand ??= new RelayCommand(
            () => CurrentPage = 1,
            () => CanGoPreviousPage);

        public RelayCommand PreviousPageCommand => _previousPageCommand ??= new RelayCommand(
            () => CurrentPage -= 1,
            () => CanGoPreviousPage);

        public RelayCommand NextPageCommand => _nextPageCommand ??= new RelayCommand(
            () => CurrentPage += 1,
            () => CanGoNextPage);

        public RelayCommand LastPageCommand => _lastPageCommand ??= new RelayCommand(
            () => CurrentPage = TotalPages,
            () => CanGoNextPage);

        /// <summary>
        /// Rebuilds only if no page is shown yet. When the source is empty it resets to page 1.
        /// Otherwise it keeps the current page, which is clamped again, for example after
        /// InitializeRecent filled the source while detached.
        /// </summary>
        public void OnViewAttached()
        {
            _isViewAttached = true;
            if (_displayReady && DisplayLatestFileInfos.Count > 0)
            {
                return;
            }

            ShowPagedFiles(resetToFirstPage: _displaySource.Count == 0);
        }

        /// <summary>
        /// The shown items are kept, so a later attach can return early without rebuilding.
        /// </summary>
        public void OnViewDetached()
        {
            _isViewAttached = false;
        }

        /// <summary>
        /// Raises every derived pager property and CanExecute. Call it after _displaySource or
        /// _currentPage is set directly without the CurrentPage setter.
        /// </summary>
        private void NotifyPagerProperties()
        {
            OnPropertyChanged(nameof(TotalCount));
            OnPropertyChanged(nameof(TotalPages));
            OnPropertyChanged(nameof(CanGoPreviousPage));
            OnPropertyChanged(nameof(CanGoNextPage));
            OnPropertyChanged(nameof(IsPagerVisible));
            OnPropertyChanged(nameof(PageInfoText));
            OnPropertyChanged(nameof(CurrentPage));
            _firstPageCommand?.NotifyCanExecuteChanged();
            _previousPageCommand?.NotifyCanExecuteChanged();
            _nextPageCommand?.NotifyCanExecuteChanged();
            _lastPageCommand?.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// An empty search keeps everything, and items with an empty Name are always kept. Matching
        /// uses string.Contains, which is ordinal and case-sensitive: "doc" matches "mydoc.txt" but
        /// not "Doc.txt".
        /// </summary>
        private List<FileInfoViewModel> FilterForDisplay(IEnumerable<FileInfoViewModel> infos)
        {
            var result = new List<FileInfoViewModel>();
            if (infos == null)
            {
                return result;
            }

            foreach (var info in infos)
            {
                if (string.IsNullOrEmpty(SearchText) ||
                    string.IsNullOrEmpty(info.Name) ||
                    info.Name.Contains(SearchText))
                {
                    result.Add(info);
                }
            }

            return result;
        }

        /// <summary>
        /// Filters first because ClampPage needs the new TotalCount. Then it notifies and fills the
        /// page. Example: on page 3, a search that leaves 4 items is called with resetToFirstPage
        /// true, so it shows page 1.
        /// </summary>
        private void ShowPagedFiles(bool resetToFirstPage)
        {
            List<FileInfoViewModel> infos;
            // LatestFileInfos is changed under _latestRecordsLock by the thread that changed
            // LatestFiles, so it is copied under the same lock before filtering.
            lock (_latestRecordsLock)
            {
                infos = LatestFileInfos.ToList();
            }

            _displaySource = FilterForDisplay(infos);

            // Also fixes a page number that was never valid before clamping.
            if (resetToFirstPage || _currentPage < 1)
            {
                _currentPage = 1;
            }

            _currentPage = HomeOptionPager.ClampPage(_currentPage, TotalCount);
            NotifyPagerProperties();
            ApplyCurrentPageToDisplay();
        }

        /// <summary>
        /// Only the items on the current page get EnsureInitialized, so the work grows with the
        /// page size rather than the whole list.
        /// </summary>
        private void ApplyCurrentPageToDisplay()
        {
            var pageItems = HomeOptionPager.GetPageItems(_displaySource, CurrentPage);
            foreach (var item in pageItems)
            {
                item.EnsureInitialized();
            }

            ObservableCollectionHelper.ReplaceAll(DisplayLatestFileInfos, pageItems);
            _displayReady = true;
            OnPropertyChanged(nameof(IsEmptyDisplayResult));
        }

        /// <summary>
        /// Clears the cached strings so the next get reloads them from resources in the new
        /// language.
        /// </summary>
        private void Instance_LanguageChanged(object? sender, EventArgs e)
        {
            this._name = null;
            this.OnPropertyChanged(nameof(this.Name));

            this._tipText = null;
            this.OnPropertyChanged(nameof(this.TipText));
        }

        /// <summary>
        /// Rebuilds LatestFileInfos from a snapshot with both handlers detached, so the bulk adds
        /// do not each queue a UI rebuild. A view model that fails to build is logged and skipped.
        /// If the view is attached, page 1 is shown. Otherwise only the source and counts are
        /// prepared, and _displayReady is cleared so OnViewAttached builds the page later.
        /// </summary>
        private void InitializeRecent()
        {
            try
            {
                // Detaching first and re-adding in finally leaves exactly one subscription even if
                // rebuilding throws.
                LatestFileInfos.CollectionChanged -= LatestFileInfos_CollectionChanged;
                DisplayLatestFileInfos.CollectionChanged -= DisplayLatestFileInfos_CollectionChanged;

                try
                {
                    LatestFileInfos.Clear();

                    List<Models.FileInfo> snapshot;
                    lock (_latestRecordsLock)
                    {
                        snapshot = LatestFiles.ToList();
                    }

                    foreach (var fileInfo in snapshot)
                    {
                        try
                        {
                            LatestFileInfos.Add(new FileInfoViewModel(fileInfo));
                        }
                        catch (Exception e)
                        {
                            Log.Error($"Error:{e}");
                        }
                    }
                }
                finally
                {
                    LatestFileInfos.CollectionChanged += LatestFileInfos_CollectionChanged;
                    DisplayLatestFileInfos.CollectionChanged += DisplayLatestFileInfos_CollectionChanged;
                }

                UIAction.Run(() =>
                {
                    if (_isViewAttached)
                    {
                        ShowPagedFiles(resetToFirstPage: true);
                    }
                    else
                    {
                        // 主页 Home 标签未显示时不预填 UI
                        _displayReady = false;
                        _displaySource = FilterForDisplay(LatestFileInfos);
                        ObservableCollectionHelper.ReplaceAll(DisplayLatestFileInfos, Array.Empty<FileInfoViewModel>());
                        NotifyPagerProperties();
                    }
                });
            }
            catch (Exception e)
            {
                Log.Error($"Error:{e}");
            }
        }

        /// <summary>
        /// Mirrors one LatestFiles change. Each new item is inserted at its LatestFiles index, or
        /// at the front if that index is outside LatestFileInfos. Removed items drop every view
        /// model whose FullPath matches. Reset empties the list. Example: AddLatestFile(a) on
        /// [b,a,c] first removes a's view model, then inserts the new one at index 0.
        /// </summary>
        private void ChangeLatestFileInfosItems(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.NewItems != null)
                {
                    // New items are handled before old ones, in the order the event reports them.
                    foreach (Models.FileInfo item in e.NewItems)
                    {
                        var fileInfoViewModel = new FileInfoViewModel(item);
                        int position;
                        lock (_latestRecordsLock)
                        {
                            position = LatestFiles.IndexOf(item);
                        }

                        if (position >= 0 && position <= LatestFileInfos.Count)
                        {
                            LatestFileInfos.Insert(position, fileInfoViewModel);
                        }
                        else
                        {
                            LatestFileInfos.Insert(0, fileInfoViewModel);
                        }
                    }
                }

                // Matching on path rather than identity removes every view model for that file,
                // including any duplicates.
                if (e.OldItems != null)
                {
                    foreach (Models.FileInfo item in e.OldItems)
                    {
                        var exists = LatestFileInfos.Where(x => x.FullPath == item.FilePath).ToList();

                        exists?.ForEach(x => { LatestFileInfos.Remove(x); });
                    }
                }

                // A Clear on LatestFiles arrives as Reset with no OldItems, so it has to be
                // handled separately.
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
                {
                    LatestFileInfos.Clear();
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        private void LatestFileInfos_CollectionChanged(object? sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The rebuild goes to the UI thread because LatestFiles often changes on a background
            // thread. The current page is kept. It is queued, not waited for: the changing thread
            // holds _latestRecordsLock, which ShowPagedFiles takes.
            UIAction.RunAsync(() =>
            {
                try
                {
                    ShowPagedFiles(resetToFirstPage: false);
                }
                catch (Exception exception)
                {
                    Log.Error($"Error:{exception}");
                }
            });
        }

        /// <summary>
        /// Keeps the empty-state binding in step with each change to the shown page.
        /// </summary>
        private void DisplayLatestFileInfos_CollectionChanged(object? sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                OnPropertyChanged(nameof(IsEmptyDisplayResult));
            }
            catch (Exception exception)
            {
                Log.Error($"Error:{exception}");
            }
        }

        /// <summary>
        /// A new command is built on each get. Search runs synchronously, so _isSearching is true
        /// only during the call.
        /// </summary>
        public ICommand SearchCommand
        {
            get { return new RelayCommand(Search, () => !_isSearching); }
        }

        /// <summary>
        /// Applies the current SearchText and always returns to page 1.
        /// </summary>
        public void Search()
        {
            try
            {
                _isSearching = true;

                ShowPagedFiles(resetToFirstPage: true);
            }
            catch (Exception e)
            {
                Log.Error($"Error:{e}");
            }
            finally
            {
                _isSearching = false;
            }
        }

        public ICommand ClearCommand
        {
            get { return new RelayCommand(Clear, () => !_isClearing); }
        }

        /// <summary>
        /// async void, so its errors are caught and logged here rather than by a caller. After the
        /// user confirms, it calls Delete on every recent entry, passing the dialog's checkbox
        /// state. It walks a ToList copy, so if Delete changes LatestFileInfos the loop still sees
        /// the original entries.
        /// </summary>
        public async void Clear()
        {
            try
            {
                _isClearing = true;

                DeleteLocalFileDialogView view = new DeleteLocalFileDialogView(
                    ResourceUtil.GetString("Home.Option.Toolbar.Clear.RecentFiles.MsgTip"), null, true);
                if (await view.ShowDialog(null) == ButtonResult.Ok)
                {
                    var isDeletedFile = view.IsCheckedOption == true;

                    try
                    {
                        MouseUtil.SetCursor(new Cursor(StandardCursorType.Wait));

                        foreach (var latestFileInfo in LatestFileInfos.ToList())
                        {
                            latestFileInfo.Delete(isDeletedFile);
                        }
                    }
                    catch (Exception)
                    {
                        // Rethrown after the finally restores the cursor, so the outer catch still
                        // logs it.
                        throw;
                    }
                    finally
                    {
                        MouseUtil.SetCursor(new Cursor(StandardCursorType.Arrow));
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error($"Error:{e}");
            }
            finally
            {
                _isClearing = false;
            }
        }

        public ICommand RefreshCommand
        {
            get { return new RelayCommand(Refresh, () => !IsRefreshing); }
        }

        /// <summary>
        /// Returns at once and reloads both lists from disk on a pool thread. IsRefreshing stops
        /// the saves, but the changes are still mirrored into LatestFileInfos and queue display
        /// rebuilds. The cursor shows wait until done, and the finally clears the flag and restores
        /// it on both success and failure.
        /// </summary>
        public void Refresh()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    IsRefreshing = true;

                    MouseUtil.SetCursor(new Cursor(StandardCursorType.Wait));

                    LoadLatestDirectorys();
                    LoadLatestFiles();
                }
                catch (Exception e)
                {
                    Log.Error($"Error:{e}");
                }
                finally
                {
                    IsRefreshing = false;
                    MouseUtil.SetCursor(new Cursor(StandardCursorType.Arrow));
                }
            });
        }
    }
}
