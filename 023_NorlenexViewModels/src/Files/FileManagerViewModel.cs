/*
 * Keeps the application's recent-file and recent-directory history as a single shared instance,
 * stored as JSON in the document data directory and migrated from older record locations on first
 * start. The static constructor creates the instance. Its constructor then upgrades, loads and
 * wraps the records on a background task, and only afterwards subscribes to collection changes, so
 * the initial load writes nothing back. Each change to LatestFiles is mirrored into
 * LatestFileInfos (FileInfoViewModel wrappers), and from there, through UIAction.Run, into
 * DisplayLatestFileInfos, which Search rebuilds by filtering on SearchText. Changes to either
 * record list are written back to disk unless IsRefreshing is set, and the class also supplies the
 * name, tip and icon of the recent-files option.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Norlenex.Models;
using Norlenex.ViewModels.Options;
using Utils;
using Utils.MVVM;
using FileInfo = Norlenex.Models.FileInfo;

namespace Norlenex.ViewModels.Files
{
    /// <summary>
    /// 文件列表
    /// </summary>
    public class FileManagerViewModel : ObservableObject, IOptionViewModel
    {
        /// <summary>
        /// Legacy record holding a plain JSON list of file paths in the app data directory; it is
        /// read only during migration.
        /// </summary>
        private static readonly string LastestFilesRecordFileName = "LatestFiles.json";
        /// <summary>
        /// Name of the current file record, a JSON list of FileInfo objects; the same name is used
        /// in the old and new document data directories.
        /// </summary>
        private static readonly string LastestFileInfosFileName = "LatestFileInfos.json";
        /// <summary>
        /// Name of the directory record, a JSON list of strings; it lives in the app data directory
        /// in the legacy layout and in the document data directory now.
        /// </summary>
        private static readonly string LastestDirectorysRecordFileName = "LatestDirectorys.json";
        /// <summary>
        /// Only AddLatestFile enforces this cap, by dropping the last entry once the count exceeds
        /// 500; loading and migration keep whatever the record holds.
        /// </summary>
        public const int MaxFileRecordCount = 500;


        /// <summary>
        /// 构造方法
        /// </summary>
        static FileManagerViewModel()
        {
            // The private constructor starts loading on a background task, so Instance is
            // available before the lists are filled and early readers may see empty collections.
            Instance = new FileManagerViewModel();

        }


        /// <summary>
        /// 构造方法
        /// </summary>
        private FileManagerViewModel()
        {
            // Removing before adding keeps this instance registered at most once for language
            // changes.
            AppViewModel.Instance.LanguageChanged -= Instance_LanguageChanged;
            AppViewModel.Instance.LanguageChanged += Instance_LanguageChanged;

            // Both lists are created synchronously, so Instance never exposes null collections
            // while the background task fills them.
            LatestFiles = new ObservableCollection<FileInfo>();
            LatestDirectorys = new ObservableCollection<string>();
            // Upgrade must run before loading because it may create the new-format records that
            // the loaders read, and InitializeRecent must follow LoadLatestFiles because it wraps
            // the entries just loaded.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    this.Upgrade();
                    this.LoadLatestDirectorys();
                    this.LoadLatestFiles();

                    this.InitializeRecent();

                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex);
                }
                finally
                {
                    // Subscribing in finally starts persistence and mirroring even if loading
                    // threw, and subscribing only here keeps the Clear and Add calls made while
                    // loading from triggering saves.
                    LatestFiles.CollectionChanged += LatestFiles_CollectionChanged;
                    LatestDirectorys.CollectionChanged += LatestDirectorys_CollectionChanged;
                }
            });



        }
        /// <summary>
        /// 获取单例实例
        /// </summary>
        public static FileManagerViewModel Instance { get; private set; }


        private ObservableCollection<Models.FileInfo> _LatestFiles;
        /// <summary>
        /// 文件历史列表
        /// </summary>
        public ObservableCollection<Models.FileInfo> LatestFiles
        {
            get
            {
                return this._LatestFiles;
            }
            private set
            {
                if (object.Equals(this._LatestFiles, value))
                {
                    return;
                }

                this._LatestFiles = value;
                // Also refreshes RefreshCommand for bindings; the setter is only used by the
                // constructor.
                this.OnPropertyChanged("RefreshCommand");
                this.OnPropertyChanged("LatestFiles");
            }
        }



        private ObservableCollection<string> _LatestDirectorys;
        /// <summary>
        /// 文件夹历史列表
        /// </summary>
        public ObservableCollection<string> LatestDirectorys
        {
            get
            {
                return this._LatestDirectorys;
            }
            private set
            {
                if (object.Equals(this._LatestDirectorys, value))
                {
                    return;
                }

                this._LatestDirectorys = value;
                this.OnPropertyChanged("RefreshCommand");
                this.OnPropertyChanged("LatestDirectorys");
            }
        }


        /// <summary>
        /// Path of the legacy file record, used only by UpgradeLetestFiles.
        /// </summary>
        private string GetRecordFilePath()
        {
            string recordFilePath = Path.Combine(EnvironmentUtil.GetAppDataDir(false), LastestFilesRecordFileName);
            return recordFilePath;
        }

        /// <summary>
        /// Previous location of the FileInfo record; if it exists it is copied to the current
        /// location during the upgrade.
        /// </summary>
        private string GetOldFileInfoListPath()
        {
            string recordFilePath = Path.Combine(EnvironmentUtil.GetOldDocDataDir(false), LastestFileInfosFileName);
            return recordFilePath;
        }

        /// <summary>
        /// Current location of the file record, shared by loading, saving and the upgrade check.
        /// </summary>
        private string GetFileInfoListPath()
        {
            bool isCreate = true;
            string path = Path.Combine(EnvironmentUtil.GetDocDataDir(isCreate), LastestFileInfosFileName);
            return path;
        }


        /// <summary>
        /// Legacy location of the directory record, read only when no current record exists.
        /// </summary>
        private string GetDirectoryRecordsFilePath()
        {
            string recordFilePath = Path.Combine(EnvironmentUtil.GetAppDataDir(false), LastestDirectorysRecordFileName);
            return recordFilePath;
        }

        /// <summary>
        /// Current directory record, used by loading, saving and the upgrade check.
        /// </summary>
        private string GetNewDirectoryRecordsFilePath()
        {
            string path = Path.Combine(EnvironmentUtil.GetDocDataDir(true), LastestDirectorysRecordFileName);
            return path;
        }


        /// <summary>
        /// 升级记录文件
        /// </summary>
        private void Upgrade()
        {
            this.UpgradeLetestFiles();
            this.UpgradeLetestDirectorys();
        }

        /// <summary>
        /// 升级记录文件
        /// </summary>
        private void UpgradeLetestFiles()
        {
            try
            {
                // Migration stops at the first source that yields the current record: an existing
                // current file, then a copy from the old document directory, then a conversion of
                // the legacy path list.
                string infoFilePath = this.GetFileInfoListPath();
                if (File.Exists(infoFilePath))
                {
                    return;
                }

                string oldInfoFilePath = this.GetOldFileInfoListPath();
                if (File.Exists(oldInfoFilePath))
                {
                    FileUtil.CopyFile(oldInfoFilePath, infoFilePath, false, true);
                }

                if (File.Exists(infoFilePath))
                {
                    return;
                }

                //转换旧数据
                string recordFilePath = this.GetRecordFilePath();
                if (!File.Exists(recordFilePath))
                {
                    return;
                }

                // At startup no collection handlers are attached yet, so these changes are not
                // saved one by one; the explicit SaveLatestFiles at the end writes the converted
                // list once.
                this.LatestFiles.Clear();
                var paths = JsonUtil.Deserialize<List<string>>(File.ReadAllText(recordFilePath, System.Text.Encoding.UTF8));
                if (paths == null)
                {
                    return;
                }

                // Paths missing on disk and repeated paths are skipped. For example,
                // ["a.txt","b.txt","a.txt"] with b.txt deleted yields one entry for a.txt, stamped
                // with its file-system last access time.
                foreach (var file in paths)
                {
                    if (!File.Exists(file))
                    {
                        continue;
                    }

                    FileInfo fileInfo = this.LatestFiles.FirstOrDefault((f) => { return f.FilePath == file; });
                    if (fileInfo != null)
                    {
                        continue;
                    }

                    var fileSystemInfo = new System.IO.FileInfo(file);

                    FileInfo info = new FileInfo();
                    info.FilePath = file;
                    info.LastAccessTime = fileSystemInfo.LastAccessTime.ToString("yyyy-MM-dd HH:mm:ss");
                    this.LatestFiles.Add(info);
                }


                // The list built here is discarded right after, when LoadLatestFiles clears and
                // rereads the record just written.
                this.SaveLatestFiles();
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }

        }

        private void UpgradeLetestDirectorys()
        {
            try
            {
                // Conversion happens only when no current record exists; the legacy list is copied
                // with duplicates removed and no check that the directories still exist.
                string recordFilePath = this.GetNewDirectoryRecordsFilePath();
                if (File.Exists(recordFilePath))
                {
                    return;
                }


                recordFilePath = this.GetDirectoryRecordsFilePath();
                if (!File.Exists(recordFilePath))
                {
                    return;
                }

                this.LatestDirectorys.Clear();
                var paths = JsonUtil.Deserialize<List<string>>(File.ReadAllText(recordFilePath, System.Text.Encoding.UTF8));
                if (paths == null)
                {
                    return;
                }

                foreach (var directory in paths)
                {
                    if (!LatestDirectorys.Contains(directory))
                    {
                        LatestDirectorys.Add(directory);
                    }
                }


                this.SaveLatestDirectorys();
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }

        }

        /// <summary>
        /// 加载文件历史
        /// </summary>
        private void LoadLatestFiles()
        {
            // Exceptions are not caught here; the constructor task and Refresh log them.
            string recordFilePath = this.GetFileInfoListPath();



            // Clearing first means a missing or unreadable record leaves an empty history instead
            // of stale entries.
            this.LatestFiles.Clear();
            if (!File.Exists(recordFilePath))
            {
                return;
            }

            //加载文件记录
            string fileContent = string.Empty;
            // Interning maps every equal path string to one object, so all reads and writes of
            // this file that lock on its path inside the process run one at a time.
            lock (string.Intern(recordFilePath))
            {
                fileContent = File.ReadAllText(recordFilePath, System.Text.Encoding.UTF8);
            }

            var files = JsonUtil.Deserialize<List<Models.FileInfo>>(fileContent);
            if (files == null)
            {
                return;
            }

            // Entries with a repeated FilePath are dropped, keeping the first occurrence and the
            // stored order.
            foreach (var file in files)
            {
                FileInfo fileInfo = this.LatestFiles.FirstOrDefault((f) => { return f.FilePath == file.FilePath; });
                if (fileInfo != null)
                {
                    continue;
                }
                this.LatestFiles.Add(file);
            }

        }

        /// <summary>
        /// 加载文件夹历史
        /// </summary>
        private void LoadLatestDirectorys()
        {
            // Follows the same pattern as LoadLatestFiles: clear, read under the path lock,
            // deserialize, then skip duplicates.
            string recordFilePath = this.GetNewDirectoryRecordsFilePath();

            this.LatestDirectorys.Clear();
            if (!File.Exists(recordFilePath))
            {
                return;
            }

            //加载文件记录
            string fileContent = string.Empty;
            lock (string.Intern(recordFilePath))
            {
                fileContent = File.ReadAllText(recordFilePath, System.Text.Encoding.UTF8);
            }

            var directorys = JsonUtil.Deserialize<List<string>>(fileContent);
            if (directorys == null)
            {
                return;
            }

            foreach (var dir in directorys)
            {
                // Contains uses ordinal string equality, so paths differing only in letter case
                // are kept as separate entries.
                if (!LatestDirectorys.Contains(dir))
                {
                    LatestDirectorys.Add(dir);
                }
            }

        }



        /// <summary>
        /// The wrapper list is updated even while refreshing; only the disk write is suppressed.
        /// </summary>
        private void LatestFiles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.ChangeLatestFileInfosItems(e);

            if (!this.IsRefreshing)
            {
                this.SaveLatestFiles();
            }

        }

        private void LatestDirectorys_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!this.IsRefreshing)
            {
                this.SaveLatestDirectorys();
            }
        }

        /// <summary>
        /// The whole list is rewritten on every change, so an AddLatestFile that moves an existing
        /// entry and trims the list saves the file record up to three times. Failures are logged
        /// and not rethrown.
        /// </summary>
        public void SaveLatestFiles()
        {
            try
            {
                string recordFilePath = this.GetFileInfoListPath();
                string content = this.LatestFiles.ToJsonString();
                lock (string.Intern(recordFilePath))
                {
                    File.WriteAllText(recordFilePath, content, System.Text.Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        /// <summary>
        /// Same rewrite-everything pattern as SaveLatestFiles, for the directory list.
        /// </summary>
        private void SaveLatestDirectorys()
        {
            try
            {
                string recordFilePath = this.GetNewDirectoryRecordsFilePath();
                string content = this.LatestDirectorys.ToJsonString();

                lock (string.Intern(recordFilePath))
                {
                    File.WriteAllText(recordFilePath, content, System.Text.Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        /// <summary>
        /// Moves the file to the front of the history. For example, [b, a, c] plus a becomes [b, c]
        /// after the removal and then [a, b, c]; adding a new file to a 500-entry list gives 501
        /// entries, and the last one is dropped.
        /// </summary>
        public void AddLatestFile(string filePath)
        {
            try
            {
                //如果存在记录，删除重新添加
                FileInfo fileInfo = this.LatestFiles.FirstOrDefault((f) => { return f.FilePath == filePath; });
                // The match is an exact string comparison on FilePath, so differently written
                // forms of the same path create separate entries.
                if (fileInfo != null)
                {
                    this.LatestFiles.Remove(fileInfo);
                }

                //添加
                fileInfo = new FileInfo();
                fileInfo.FilePath = filePath;
                fileInfo.LastAccessTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                this.LatestFiles.Insert(0, fileInfo);

                if (this.LatestFiles.Count > MaxFileRecordCount)
                {
                    this.LatestFiles.RemoveAt(this.LatestFiles.Count - 1);
                }

                // The file's directory is also moved to index 0 of LatestDirectorys, which
                // GetLatestDirectory relies on; the directory list has no size cap.
                var directory = Path.GetDirectoryName(filePath);
                this.LatestDirectorys.Remove(directory);
                this.LatestDirectorys.Insert(0, directory);


            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        /// <summary>
        /// Matching entries are removed from the file history only; LatestDirectorys is left
        /// unchanged.
        /// </summary>
        public void RemoveLatestFile(string filePath)
        {
            try
            {
                //删除所有匹配的记录
                var fileInfos = this.LatestFiles.Where((f) => { return f.FilePath == filePath; }).ToList();
                if (fileInfos != null)
                {
                    fileInfos.ForEach((x) =>
                    {
                        LatestFiles.Remove(x);
                    });
                }



            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        /// <summary>
        /// Unlike ReadFile, write errors are not caught and reach the caller, and the history is
        /// updated only after a successful write.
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
        /// Returns an empty string for a missing file and for a failed read alike, so callers
        /// cannot tell either case from an empty file. The history is updated only after a
        /// successful read.
        /// </summary>
        public string ReadFile(string filePath, bool needLatest = true)
        {
            if (File.Exists(filePath))
            {
                try
                {
                    string content = string.Empty;
                    lock (string.Intern(filePath))
                    {
                        content = File.ReadAllText(filePath, System.Text.Encoding.UTF8);
                    }
                    if (needLatest)
                    {
                        AddLatestFile(filePath);
                    }
                    return content;
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex);
                }
            }

            return string.Empty;
        }


        /// <summary>
        /// A per-user folder, Files/&lt;current user id&gt;, under the document data directory,
        /// created on first use.
        /// </summary>
        public string GetDefaultDirectory()
        {
            //如果不存在保存文件夹，则生成
            var saveFilePath = Path.Combine(EnvironmentUtil.GetDocDataDir(true), "Files", AppViewModel.Instance.GetCurrentUserId());

            if (!Directory.Exists(saveFilePath))
            {
                Directory.CreateDirectory(saveFilePath);
            }

            return saveFilePath;
        }

        /// <summary>
        /// Index 0 is the most recently used directory because AddLatestFile inserts there; the
        /// default folder is the fallback when the history is empty.
        /// </summary>
        public string GetLatestDirectory()
        {
            if (this.LatestDirectorys.Count > 0)
            {
                return this.LatestDirectorys.First();
            }

            return this.GetDefaultDirectory();
        }

        #region IOptionViewModel

        private string _name;

        public string Name
        {
            get
            {
                if (_name == null)
                {
                    // The value is cached after the first lookup and reset by
                    // Instance_LanguageChanged, so the next read picks up the new language.
                    _name = (string)Utils.ResourceUtil.GetString("Home.Option.RecentFiles");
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
                this.OnPropertyChanged("Name");
                this.OnPropertyChanged(() => this.Name);
            }
        }


        private string _tipText;

        public string TipText
        {
            get
            {
                if (_tipText == null)
                {
                    // Uses the same resource key as Name, so the tip and the name show the same
                    // text.
                    _tipText = (string)Utils.ResourceUtil.GetString("Home.Option.RecentFiles");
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
                this.OnPropertyChanged("TipText");
                this.OnPropertyChanged(() => this.TipText);
            }
        }


        private Geometry _iconGeo;

        public Geometry IconGeo
        {
            get
            {
                if (_iconGeo == null)
                {
                    // The as cast yields null if the resource is missing or not a Geometry; the
                    // field then stays null and the lookup is repeated on the next read.
                    _iconGeo = Utils.ResourceUtil.GetObject("Geometrys.Icons.Home.Options.RecentFiles") as Geometry;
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
                this.OnPropertyChanged("IconGeo");
                this.OnPropertyChanged(() => this.IconGeo);
            }
        }

        private bool _isSelected;

        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }
            set
            {

                if (this._isSelected == value)
                {
                    return;
                }

                this._isSelected = value;
                this.OnPropertyChanged("IsSelected");
                this.OnPropertyChanged(() => this.IsSelected);
            }
        }


        private string _searchText;

        public string SearchText
        {
            get
            {
                return this._searchText;
            }
            set
            {

                if (this._searchText == value)
                {
                    return;
                }

                this._searchText = value;
                // Setting the text only refreshes bindings; the filter applies when Search runs.
                this.OnPropertyChanged("SearchCommand");
                this.OnPropertyChanged("SearchText");
                this.OnPropertyChanged(() => this.SearchText);
            }
        }


        /// <summary>
        /// While true, collection changes are not written to disk and RefreshCommand cannot
        /// execute.
        /// </summary>
        private bool isRefreshing = false;

        public bool IsRefreshing
        {
            get
            {
                return this.isRefreshing;
            }

            set
            {
                if (isRefreshing == value)
                {
                    return;
                }

                this.isRefreshing = value;
                this.OnPropertyChanged("RefreshCommand");
                this.OnPropertyChanged("IsRefreshing");
                this.OnPropertyChanged(() => IsRefreshing);
            }
        }

        #endregion IOptionViewModel

        /// <summary>
        /// Clearing the cached texts and raising change notifications makes bindings re-read the
        /// getters, which reload the strings from resources; IconGeo is not reset.
        /// </summary>
        private void Instance_LanguageChanged(object sender, EventArgs e)
        {
            //重置标题和提示
            _name = null;
            OnPropertyChanged(() => Name);
            _tipText = null;
            OnPropertyChanged(() => TipText);
        }

        #region LatestFileInfos

        /// <summary>
        /// Wrappers for LatestFiles, kept in the same order by ChangeLatestFileInfosItems, and the
        /// full, unfiltered source for Search.
        /// </summary>
        private ObservableCollection<FileInfoViewModel> _latestFileInfos;

        public ObservableCollection<FileInfoViewModel> LatestFileInfos
        {
            get
            {
                if (_latestFileInfos == null)
                {
                    _latestFileInfos = new ObservableCollection<FileInfoViewModel>();
                }

                return this._latestFileInfos;
            }
            set
            {

                if (object.Equals(this._latestFileInfos, value))
                {
                    return;
                }

                this._latestFileInfos = value;
                this.OnPropertyChanged("SearchCommand");
                this.OnPropertyChanged("ClearCommand");
                this.OnPropertyChanged("LatestFileInfos");
                this.OnPropertyChanged(() => LatestFileInfos);
            }
        }


        /// <summary>
        /// The part of LatestFileInfos currently shown: everything after a load, or the subset that
        /// matched the last Search.
        /// </summary>
        private ObservableCollection<FileInfoViewModel> _displayLatestFileInfos;

        public ObservableCollection<FileInfoViewModel> DisplayLatestFileInfos
        {
            get
            {
                if (_displayLatestFileInfos == null)
                {
                    _displayLatestFileInfos = new ObservableCollection<FileInfoViewModel>();
                }

                return this._displayLatestFileInfos;
            }
            set
            {

                if (object.Equals(this._displayLatestFileInfos, value))
                {
                    return;
                }

                this._displayLatestFileInfos = value;
                this.OnPropertyChanged("IsEmptyDisplayResult");
                this.OnPropertyChanged("SearchCommand");
                this.OnPropertyChanged("DisplayLatestFileInfos");
                this.OnPropertyChanged(() => this.DisplayLatestFileInfos);
                this.OnPropertyChanged(() => this.IsEmptyDisplayResult);
            }
        }

        /// <summary>
        /// 是否显示空
        /// </summary>
        public bool IsEmptyDisplayResult
        {
            get
            {
                // No backing field; DisplayLatestFileInfos_CollectionChanged raises its change
                // notification whenever the display list changes.
                return DisplayLatestFileInfos.Count == 0;
            }
        }


        #endregion LatestFileInfos

        #region
        /// <summary>
        /// 初始化最近文档
        /// </summary>
        private void InitializeRecent()
        {
            try
            {
                // At startup this runs before any handler is attached, and the handlers are
                // attached before the loop, so every wrapper added below also reaches
                // DisplayLatestFileInfos.
                LatestFileInfos.Clear();
                LatestFileInfos.CollectionChanged -= LatestFileInfos_CollectionChanged;
                LatestFileInfos.CollectionChanged += LatestFileInfos_CollectionChanged;
                DisplayLatestFileInfos.CollectionChanged -= DisplayLatestFileInfos_CollectionChanged;
                DisplayLatestFileInfos.CollectionChanged += DisplayLatestFileInfos_CollectionChanged;

                foreach (var recentFileInfo in LatestFiles)
                {
                    // The per-item try lets one entry whose wrapper cannot be built be logged and
                    // skipped without stopping the rest.
                    try
                    {
                        var fileInfo = new FileInfoViewModel(recentFileInfo);
                        LatestFileInfos.Add(fileInfo);
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Log(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        /// <summary>
        /// 操作项目
        /// </summary>
        /// <param name="e"></param>
        private void ChangeLatestFileInfosItems(NotifyCollectionChangedEventArgs e)
        {
            // New wrappers go to the same index their model has in LatestFiles, so AddLatestFile's
            // insert at 0 produces a wrapper at 0; if the index is out of range for the wrapper
            // list, the wrapper goes to the front.
            try
            {
                if (e.NewItems != null)
                {
                    foreach (Norlenex.Models.FileInfo fileInfo in e.NewItems)
                    {
                        FileInfoViewModel fileInfoViewModel = new FileInfoViewModel(fileInfo);

                        var index = LatestFiles.IndexOf(fileInfo);
                        if (index >= 0 && index <= LatestFileInfos.Count)
                        {
                            LatestFileInfos.Insert(index, fileInfoViewModel);
                        }
                        else
                        {

                            LatestFileInfos.Insert(0, fileInfoViewModel);
                        }
                    }
                }

                if (e.OldItems != null)
                {
                    // Removed models are matched to wrappers by path rather than by reference, so
                    // every wrapper whose FullPath equals the removed FilePath is dropped.
                    foreach (Norlenex.Models.FileInfo fileInfo in e.OldItems)
                    {
                        var viewModel = LatestFileInfos.Where((x) => { return x.FullPath == fileInfo.FilePath; }).ToList();
                        if (viewModel != null)
                        {
                            viewModel.ForEach((x) =>
                            {
                                LatestFileInfos.Remove(x);
                            });

                        }
                    }
                }

                // Clear on an ObservableCollection raises Reset with no old items, so the wrapper
                // list must be cleared explicitly; this is how a reload empties it.
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    LatestFileInfos.Clear();
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        private void LatestFileInfos_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {

            // The mirroring runs inside UIAction.Run, so indexes are read when the action
            // executes, not when the event fired.
            UIAction.Run(() =>
            {
                try
                {
                    if (e.NewItems != null)
                    {
                        foreach (FileInfoViewModel fileInfo in e.NewItems)
                        {
                            var index = LatestFileInfos.IndexOf(fileInfo);
                            // The display list can be shorter than LatestFileInfos after
                            // filtering. For example, with 10 wrappers, 3 displayed and a new one
                            // at index 7, the wrapper is appended; one no longer found (index -1)
                            // goes to the front.
                            if (index >= 0 && index <= DisplayLatestFileInfos.Count)
                            {
                                DisplayLatestFileInfos.Insert(index, fileInfo);
                            }
                            else if (index < 0)
                            {

                                DisplayLatestFileInfos.Insert(0, fileInfo);
                            }
                            else if (index > DisplayLatestFileInfos.Count)
                            {
                                DisplayLatestFileInfos.Add(fileInfo);
                            }
                        }
                    }


                    if (e.OldItems != null)
                    {
                        foreach (FileInfoViewModel fileInfo in e.OldItems)
                        {
                            // Removal here is by reference, since both lists hold the same wrapper
                            // objects.
                            DisplayLatestFileInfos.Remove(fileInfo);
                        }
                    }

                    if (e.Action == NotifyCollectionChangedAction.Reset)
                    {
                        DisplayLatestFileInfos.Clear();
                    }

                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex);
                }
            });

        }

        private void DisplayLatestFileInfos_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Keeps the empty-state binding current after every change to the displayed list.
                this.OnPropertyChanged(() => this.IsEmptyDisplayResult);
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }


        /// <summary>
        /// A new RelayCommand is built on every read, and its CanExecute reads _isSearching.
        /// </summary>
        public ICommand SearchCommand
        {
            get
            {
                return new RelayCommand(Search, () =>
                {
                    return !this._isSearching;
                });
            }
        }
        #region Search

        bool _isSearching = false;

        /// <summary>
        /// Runs synchronously, so _isSearching is true only while this call is running.
        /// </summary>
        public void Search()
        {
            try
            {
                _isSearching = true;
                // The snapshot protects the loop from changes to LatestFileInfos while the display
                // list is rebuilt.
                List<FileInfoViewModel> copy = LatestFileInfos.ToList();
                DisplayLatestFileInfos.Clear();

                foreach (var recentFileInfo in copy)
                {
                    // An empty SearchText or an item with an empty Name always matches; otherwise
                    // Contains does a case-sensitive ordinal substring test, so "rep" matches
                    // "report.txt" but not "Report.txt".
                    if (string.IsNullOrEmpty(SearchText))
                    {
                        DisplayLatestFileInfos.Add(recentFileInfo);
                    }
                    else if (string.IsNullOrEmpty(recentFileInfo.Name))
                    {
                        DisplayLatestFileInfos.Add(recentFileInfo);
                    }
                    else if (recentFileInfo.Name.Contains(SearchText))
                    {
                        DisplayLatestFileInfos.Add(recentFileInfo);
                    }
                }

            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
            finally
            {
                _isSearching = false;
            }
        }

        #endregion

        public ICommand ClearCommand
        {
            get
            {
                return new RelayCommand(Clear, () =>
                {
                    return !this._isClearing;
                });
            }
        }


        #region Clear

        bool _isClearing = false;

        public void Clear()
        {
            try
            {
                _isClearing = true;

                // Nothing happens unless the user confirms the dialog with OK.
                var dialog = new WPF.Views.DeleteLocalFileDialogView(Utils.ResourceUtil.GetString("Home.Option.Toolbar.Clear.RecentFiles.MsgTip"), null);
                if (dialog.ShowDialog(null) == MessageBoxResult.OK)
                {
                    // A null check state counts as unchecked, and the result is passed to every
                    // wrapper's Delete call.
                    bool fileOption = dialog.IsCheckedOption == true ? true : false;
                    try
                    {
                        MouseUtil.SetCursor(Cursors.Wait);

                        // Deleting may change LatestFileInfos, so the loop runs over a snapshot.
                        List<FileInfoViewModel> copy = LatestFileInfos.ToList();
                        foreach (var recentFileInfo in copy)
                        {
                            recentFileInfo.Delete(fileOption);
                        }

                    }
                    catch (Exception)
                    {

                        // The rethrow lets the outer handler log the error, while the inner
                        // finally still restores the cursor first.
                        throw;
                    }
                    finally
                    {
                        MouseUtil.SetCursor(Cursors.Arrow);
                    }
                }

            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
            finally
            {
                _isClearing = false;
            }
        }

        #endregion

        /// <summary>
        /// Built anew on each read; its CanExecute stays false while a refresh is in progress.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return new RelayCommand(Refresh, () =>
                {
                    return !this.IsRefreshing;
                });
            }
        }
        /// <summary>
        /// Returns at once; the reload runs on a background task. IsRefreshing suppresses saves
        /// while Clear and Add events rebuild the wrapper lists through the collection handlers.
        /// </summary>
        public void Refresh()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    this.IsRefreshing = true;
                    MouseUtil.SetCursor(Cursors.Wait);


                    // Directories load before files, in the same order as at startup.
                    this.LoadLatestDirectorys();
                    this.LoadLatestFiles();

                }
                catch (Exception ex)
                {
                    Utils.LogUtil.Log(ex);

                }
                finally
                {
                    // Resetting in finally re-enables saving and RefreshCommand even when loading
                    // fails.
                    this.IsRefreshing = false;
                    MouseUtil.SetCursor(Cursors.Arrow);
                }
            });


        }
        #endregion
    }
}
