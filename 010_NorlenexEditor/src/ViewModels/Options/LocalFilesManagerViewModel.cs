/*
 * Keeps the list of label files shown on the local-files options page and saves it to a JSON
 * settings file. Each load reads the stored directory and file entries, then rescans that
 * directory for files with the label extension, reusing existing entries for files still present.
 * A FileSystemWatcher keeps the list current as files are created or deleted. LocalFiles holds
 * every entry; a search-filtered copy in _displaySource is cut into pages, and DisplayLocalFiles
 * shows the current page. ReLoad runs on background tasks at construction, after login or logout,
 * and on Refresh, then rebuilds the display through UIAction.Run. CanSaveLocalFilesSetting blocks
 * saves while the list is being rebuilt.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using static MsBox.Avalonia.MessageBoxManager;
using Norlenex.Document.Views;
using norlenex.Editor.Models;
using norlenex.Editor.Services;
using norlenex.Util;
namespace norlenex.Editor.ViewModels.Options
{

    /// <summary>
    /// Used as a single shared instance through Instance, but is built by the dependency-injection
    /// container so that IFileDialogService can be injected.
    /// </summary>
    public class LocalFilesManagerViewModel : ObservableObject, IOptionViewModel
    {
        private readonly IFileDialogService? _dialogService;

        private const string LocalFilesSettingFileName = "LocalFilesSetting.json";

        private FileSystemWatcher? _labelsWatcher;
        /// <summary>
        /// Volatile because background loads write it and saves on other threads read it. A save
        /// checks it before writing.
        /// </summary>
        private volatile bool _canSaveLocalFilesSetting = true;

        private bool _isSearching = false;
        private bool _isClearing = false;

        /// <summary>
        /// Set once by the static constructor to the instance resolved from App.ServiceProvider.
        /// Instance always returns that same object.
        /// </summary>
        private static readonly LocalFilesManagerViewModel _lazyInstance;

        static LocalFilesManagerViewModel()
        {
            _lazyInstance = App.ServiceProvider.GetRequiredService<LocalFilesManagerViewModel>();
        }

        public LocalFilesManagerViewModel(IFileDialogService dialogService)
        {
            // Removing each handler before adding it means this instance is subscribed at most
            // once to each AppViewModel and User event.
            AppViewModel.Instance.LanguageChanged -= Instance_LanguageChanged;
            AppViewModel.Instance.LanguageChanged += Instance_LanguageChanged;
            AppViewModel.Instance.User.Logined -= User_Logined;
            AppViewModel.Instance.User.Logined += User_Logined;
            AppViewModel.Instance.User.LoginOuted -= User_LoginOuted;
            AppViewModel.Instance.User.LoginOuted += User_LoginOuted;

            // The first load runs on a background task, so construction does not wait for disk
            // I/O. The list and display fill in later.
            _ = Task.Factory.StartNew(() =>
            {
                ReLoad();
            });

            _dialogService = dialogService;
        }

        public static LocalFilesManagerViewModel Instance
        {
            get
            {
                return _lazyInstance;
            }
        }

        private string _name;
        /// <summary>
        /// Read lazily from resources. Instance_LanguageChanged resets the field to null so the
        /// next read picks up the new language.
        /// </summary>
        public string Name
        {
            get
            {
                if (_name == null)
                {
                    _name = ResourceUtil.GetString("Home.Option.LocalFiles");
                }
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

        private string _tipText;
        /// <summary>
        /// Fetched from the same resource key as Name, and reset the same way on a language change.
        /// </summary>
        public string TipText
        {
            get
            {
                if (_tipText == null)
                {
                    _tipText = ResourceUtil.GetString("Home.Option.LocalFiles");
                }
                return _tipText;
            }
            set
            {
                if (_tipText == value)
                {
                    return;
                }
                _tipText = value;
                OnPropertyChanged(nameof(TipText));
            }
        }

        private Geometry? _iconGeo;
        public Geometry? IconGeo
        {
            get
            {
                if (_iconGeo == null)
                {
                    _iconGeo = ResourceUtil.GetObject("Geometrys.Icons.Home.Options.LocalFiles") as Geometry;
                }
                return _iconGeo;
            }
            set
            {
                if (_iconGeo == value)
                {
                    return;
                }
                _iconGeo = value;
                OnPropertyChanged(nameof(IconGeo));
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Ensures the configured extension starts with a dot; for example "abc" becomes ".abc". It
        /// builds the watcher and scan filter "*.abc" and the suffix check for created files.
        /// </summary>
        public string Extension
        {
            get
            {
                string extension = AppViewModel.Instance.LabelFileExtension;
                if (!extension.StartsWith("."))
                {
                    extension = "." + extension;
                }
                return extension;
            }
        }

        private string _searchText;
        public string SearchText
        {
            get
            {
                return _searchText;
            }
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

        private bool isRefreshing = false;
        /// <summary>
        /// Unlike the other setters, this one raises PropertyChanged even when the value is
        /// unchanged.
        /// </summary>
        public bool IsRefreshing
        {
            get
            {
                return isRefreshing;
            }
            set
            {
                isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        /// <summary>
        /// False while LoadLocalFilesSetting or LoadLocalFilesOfDirectory rebuild LocalFiles.
        /// SaveLocalFilesSetting then returns early, so a half-built list is never written.
        /// ChangeLocalDirectory also refuses to run while it is false.
        /// </summary>
        public bool CanSaveLocalFilesSetting
        {
            get
            {
                return _canSaveLocalFilesSetting;
            }
            set
            {
                if (_canSaveLocalFilesSetting == value)
                {
                    return;
                }
                _canSaveLocalFilesSetting = value;
                OnPropertyChanged(nameof(CanSaveLocalFilesSetting));
            }
        }

        private string _localDirectory;
        /// <summary>
        /// A null, empty or whitespace value falls back to the default directory. Reading it may
        /// therefore create that directory on disk.
        /// </summary>
        public string LocalDirectory
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_localDirectory))
                {
                    _localDirectory = GetDefaultLocalFilesDirectory();
                }
                return _localDirectory;
            }
            private set
            {
                if (_localDirectory == value)
                {
                    return;
                }
                _localDirectory = value;
                OnPropertyChanged(nameof(LocalDirectory));
            }
        }

        private ObservableCollection<LocalFileInfoViewModel> _localFiles;
        /// <summary>
        /// The full unfiltered list in load order. Its CollectionChanged handler drives display
        /// refresh and saving, except while ReLoad has detached it.
        /// </summary>
        public ObservableCollection<LocalFileInfoViewModel> LocalFiles
        {
            get
            {
                if (_localFiles == null)
                {
                    _localFiles = [];
                }
                return _localFiles;
            }
            private set
            {
                if (_localFiles == value)
                {
                    return;
                }
                _localFiles = value;
                OnPropertyChanged(nameof(LocalFiles));
            }
        }

        private ObservableCollection<LocalFileInfoViewModel> _displayLocalFiles;
        /// <summary>
        /// Holds only the items of the current page. ApplyCurrentPageToDisplay refills this same
        /// instance instead of assigning a new collection.
        /// </summary>
        public ObservableCollection<LocalFileInfoViewModel> DisplayLocalFiles
        {
            get
            {
                if (_displayLocalFiles == null)
                {
                    _displayLocalFiles = [];
                }
                return _displayLocalFiles;
            }
            private set
            {
                if (_displayLocalFiles == value)
                {
                    return;
                }
                _displayLocalFiles = value;
                OnPropertyChanged(nameof(DisplayLocalFiles));
                OnPropertyChanged(nameof(IsEmptyDisplayResult));
            }
        }

        public bool IsEmptyDisplayResult
        {
            get
            {
                return DisplayLocalFiles.Count == 0;
            }
        }

        private int _currentPage = 1;
        /// <summary>
        /// The new value is first passed through HomeOptionPager.ClampPage with TotalCount. Nothing
        /// happens if the clamped page equals the current one. Otherwise the display is refilled
        /// for the new page, and then pager properties and command availability are refreshed.
        /// </summary>
        public int CurrentPage
        {
            get { return _currentPage; }
            set
            {
                int nextPage = HomeOptionPager.ClampPage(value, TotalCount);
                if (_currentPage == nextPage) return;

                _currentPage = nextPage;
                OnPropertyChanged(nameof(CurrentPage));
                ApplyCurrentPageToDisplay();
                NotifyPagerProperties();
            }
        }

        /// <summary>
        /// Counts the search-filtered source, not LocalFiles, so paging reflects the current
        /// search.
        /// </summary>
        public int TotalCount
        {
            get { return _displaySource?.Count ?? 0; }
        }

        public int TotalPages
        {
            get { return HomeOptionPager.TotalPages(TotalCount); }
        }

        /// <summary>
        /// Both page checks also require TotalCount &gt; 0, so all four page commands are disabled
        /// when nothing matches.
        /// </summary>
        public bool CanGoPreviousPage
        {
            get { return CurrentPage > 1 && TotalCount > 0; }
        }

        public bool CanGoNextPage
        {
            get { return CurrentPage < TotalPages && TotalCount > 0; }
        }

        public bool IsPagerVisible
        {
            get { return TotalCount > 0; }
        }

        public string PageInfoText
        {
            get { return HomeOptionPager.FormatPageInfo(CurrentPage, TotalPages, TotalCount); }
        }

        private RelayCommand _firstPageCommand;
        /// <summary>
        /// The page commands are created on first access and cached. This lets
        /// NotifyPagerProperties re-evaluate their CanExecute; the null-conditional calls there
        /// cover commands never requested.
        /// </summary>
        public RelayCommand FirstPageCommand
        {
            get
            {
                return _firstPageCommand ??= new RelayCommand(() => CurrentPage = 1, () => CanGoPreviousPage);
            }
        }

        private RelayCommand _previousPageCommand;
        public RelayCommand PreviousPageCommand
        {
            get
            {
                return _previousPageCommand ??= new RelayCommand(() => CurrentPage = CurrentPage - 1, () => CanGoPreviousPage);
            }
        }

        private RelayCommand _nextPageCommand;
        public RelayCommand NextPageCommand
        {
            get
            {
                return _nextPageCommand ??= new RelayCommand(() => CurrentPage = CurrentPage + 1, () => CanGoNextPage);
            }
        }

        private RelayCommand _lastPageCommand;
        public RelayCommand LastPageCommand
        {
            get
            {
                return _lastPageCommand ??= new RelayCommand(() => CurrentPage = TotalPages, () => CanGoNextPage);
            }
        }

        /// <summary>
        /// Also raises CurrentPage, because ShowPagedFiles writes _currentPage directly and
        /// bypasses the setter's notification.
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
        /// Returns a new list and leaves the input unchanged. A null input gives an empty list. An
        /// empty SearchText keeps every item, and items with a null or empty Name are always kept.
        /// The match is a case-sensitive ordinal Contains: "ab" keeps "cab" but not "CAB".
        /// </summary>
        private List<LocalFileInfoViewModel> FilterForDisplay(IEnumerable<LocalFileInfoViewModel> infos)
        {
            var filtered = new List<LocalFileInfoViewModel>();
            if (infos == null)
            {
                return filtered;
            }

            foreach (LocalFileInfoViewModel item in infos)
            {
                if (string.IsNullOrEmpty(SearchText) ||
                    string.IsNullOrEmpty(item.Name) ||
                    item.Name.Contains(SearchText))
                {
                    filtered.Add(item);
                }
            }
            return filtered;
        }

        /// <summary>
        /// Display work is done only while a view is attached. _displayReady records whether
        /// DisplayLocalFiles currently reflects _displaySource; ReLoad clears it when it rebuilds
        /// while detached.
        /// </summary>
        private volatile bool _isViewAttached;
        private volatile bool _displayReady;
        private List<LocalFileInfoViewModel> _displaySource = [];

        /// <summary>
        /// When the display is already filled and not empty, the page the user left stays as it is.
        /// Otherwise the page is rebuilt, returning to page 1 only when there was no filtered
        /// source yet.
        /// </summary>
        public void OnViewAttached()
        {
            _isViewAttached = true;
            if (_displayReady && DisplayLocalFiles.Count > 0)
            {
                return;
            }
            ShowPagedFiles(resetToFirstPage: _displaySource.Count == 0);
        }

        public void OnViewDetached()
        {
            _isViewAttached = false;
        }

        /// <summary>
        /// The filter must run first, because the clamp reads TotalCount from _displaySource. The
        /// page is written to the field rather than through CurrentPage, so exactly one display
        /// refill happens at the end. Example: on page 3 a search leaves few enough items for two
        /// pages, and the clamp moves the view to the last valid page.
        /// </summary>
        private void ShowPagedFiles(bool resetToFirstPage)
        {
            _displaySource = FilterForDisplay(LocalFiles);

            if (resetToFirstPage || _currentPage < 1)
            {
                _currentPage = 1;
            }

            _currentPage = HomeOptionPager.ClampPage(_currentPage, TotalCount);
            NotifyPagerProperties();
            ApplyCurrentPageToDisplay();
        }

        /// <summary>
        /// EnsureInitialized is called only for the items of the current page, never for the whole
        /// list.
        /// </summary>
        private void ApplyCurrentPageToDisplay()
        {
            var pageItems = HomeOptionPager.GetPageItems(_displaySource, CurrentPage);
            foreach (LocalFileInfoViewModel item in pageItems)
            {
                item.EnsureInitialized();
            }

            ObservableCollectionHelper.ReplaceAll(DisplayLocalFiles, pageItems);
            _displayReady = true;
            OnPropertyChanged(nameof(IsEmptyDisplayResult));
        }

        private void Instance_LanguageChanged(object? sender, EventArgs e)
        {
            _name = null;
            OnPropertyChanged(nameof(Name));

            _tipText = null;
            OnPropertyChanged(nameof(TipText));
        }
        /// <summary>
        /// The settings file lives in the document data directory given by
        /// EnvironmentUtil.GetDocDataDir.
        /// </summary>
        private string GetLocalFilesSettingFilePath()
        {
            return Path.Combine(EnvironmentUtil.GetDocDataDir(), LocalFilesSettingFileName);
        }

        /// <summary>
        /// Takes its path from FileManagerViewModel's default directory. With the default
        /// autoCreate, a missing directory is created.
        /// </summary>
        private string GetDefaultLocalFilesDirectory(bool autoCreate = true)
        {
            string directory = norlenex.Editor.ViewModels.Files.FileManagerViewModel.Instance.GetDefaultDirectory();

            if (!Directory.Exists(directory) && autoCreate)
            {
                Directory.CreateDirectory(directory);
            }

            return directory;
        }

        /// <summary>
        /// Returns true when the path lies inside "&lt;doc data dir&gt;/Files". It also returns
        /// true for a blank path, or when resolving either path throws. A trailing separator is
        /// added to both paths first, so "…/Files" itself matches but "…/Files2" does not
        /// ("…/Files2/" does not start with "…/Files/"). The comparison is ordinal and
        /// case-sensitive. A true result makes the loader use the default directory instead of the
        /// stored one.
        /// </summary>
        private static bool IsManagedLocalFilesDirectory(string directory)
        {
            if (string.IsNullOrWhiteSpace(directory))
            {
                return true;
            }

            try
            {
                string managedFilesDirectory = Path.GetFullPath(Path.Combine(EnvironmentUtil.GetDocDataDir(), "Files"));
                string current = Path.GetFullPath(directory);

                if (!managedFilesDirectory.EndsWith(Path.DirectorySeparatorChar))
                {
                    managedFilesDirectory += Path.DirectorySeparatorChar;
                }

                if (!current.EndsWith(Path.DirectorySeparatorChar))
                {
                    current += Path.DirectorySeparatorChar;
                }

                return current.StartsWith(managedFilesDirectory, StringComparison.Ordinal);
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Schedules a reload one second after login on a background task. The catch covers only
        /// scheduling; errors inside ReLoad are logged there.
        /// </summary>
        private void User_Logined()
        {
            try
            {
                _ = Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(1000);
                    ReLoad();
                });
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// Same delayed background reload as User_Logined, triggered after logout.
        /// </summary>
        private void User_LoginOuted()
        {
            try
            {
                _ = Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(1000);
                    ReLoad();
                });
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// Called only from ReLoad, while the LocalFiles handlers are detached, so clearing and
        /// adding here neither refreshes the display nor saves.
        /// </summary>
        private void LoadLocalFilesSetting()
        {
            try
            {
                CanSaveLocalFilesSetting = false;
                // The list is cleared before the file is checked. With no settings file, or with
                // JSON that deserializes to null, LocalFiles stays empty and LocalDirectory keeps
                // its previous or default value.
                LocalFiles.Clear();

                string absoluteFile = GetLocalFilesSettingFilePath();

                if (File.Exists(absoluteFile))
                {
                    string text = string.Empty;
                    // Locks on the interned path string, so reads and SaveLocalFilesSetting's
                    // writes on different threads of this process use the same lock object.
                    lock (string.Intern(absoluteFile))
                    {
                        text = File.ReadAllText(absoluteFile, System.Text.Encoding.UTF8);
                    }

                    LocalFilesSetting? settings = JsonUtil.Deserialize<LocalFilesSetting>(text);
                    if (settings == null)
                    {
                        return;
                    }

                    LocalDirectory = IsManagedLocalFilesDirectory(settings.Directory)
                        ? GetDefaultLocalFilesDirectory()
                        : settings.Directory;

                    // An entry is kept only if it is non-null, its file exists, and no entry with
                    // the same path is already loaded. Duplicate stored paths therefore collapse
                    // to the first one.
                    if (settings.Files != null)
                    {
                        foreach (Models.FileInfo file in settings.Files)
                        {
                            if (file != null &&
                                File.Exists(file.FilePath) &&
                                LocalFiles.AsParallel().FirstOrDefault(f => f.FullPath == file.FilePath) == null)
                            {
                                LocalFiles.Add(new LocalFileInfoViewModel(file));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
            finally
            {
                // Saving is re-enabled in finally, so it is restored even when reading or parsing
                // fails.
                Thread.Sleep(50);
                CanSaveLocalFilesSetting = true;
            }
        }

        /// <summary>
        /// Returns without writing while a rebuild has CanSaveLocalFilesSetting set to false.
        /// Otherwise it rewrites the whole file with the current directory and every non-null model
        /// in list order. Errors are logged, not thrown.
        /// </summary>
        public void SaveLocalFilesSetting()
        {
            try
            {
                if (!CanSaveLocalFilesSetting)
                {
                    return;
                }

                string absoluteFile = GetLocalFilesSettingFilePath();

                LocalFilesSetting settings = new()
                {
                    Directory = LocalDirectory,
                    Files = LocalFiles.Select(x => x.Model).Where(y => y is not null).ToList()
                };

                string content = JsonUtil.ToJsonString(settings);

                lock (string.Intern(absoluteFile))
                {
                    File.WriteAllText(absoluteFile, content, System.Text.Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// Any entries with the same path are removed first, so the path appears once, at the top.
        /// LastAccessTime is set to the local current time as "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        public void AddLocalFile(string filePath)
        {
            try
            {
                RemoveLocalFile(filePath);

                Models.FileInfo fileInfo = new();
                fileInfo.FilePath = filePath;
                fileInfo.LastAccessTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                LocalFiles.Insert(0, new LocalFileInfoViewModel(fileInfo));
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// Appends without a duplicate check. LoadLocalFilesOfDirectory calls it only for paths not
        /// found in its cache, and the same timestamp format is used.
        /// </summary>
        public void AddLocalFileOnLast(string filePath)
        {
            try
            {
                Models.FileInfo fileInfo = new();
                fileInfo.FilePath = filePath;
                fileInfo.LastAccessTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                LocalFiles.Add(new LocalFileInfoViewModel(fileInfo));
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// Matches FullPath by exact, case-sensitive string equality and removes every match. The
        /// matches are copied to a list before removal, so LocalFiles is not enumerated while it is
        /// being changed.
        /// </summary>
        public void RemoveLocalFile(string filePath)
        {
            try
            {
                List<LocalFileInfoViewModel> infos = LocalFiles.AsParallel().Where(f => f.FullPath == filePath).ToList();

                if (infos != null)
                {
                    infos.ForEach(x => LocalFiles.Remove(x));
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// The collection handlers are detached during loading, so each Clear and Add does not
        /// trigger a display refresh and a save. finally reattaches them even if loading throws.
        /// The settings load must come first, because it sets LocalDirectory and supplies the
        /// cached entries that the directory scan reuses.
        /// </summary>
        private void ReLoad()
        {
            try
            {
                LocalFiles.CollectionChanged -= LocalFiles_CollectionChanged;
                DisplayLocalFiles.CollectionChanged -= DisplayLocalFiles_CollectionChanged;

                try
                {
                    LoadLocalFilesSetting();
                    LoadLocalFilesOfDirectory();
                }
                finally
                {
                    LocalFiles.CollectionChanged += LocalFiles_CollectionChanged;
                    DisplayLocalFiles.CollectionChanged += DisplayLocalFiles_CollectionChanged;
                }

                // With a view attached, the display restarts at page 1. Otherwise only the
                // filtered source and pager values are updated and the page is emptied.
                // _displayReady is set to false so OnViewAttached rebuilds it later.
                UIAction.Run(() =>
                {
                    if (_isViewAttached)
                    {
                        ShowPagedFiles(resetToFirstPage: true);
                    }
                    else
                    {
                        _displayReady = false;
                        _displaySource = FilterForDisplay(LocalFiles);
                        ObservableCollectionHelper.ReplaceAll(DisplayLocalFiles, Array.Empty<LocalFileInfoViewModel>());
                        NotifyPagerProperties();
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// Afterwards LocalFiles holds exactly the matching files in the top level of
        /// LocalDirectory, sorted with NaturalComparer. Entries from settings whose file is not in
        /// that directory are dropped. Any previous watcher is switched off and disposed before the
        /// scan, and a new one is set up after it.
        /// </summary>
        private void LoadLocalFilesOfDirectory()
        {
            try
            {
                string filter = string.Format("{0}{1}", "*", Extension);

                if (_labelsWatcher != null)
                {
                    _labelsWatcher.EnableRaisingEvents = false;
                    _labelsWatcher.Dispose();
                }

                try
                {
                    CanSaveLocalFilesSetting = false;

                    // The current entries are snapshotted before clearing, so files already known
                    // keep their existing view model and stored data. Only new files get a fresh
                    // entry through AddLocalFileOnLast.
                    var tempLocalFiles = LocalFiles.ToList();
                    LocalFiles.Clear();

                    if (!Directory.Exists(LocalDirectory))
                    {
                        Directory.CreateDirectory(LocalDirectory);
                    }

                    string[] files = Directory.GetFiles(LocalDirectory, filter, SearchOption.TopDirectoryOnly);

                    Array.Sort(files, (string a, string b) =>
                    {
                        var psc = new NaturalComparer();
                        return psc.Compare(a, b);
                    });

                    ParallelQuery<LocalFileInfoViewModel> cacheLocalFiles = tempLocalFiles.AsParallel();

                    foreach (string file in files)
                    {
                        LocalFileInfoViewModel? info = cacheLocalFiles.FirstOrDefault(x => x.FullPath == file);
                        if (info == null)
                        {
                            AddLocalFileOnLast(file);
                        }
                        else
                        {
                            LocalFiles.Add(info);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
                finally
                {
                    Thread.Sleep(50);
                    CanSaveLocalFilesSetting = true;
                }

                // The save runs after CanSaveLocalFilesSetting is restored in finally; otherwise
                // it would return without writing the rescanned list.
                SaveLocalFilesSetting();

                if (!Directory.Exists(LocalDirectory))
                {
                    Directory.CreateDirectory(LocalDirectory);
                }

                // The watcher uses the same filter as the scan and watches only the top level. All
                // handlers are attached before EnableRaisingEvents turns on event delivery.
                _labelsWatcher = new FileSystemWatcher(LocalDirectory, filter);
                _labelsWatcher.IncludeSubdirectories = false;
                _labelsWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.CreationTime;

                _labelsWatcher.Changed += _labelsWatcher_Changed;
                _labelsWatcher.Created += _labelsWatcher_Created;
                _labelsWatcher.Deleted += _labelsWatcher_Deleted;
                _labelsWatcher.Error += _labelsWatcher_Error;
                _labelsWatcher.Renamed += _labelsWatcher_Renamed;

                _labelsWatcher.EnableRaisingEvents = true;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        private void _labelsWatcher_Renamed(object sender, RenamedEventArgs e)
        {
        }

        private void _labelsWatcher_Error(object sender, ErrorEventArgs e)
        {
        }

        /// <summary>
        /// Watcher events arrive on background threads. Removing here raises
        /// LocalFiles_CollectionChanged, which moves the display update onto the UI thread.
        /// </summary>
        private void _labelsWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            try
            {
                RemoveLocalFile(e.FullPath);
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// A created path is added only if it ends with Extension. AddLocalFile removes any stale
        /// entry for the same path and puts the file at the top.
        /// </summary>
        private void _labelsWatcher_Created(object sender, FileSystemEventArgs e)
        {
            try
            {
                if (e.FullPath.EndsWith(Extension))
                {
                    AddLocalFile(e.FullPath);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        private void _labelsWatcher_Changed(object sender, FileSystemEventArgs e)
        {
        }

        /// <summary>
        /// Every change to LocalFiles re-filters the list and keeps the current page, clamped to
        /// the new count, on the UI thread. It then starts a background save, which is skipped if a
        /// rebuild has saving disabled at that moment.
        /// </summary>
        private void LocalFiles_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            UIAction.Run(() =>
            {
                try
                {
                    ShowPagedFiles(resetToFirstPage: false);
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }

                _ = Task.Factory.StartNew(() =>
                {
                    SaveLocalFilesSetting();
                });
            });
        }

        /// <summary>
        /// Keeps IsEmptyDisplayResult in step when ReplaceAll or other edits change the visible
        /// page.
        /// </summary>
        private void DisplayLocalFiles_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                OnPropertyChanged(nameof(IsEmptyDisplayResult));
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// Each read builds a new command. Its CanExecute reads _isSearching at the time of the
        /// check.
        /// </summary>
        public ICommand SearchCommand
        {
            get
            {
                return new RelayCommand(Search, () => !_isSearching);
            }
        }

        /// <summary>
        /// Runs synchronously on the caller's thread: the list is re-filtered with the current
        /// SearchText and the view returns to page 1.
        /// </summary>
        public void Search()
        {
            try
            {
                _isSearching = true;
                ShowPagedFiles(resetToFirstPage: true);
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
            finally
            {
                _isSearching = false;
            }
        }

        public ICommand ClearCommand
        {
            get
            {
                return new RelayCommand(Clear, () => !_isClearing);
            }
        }

        /// <summary>
        /// Calls Delete with true on every entry. It iterates a snapshot, so the loop is unaffected
        /// if LocalFiles changes meanwhile. The inner catch rethrows so the cursor is always
        /// restored in finally, and the outer catch logs the error. An exception stops the loop,
        /// leaving the remaining entries untouched.
        /// </summary>
        public void Clear()
        {
            try
            {
                _isClearing = true;
                bool ignore = true;

                try
                {
                    MouseUtil.SetCursor(new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Wait));

                    var filesToClear = LocalFiles.ToList();
                    foreach (LocalFileInfoViewModel info in filesToClear)
                    {
                        info.Delete(ignore);
                    }
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    MouseUtil.SetCursor(new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Arrow));
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
            finally
            {
                _isClearing = false;
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                return new RelayCommand(Refresh, () => !IsRefreshing);
            }
        }

        /// <summary>
        /// Returns immediately; the reload runs on a background task. IsRefreshing stays true until
        /// it finishes, which disables RefreshCommand's CanExecute and makes ChangeLocalDirectory
        /// return early.
        /// </summary>
        public void Refresh()
        {
            _ = Task.Factory.StartNew(() =>
             {
                 try
                 {
                     IsRefreshing = true;

                     MouseUtil.SetCursor(new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Wait));
                     ReLoad();
                 }
                 catch (Exception ex)
                 {
                     Log.Error($"Error:{ex}");
                 }
                 finally
                 {
                     IsRefreshing = false;
                     MouseUtil.SetCursor(new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Arrow));
                 }
             });
        }

        public ICommand ChangeLocalDirectoryCommand
        {
            get
            {
                return new RelayCommand(ChangeLocalDirectory);
            }
        }

        /// <summary>
        /// Declared async void, so the surrounding try/catch is the only place its exceptions are
        /// handled. It does nothing while a refresh or rebuild is running, when the dialog is
        /// cancelled, or when the chosen path is blank.
        /// </summary>
        public async void ChangeLocalDirectory()
        {
            try
            {
                if (IsRefreshing || !CanSaveLocalFilesSetting)
                {
                    return;
                }

                string? folder = null;
                string title = ResourceUtil.GetString("Home.Option.ContentMenu.Delete.LocalFiles.DirSelect");

                var storageFolder = await _dialogService.SelectFolderAsync(title, LocalDirectory);
                if (storageFolder != null)
                {
                    folder = storageFolder.Path.LocalPath;
                }

                if (string.IsNullOrWhiteSpace(folder))
                {
                    return;
                }

                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                // The save runs before LocalDirectory changes, so it records the old directory
                // with the old list. The rescan then saves the new directory with its files.
                SaveLocalFilesSetting();
                LocalDirectory = folder;
                // Unlike ReLoad, this leaves the collection handlers attached. Each Clear and Add
                // during the rescan therefore schedules a display refresh and a save, and any save
                // that runs while CanSaveLocalFilesSetting is false returns without writing.
                await Task.Factory.StartNew(() =>
                {
                    MouseUtil.SetCursor(new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Wait));
                    LoadLocalFilesOfDirectory();
                    MouseUtil.SetCursor(new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Arrow));
                });
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }
    }
}
