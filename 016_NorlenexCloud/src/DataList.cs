/*
 * Keeps a per-owner, per-type list of records in sync between local JSON files and a cloud
 * service. Record infos live in an observable list plus two lookups, one keyed by local id and one
 * by cloud id. Item bodies are stored one file each, and the info list has its own file. Edits
 * save locally first and then upload on a background task, serialized by a second lock and by a
 * lock on the interned item id. Refresh pages through the cloud list and merges it by timestamps.
 * It then re-sends pending or never-uploaded items and drops records the cloud no longer returns,
 * waiting first for the updating flag that edits set.
 */
using System.Runtime;

namespace Norlenex.Cloud
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using Utils;

    
    /// <summary>
    /// 单条数据列表基类
    /// </summary>
    public abstract class DataList<T, O> : IDataList<T, O>
    where T : ICloudData
    where O : DataInfo, new()
    {
        /// <summary>
        /// Guards Infos and both lookups while Initialize, AddInfo and RemoveInfo change them.
        /// </summary>
        protected object _objectForLock = new object();
        /// <summary>
        /// 本地数据缓存
        /// </summary>
        protected Dictionary<string, O> _localDataInfosCache = new Dictionary<string, O>();
        /// <summary>
        /// 云端数据缓存
        /// </summary>
        protected Dictionary<string, O> _cloudDataInfosCache = new Dictionary<string, O>();
        /// <summary>
        /// Held for the whole of each background cloud action, so at most one such action runs at a
        /// time per list.
        /// </summary>
        private object _lockForCloudAction = new object();
        /// <summary>
        /// Set by edits and cleared when their cloud step finishes; Refresh waits while it is set.
        /// </summary>
        protected bool _isUpdating = false;
        /// <summary>
        /// Makes a Refresh call return at once while another one is running.
        /// </summary>
        protected bool _isRefreshing = false;

        public DataList(string dataType, string owner)
        {
            DataType = dataType;
            Owner = owner;
            PageSize = 30;
            // Infos is built inside UIAction.Run, like the list changes in Initialize, AddInfo and
            // RemoveInfo.
            UIAction.Run(() =>
            {
                Infos = new ObservableCollection<O>();
            });

        }

        /// <summary>
        /// Loads the saved infos into both lookups and Infos; until this runs, the lookups find
        /// nothing.
        /// </summary>
        public virtual void Initialize()
        {
            var infos = GetLocalInfoList();
            if (infos != null)
            {
                bool isChanged = false;
                foreach (var info in infos)
                {
                    // Only null is retried. GetCloudGuid returns an empty string when nothing is
                    // found, so that record is skipped on later starts.
                    if (info.CloudGuid == null)
                    {
                        info.CloudGuid = GetCloudGuid(info);
                        if (!string.IsNullOrWhiteSpace(info.CloudGuid))
                        {
                            isChanged = true;
                        }
                    }
                }
                UIAction.Run(() =>
                {
                    lock (_objectForLock)
                    {
                        foreach (var info in infos)
                        {
                            this._localDataInfosCache[info.Guid] = info;
                            if (!string.IsNullOrWhiteSpace(info.CloudGuid))
                            {
                                _cloudDataInfosCache[info.CloudGuid] = info;
                            }
                            Infos.Add(info);
                        }
                    }
                });
                // The info list is rewritten only when at least one record gained a non-blank
                // cloud id, not on every start.
                if (isChanged)
                {
                    SaveInfoList();
                }
            }
        }

        protected virtual string GetCloudGuid(O info)
        {
            var item = ReadLocalData(info);
            if (item != null)
            {
                return item.GetGuid() ?? string.Empty;
            }
            else
                return string.Empty;
        }


        /// <summary>
        /// Registers the info in Infos and in the lookups, adding it to the cloud lookup only when
        /// it has a cloud id. With sort, it copies Infos, adds the info, sorts by Index then newest
        /// first, and inserts at the found position, which also becomes its Index. Example: Infos
        /// holds Index 0, 1, 2 and the new info has Index 1 with a later time, so it lands at
        /// position 1.
        /// </summary>
        protected void AddInfo(O info, bool sort = false)
        {
            UIAction.Run(() =>
            {
                lock (_objectForLock)
                {
                    _localDataInfosCache[info.Guid] = info;
                    if (!string.IsNullOrWhiteSpace(info.CloudGuid))
                    {
                        _cloudDataInfosCache[info.CloudGuid] = info;
                    }
                    if (sort)
                    {
                        List<O> items = Infos.ToList();
                        items.Add(info);
                        items.Sort(new DataInfoCompare());
                        int index = items.IndexOf(info);
                        info.Index = index;
                        Infos.Insert(index, info);
                    }
                    else
                    {
                        Infos.Add(info);
                    }
                }
            });
        }
        /// <summary>
        /// Undoes AddInfo by dropping the info from Infos and both lookups; no file is touched.
        /// </summary>
        protected void RemoveInfo(O info)
        {
            UIAction.Run(() =>
            {
                lock (_objectForLock)
                {
                    Infos.Remove(info);
                    _localDataInfosCache.Remove(info.Guid);
                    if (!string.IsNullOrWhiteSpace(info.CloudGuid))
                        _cloudDataInfosCache.Remove(info.CloudGuid);
                }
            });
        }

        /// <summary>
        /// 数据分类
        /// </summary>
        public string DataType { get; protected set; }

        /// <summary>
        /// 数据所有者
        /// </summary>
        public string Owner { get; protected set; }

        public int PageSize { get; set; }

        /// <summary>
        /// 数据项列表
        /// </summary>
        public ObservableCollection<O> Infos { get; protected set; }


        /// <summary>
        /// Runs the action on a task-pool thread under _lockForCloudAction. Exceptions are logged
        /// and swallowed, so later steps of the action are skipped, including clearing _isUpdating;
        /// a later Refresh then waits out its 30-second limit.
        /// </summary>
        protected void DoCloudActionAsync(Action action)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    lock (_lockForCloudAction)
                    {
                        action();
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex);
                }
            });
        }

        #region 上传相关

        /// <summary>
        /// 添加新数据
        /// </summary>
        public virtual O Add(T item)
        {
            // Adds the item locally at once and returns its info, then uploads in the background.
            // SaveLocalData runs UpdateInfo, so the item's own time replaces the time set here
            // whenever the item has one.
            _isUpdating = true;
            O info = GetDataInfo(item);
            info.LastUpdateTime = DateTime.Now;
            info.Index = 0;
            SaveLocalData(item, info);
            AddInfo(info);
            SaveInfoList();
            DoCloudActionAsync(() =>
            {
                // Locking the interned id string serializes work on the same item across threads
                // and lists, because equal interned strings are one object.
                lock (string.Intern(info.Guid))
                {
                    UpdateData(info, item);
                    // Upload's result is ignored here. UpdateInfo then copies whatever cloud id
                    // and time the item carries back into the info.
                    Upload(item);
                    UpdateInfo(item, info);
                    SaveLocalData(item, info);
                    SaveInfoList();
                    _isUpdating = false;
                }
            });
            return info;
        }

        /// <summary>
        /// 上传数据
        /// </summary>
        public virtual O AddSync(T item)
        {
            // Same steps as Add, but the upload runs on the caller's thread, outside
            // _lockForCloudAction, and the info list is written only after the upload.
            _isUpdating = true;
            O info = GetDataInfo(item);
            info.LastUpdateTime = DateTime.Now;
            info.Index = 0;
            SaveLocalData(item, info);
            AddInfo(info);
            lock (string.Intern(info.Guid))
            {
                UpdateData(info, item);
                Upload(item);
                UpdateInfo(item, info);
                SaveLocalData(item, info);
                SaveInfoList();
                _isUpdating = false;
            }
            return info;
        }

        /// <summary>
        /// Re-sends an existing record without adding it to Infos; Refresh uses this for items that
        /// never got a cloud id.
        /// </summary>
        public virtual void Add(T item, O info)
        {
            _isUpdating = true;
            UpdateData(info, item);
            info.LastUpdateTime = DateTime.Now;
            SaveLocalData(item, info);
            SaveInfoList();
            DoCloudActionAsync(() =>
            {
                lock (string.Intern(info.Guid))
                {
                    UpdateData(info, item);
                    Upload(item);
                    UpdateInfo(item, info);
                    SaveLocalData(item, info);
                    SaveInfoList();
                    _isUpdating = false;
                }
            });
        }

        /// <summary>
        /// Removes the record and saves the info list before deleting the local file, then deletes
        /// the cloud copy in the background. Subclasses may override DeleteLocalData to keep the
        /// file.
        /// </summary>
        public virtual void Remove(O info)
        {
            _isUpdating = true;
            RemoveInfo(info);
            SaveInfoList();
            DeleteLocalData(info);
            DoCloudActionAsync(() =>
            {
                DeleteCloudData(info);
                _isUpdating = false;
            });
        }

        /// <summary>
        /// Removes from Infos directly rather than through UIAction. It then deletes the item file
        /// under a lock on its interned path, the same lock ReadLocalData takes. Failures are only
        /// logged.
        /// </summary>
        public virtual void DeleteLocalData(O info)
        {
            try
            {
                Infos.Remove(info);
                string path = GetLocalDataFilePath(info);
                lock (string.Intern(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        public abstract void DeleteCloudData(O info);

        /// <summary>
        /// 刷新数据时调用，用于判断云端是否有修改
        /// </summary>
        protected virtual bool IsCloudDataChanged(T data, O localInfo)
        {
            // For the Public owner every cloud version counts as changed.
            if (Owner == DataOwner.Public)
                return true;
            // Needs a cloud time, because Value throws on null, so Refresh calls this only after
            // HasValue. Equal times count as changed: cloud 10:05 against local 10:05 gives true,
            // while cloud 10:00 against local 10:05 gives false.
            return data.GetLastUpdateTime().Value >= localInfo.LastUpdateTime;
        }

        /// <summary>
        /// 获取数据点文件地址
        /// </summary>
        public virtual string GetLocalDataFilePath(O info)
        {
            // Gives the path doc data dir/Owner/DataType/Guid.json. SaveLocalData builds the same
            // path without calling this, so overriding it changes reads and deletes but not saves.
            return GetDataFilePath(Owner, DataType, info.Guid);
        }

        /// <summary>
        /// Marks the record pending, moves it to Index 0, saves it locally, then uploads in the
        /// background. IsChanged is cleared only when Upload returns true, so after a failed upload
        /// the next Refresh re-sends the record through its IsChanged branch.
        /// </summary>
        public void Update(T item, O info)
        {
            try
            {
                _isUpdating = true;
                info.IsChanged = true;
                info.Index = 0;
                UpdateData(info, item);
                SaveLocalData(item, info);
                UpdateInfo(item, info);
                SaveInfoList();
                DoCloudActionAsync(() =>
                {
                    lock (string.Intern(info.Guid))
                    {
                        UpdateData(info, item);
                        if (Upload(item))
                        {
                            UpdateInfo(item, info);
                            info.IsChanged = false;
                            SaveInfoList();
                        }
                        _isUpdating = false;
                    }
                });
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
                _isUpdating = false;
            }
        }

        /// <summary>
        /// Same as Update, but the upload runs on the caller's thread without _lockForCloudAction.
        /// </summary>
        public void UpdateSync(T item, O info)
        {
            try
            {
                _isUpdating = true;
                info.IsChanged = true;
                info.Index = 0;
                UpdateData(info, item);
                SaveLocalData(item, info);
                UpdateInfo(item, info);
                SaveInfoList();
                lock (string.Intern(info.Guid))
                {
                    UpdateData(info, item);
                    if (Upload(item))
                    {
                        UpdateInfo(item, info);
                        info.IsChanged = false;
                        SaveInfoList();
                    }
                    _isUpdating = false;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
                _isUpdating = false;
            }
        }

        /// <summary>
        /// Copies a known cloud id onto the item, so the item and its info name the same cloud
        /// record. With no cloud id, the item's own id is left as it is.
        /// </summary>
        protected virtual void UpdateData(O info, T item)
        {
            if (info != null && !string.IsNullOrWhiteSpace(info.CloudGuid))
                item.SetGuid(info.CloudGuid);
        }

        /// <summary>
        /// Returns whether the upload succeeded; only Update and UpdateSync act on the result.
        /// </summary>
        protected abstract bool Upload(T item);
        #endregion

        #region 更新相关
        /// <summary>
        /// 根据数据对象获取数据信息
        /// </summary>
        public virtual O GetDataInfo(T item)
        {
                // A newly created info is not registered in the lookups or Infos; callers do that
                // through AddInfo.
                O info = TryGetInfo(item);
                if (info == null)
                {
                    return CreateDataInfo(item);
                }
                else
                    return info;
        }

        /// <summary>
        /// 尝试获取本地数据信息
        /// </summary>
        public virtual O TryGetInfo(T item)
        {
            return GetDataInfoByGuid(item.GetGuid());
        }

        /// <summary>
        /// 创建数据信息
        /// </summary>
        protected virtual O CreateDataInfo(T item)
        {
            // Reuses the item's id when it is not blank, otherwise makes a new GUID. CloudGuid
            // stays null until UpdateInfo fills it.
            string guid = item.GetGuid();
            if (string.IsNullOrWhiteSpace(guid))
            {
                guid = System.Guid.NewGuid().ToString();
            }
            var info = new O()
            {
                Guid = guid
            };
            return info;
        }
        /// <summary>
        /// 根据GUID获取本地数据信息
        /// </summary>
        public virtual O GetDataInfoByGuid(string guid)
        {
            // Blank ids return null. Otherwise it searches the local-id lookup, then the cloud-id
            // lookup, then scans Infos for either id, which finds records that are in Infos but
            // missing from the lookups.
            if (string.IsNullOrWhiteSpace(guid))
                return default(O);
            if (_localDataInfosCache.ContainsKey(guid))
                return _localDataInfosCache[guid];
            if (_cloudDataInfosCache.ContainsKey(guid))
                return _cloudDataInfosCache[guid];
            return Infos.FirstOrDefault(info => info.CloudGuid == guid || info.Guid == guid);
        }

        /// <summary>
        /// 根据数据信息获取数据对象
        /// </summary>
        public virtual T ReadLocalData(O dataInfo)
        {
            try
            {
                var filePath = GetLocalDataFilePath(dataInfo);
                // A missing file or a failed read gives default(T), so callers must handle that
                // value.
                if (File.Exists(filePath))
                {
                    lock (string.Intern(filePath))
                    {
                        var json = File.ReadAllText(filePath, Encoding.UTF8);
                        return JsonUtil.Deserialize<T> (json);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
            return default(T);
        }
        #endregion

        

        #region 刷新相关

        /// <summary>
        /// 刷新
        /// </summary>
        public virtual void Refresh()
        {
            if (_isRefreshing)
                return;
            _isRefreshing = true;
            int time = 0;
            // Polls every 100 ms while an edit is pending and gives up after about 30 s. The
            // counter passes 30000 on the 301st sleep, and the refresh is then skipped.
            while (_isUpdating)
            {
                System.Threading.Thread.Sleep(100);
                time += 100;
                if (time > 30 * 1000)
                {
                    _isRefreshing = false;
                    return;
                }
            }
            try
            {
                DateTime refreshTime = DateTime.Now;
                int pageindex = 0;
                int pageSize = PageSize;
                // A PageSize below 1 is raised to 1 so paging always moves forward.
                if (pageSize < 1)
                    pageSize = 1;
                int total = 0;
                int count = 0;
                Dictionary<string, O> refreshedInfos = new Dictionary<string, O>();
                while (true)
                {
                    var response = GetPageList(pageindex, pageSize);
                    // A failed page ends the refresh before the deletion pass, so nothing is
                    // removed on partial data.
                    if (!response.IsSuccess)
                    {
                        _isRefreshing = false;
                        return;
                    }
                    if (response.Data == null || response.Data.Count < 1)
                        break;
                    total = response.Total;
                    // Global position of this page's first item; for example, page 2 with 30 items
                    // per page starts at 60.
                    int index = pageindex * pageSize;
                    pageindex++;
                    count += response.Data.Count;
                    foreach (var item in response.Data)
                    {
                        O info = TryGetInfo(item);
                        if (info == null)
                        {
                            // A new item gets an info, its file and a sorted insert. AddInfo's
                            // sort may change Index, which is set back to the page position
                            // further down.
                            info = GetDataInfo(item);
                            info.Index = index;
                            SaveLocalData(item, info);
                            refreshedInfos[info.Guid] = info;
                            info.IsChanged = false;
                            AddInfo(info, true);
                        }
                        else
                        {
                            info.Index = index;
                            refreshedInfos[info.Guid] = info;
                            //云端有历史数据更新
                            DateTime? cloudLastUpdateTime = item.GetLastUpdateTime();
                            if (cloudLastUpdateTime.HasValue)
                            {
                                // The cloud version is newer, equally new or Public, so its time
                                // is taken and the local file is overwritten.
                                if (IsCloudDataChanged(item, info))
                                {
                                    info.LastUpdateTime = cloudLastUpdateTime.Value;
                                    info.IsChanged = false;
                                    SaveLocalData(item, info);
                                }
                                else
                                {
                                    // For non-Public data, a false IsCloudDataChanged means the
                                    // cloud time is older, so the local copy holds unsent edits
                                    // and is marked pending.
                                    if (cloudLastUpdateTime < info.LastUpdateTime)
                                    {
                                        info.IsChanged = true;
                                    }
                                    else
                                    {
                                        //更新
                                        info.IsChanged = false;
                                    }
                                }
                            }
                            else
                            {
                                // With no cloud time the cloud copy wins and is stamped with the
                                // current time.
                                info.LastUpdateTime = DateTime.Now;
                                info.IsChanged = false;
                                SaveLocalData(item, info);
                            }
                            // UpdateInfo sets LastUpdateTime to the cloud time whenever one
                            // exists, even in the pending case. From then on only IsChanged
                            // records that the local copy is newer.
                            UpdateInfo(item, info);
                        }
                        info.Index = index;
                        index++;
                    }
                    // Stops once as many items as the reported total have been read; an empty page
                    // also stops the loop.
                    if (count >= total)
                        break;
                }
                //删除云端已删除数据
                List<O> infos = Infos.ToList();
                foreach (var info in infos)
                {
                    // A record counts as seen when its local id, or its cloud id, is a key of
                    // refreshedInfos, which is keyed by local ids.
                    if (!refreshedInfos.ContainsKey(info.Guid) && (string.IsNullOrEmpty(info.CloudGuid) || !refreshedInfos.ContainsKey(info.CloudGuid)))
                    {
                        // 读取本地数据
                        var item = ReadLocalData(info);
                        // 无 Guid 数据，补发
                        if (item != null && string.IsNullOrWhiteSpace(item.GetGuid()))
                        {
                            // An item that still has no id was never uploaded, so it is re-sent
                            // rather than deleted.
                            Add(item, info);
                        }
                        // 否则需要删除
                        else if (info.LastUpdateTime < refreshTime)
                        {
                            // Only records last updated before this refresh began are dropped, and
                            // only from the list and lookups. Their files stay and the cloud is
                            // not called.
                            RemoveInfo(info);
                        }
                    }
                    // 本地更新，需要同步到云端
                    else if (info.IsChanged)
                    {
                        var item = ReadLocalData(info);
                        // Pending local edits are re-sent. Update sets _isUpdating again, and a
                        // following Refresh waits for it.
                        Update(item, info);
                    }
                }
                SaveInfoList();
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
            // Also reached after the catch, so a thrown error still lets the next Refresh run.
            _isRefreshing = false;
        }
        protected abstract Response<List<T>> GetPageList(int pageIndex, int pageSize);

        /// <summary>
        /// 根据云端更新数据项
        /// </summary>
        protected virtual void UpdateInfo(T data, O localInfo)
        {
            // Fills CloudGuid only while it is blank, so a cloud id once set is never replaced.
            // The time is copied only when the item has one.
            if (string.IsNullOrWhiteSpace(localInfo.CloudGuid))
                localInfo.CloudGuid = data.GetGuid();
            DateTime? LastUpdateTime = data.GetLastUpdateTime();
            if (LastUpdateTime.HasValue)
            {
                localInfo.LastUpdateTime = LastUpdateTime.Value;
            }
        }
        #endregion
        #region 本地文件路径
        public virtual void SaveInfoList()
        {
            // Writes a snapshot of Infos in its current order.
            var dataInfos = Infos.ToList();
            var path = GetInfoListFilePath();
            JsonUtil.Save(path, dataInfos);
        }
        protected virtual List<O> GetLocalInfoList()
        {
            return GetInfoList(Owner);
        }

        protected virtual List<O> GetInfoList(string owner)
        {
            var filePath = GetInfoListFilePath();
            // Reads the info-list file for this list's Owner and DataType.
            return JsonUtil.Read<List<O>>(filePath);
        }

        /// <summary>
        /// 将单条数据保存到文件
        /// </summary>
        public virtual void SaveLocalData(T item, O info)
        {
            // A null info gets a new one that only names the file; it is neither registered nor
            // returned. Otherwise UpdateInfo first copies the item's cloud id and time into the
            // info.
            if (info == null)
            {

                info = CreateDataInfo(item);
            }
            else
            {
                UpdateInfo(item, info);
            }
            var filePath = GetDataFilePath(Owner, DataType, info.Guid);
            JsonUtil.Save(filePath, item);
        }

        protected static string GetDataFilePath(string ownerID, string dataType, string guid)
        {
            // Example: owner Default, type Notes and id abc give doc data
            // dir/Default/Notes/abc.json.
            return Path.Combine(EnvironmentUtil.GetDocDataDir(), ownerID, dataType, guid + ".json");
        }

        protected virtual string CombineInfoListFilePath(string baseDir, string ownerID, string dataType)
        {
            // Example: base dir D, owner Default and type Notes give D/Default/NotesList.json.
            return Path.Combine(baseDir, ownerID, dataType + "List.json");
        }

        protected virtual string GetInfoListFilePath()
        {
            return CombineInfoListFilePath(EnvironmentUtil.GetDocDataDir(), Owner, DataType);
        }

        protected static string GetOldDataFilePath(string ownerID, string dataType, string guid)
        {
            // Same layout as GetDataFilePath, but under the app data directory.
            return Path.Combine(EnvironmentUtil.GetAppDataDir(), ownerID, dataType, guid + ".json");
        }

        protected virtual string GetOldInfoListFilePath()
        {
            return CombineInfoListFilePath(EnvironmentUtil.GetAppDataDir(), Owner, DataType);
        }
        #endregion
    }
}
