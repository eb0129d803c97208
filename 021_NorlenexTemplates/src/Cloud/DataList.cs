/*
 * Tracks the data infos of one owner and data type in three places: the observable Infos
 * collection for the UI, two dictionaries keyed by local Guid and by CloudGuid, and a JSON info
 * list file. Adding or updating first writes the item to its own JSON file and saves the info
 * list. The upload is then queued on a background task, and that list's cloud actions run one at a
 * time and log their failures. Changes to Infos go through UIAction.Run. Between BeginBulkUpdate
 * and EndBulkUpdate those changes are queued instead and applied together in one pass.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using norlenex.Util;

namespace Norlenex.Templates.Cloud;

public abstract partial class DataList<T, O> : IDataList<T, O> where T : ICloudData where O : DataInfo, new()
{
    /// <summary>
    /// Read and written from several threads; while true, AddInfo and RemoveInfo queue their
    /// collection changes instead of posting them to the UI.
    /// </summary>
    private volatile bool _isBulkUpdating;
    /// <summary>
    /// Both pending lists are guarded by locking this list object.
    /// </summary>
    private readonly List<O> _pendingBulkAddInfos = [];
    private readonly List<O> _pendingBulkRemoveInfos = [];
    /// <summary>
    /// Serializes every action started by DoCloudActionAsync on this list, so uploads and cloud
    /// deletes never overlap.
    /// </summary>
    private object _lockForCloudAction = new();
    /// <summary>
    /// Each add, update or remove sets this, and its cloud step clears it; with overlapping calls,
    /// the first step to finish clears it for all of them.
    /// </summary>
    protected bool _isUpdating;

    /// <summary>
    /// Keyed by local Guid and holds every info added through AddInfo or Initialize.
    /// </summary>
    protected Dictionary<string, O> _localDataInfosCache = new();

    /// <summary>
    /// Guards both caches and every change made to Infos.
    /// </summary>
    protected object _objectForLock = new();

    protected bool _isRefreshing;

    /// <summary>
    /// Keyed by CloudGuid and only holds infos whose CloudGuid is not blank.
    /// </summary>
    protected Dictionary<string, O> _cloudDataInfosCache = new();

    public DataList(string dataType, string owner)
    {
        DataType = dataType;
        Owner = owner;
        // Default page size; the paging methods take the page size as an argument.
        PageSize = 12;
        // Created here, on the constructing thread: a list built on a worker (the private template
        // list after a sign-in) is refreshed there at once; its changes go to the UI thread.
        Infos = [];
    }

    public string DataType { get; protected set; }

    public string Owner { get; protected set; }

    public int PageSize { get; set; }

    public ObservableCollection<O> Infos { get; protected set; }

    /// <summary>
    /// Loads the saved info list, fills in missing CloudGuid values, and registers each info in the
    /// caches and Infos on the UI thread. If no list could be read, nothing changes.
    /// </summary>
    public virtual void Initialize()
    {
        var infos = GetLocalInfoList();
        if (infos != null)
        {
            var isUpdate = false;
            foreach (var item in infos)
                if (item.CloudGuid == null)
                {
                    item.CloudGuid = GetCloudGuid(item);
                    // A blank result counts as no change, so the list is only saved again when at
                    // least one real CloudGuid was found.
                    if (!string.IsNullOrWhiteSpace(item.CloudGuid))
                        isUpdate = true;
                }

            UIAction.Run(() =>
            {
                lock (_objectForLock)
                {
                    foreach (var item in infos)
                    {
                        _localDataInfosCache[item.Guid] = item;
                        if (!string.IsNullOrWhiteSpace(item.CloudGuid)) _cloudDataInfosCache[item.CloudGuid] = item;
                        Infos.Add(item);
                    }
                }
            });

            if (isUpdate) SaveInfoList();
        }
    }

    /// <summary>
    /// The queue is cleared before the flag is raised, so leftovers from an earlier bulk are never
    /// applied.
    /// </summary>
    public void BeginBulkUpdate()
    {
        lock (_pendingBulkAddInfos)
        {
            _pendingBulkAddInfos.Clear();
            _pendingBulkRemoveInfos.Clear();
        }

        _isBulkUpdating = true;
    }

    public void EndBulkUpdate()
    {
        // With the flag dropped first, calls from now on post straight to the UI, while the
        // already queued changes are drained below.
        _isBulkUpdating = false;

        List<O> pendingAdds;
        List<O> pendingRemoves;
        lock (_pendingBulkAddInfos)
        {
            // Snapshots are taken under the lock, so the UI action works on copies that later
            // calls cannot alter.
            pendingAdds = _pendingBulkAddInfos.ToList();
            pendingRemoves = _pendingBulkRemoveInfos.ToList();
            _pendingBulkAddInfos.Clear();
            _pendingBulkRemoveInfos.Clear();
        }

        if (pendingAdds.Count == 0 && pendingRemoves.Count == 0) return;

        UIAction.Run(() =>
        {
            lock (_objectForLock)
            {
                // In the single UI action, removals are applied before additions.
                foreach (var info in pendingRemoves) Infos.Remove(info);

                foreach (var info in pendingAdds) Infos.Add(info);
            }
        });
    }

    /// <summary>
    /// The caches are updated at once, even during a bulk update; only the change to Infos is
    /// deferred or posted to the UI thread.
    /// </summary>
    protected void AddInfo(O info, bool sort = false)
    {
        lock (_objectForLock)
        {
            _localDataInfosCache[info.Guid] = info;
            if (!string.IsNullOrWhiteSpace(info.CloudGuid)) _cloudDataInfosCache[info.CloudGuid] = info;
        }

        if (_isBulkUpdating)
        {
            lock (_pendingBulkAddInfos)
            {
                _pendingBulkAddInfos.Add(info);
            }

            return;
        }

        UIAction.Run(() =>
        {
            lock (_objectForLock)
            {
                if (sort)
                {
                    // Sorted insert: the info is sorted into a copy to find its position, and that
                    // position becomes its Index. For example, with existing infos at Index 0
                    // (older) and 1, a new info with Index 0 and a newer time sorts to position 0
                    // and is inserted first.
                    var list = Infos.ToList();
                    list.Add(info);
                    list.Sort(new DataInfoCompare());
                    var index = list.IndexOf(info);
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
    /// Mirrors AddInfo: the caches drop the info at once, and the removal from Infos is deferred or
    /// posted to the UI.
    /// </summary>
    protected void RemoveInfo(O info)
    {
        lock (_objectForLock)
        {
            _localDataInfosCache.Remove(info.Guid);
            if (!string.IsNullOrWhiteSpace(info.CloudGuid)) _cloudDataInfosCache.Remove(info.CloudGuid);
        }

        if (_isBulkUpdating)
        {
            // The add list's lock also guards the remove list.
            lock (_pendingBulkAddInfos)
            {
                _pendingBulkRemoveInfos.Add(info);
            }

            return;
        }

        UIAction.Run(() =>
        {
            lock (_objectForLock)
            {
                Infos.Remove(info);
            }
        });
    }

    /// <summary>
    /// Runs the action on a task without waiting for it. Exceptions are logged and not rethrown, so
    /// callers never see cloud failures.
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
            catch (Exception e)
            {
                Log.Error($"Error:{e}");
            }
        });
    }

    /// <summary>
    /// For each info from GetDataInfo, saves the item locally, registers the info and saves the
    /// list at once, then queues the cloud upload.
    /// </summary>
    public virtual List<O> Add(T item)
    {
        _isUpdating = true;
        var newInfos = GetDataInfo(item);
        foreach (var info in newInfos)
        {
            info.LastUpdateTime = DateTime.Now;
            // Index 0 places the new entry at the top in DataInfoCompare order.
            info.Index = 0;
            SaveLocalData(item, info);
            AddInfo(info);
            SaveInfoList();
            DoCloudActionAsync(() =>
            {
                // Locking the interned Guid string serializes all work on the same info across
                // every method and list in the process that locks the same string.
                lock (string.Intern(info.Guid))
                {
                    UpdateData(info, item);
                    // Here the result of Upload is not checked, so UpdateInfo and the saves run
                    // whatever it returns.
                    Upload(item);
                    UpdateInfo(item, info);
                    SaveLocalData(item, info);
                    SaveInfoList();
                    _isUpdating = false;
                }
            });
        }

        return newInfos;
    }

    /// <summary>
    /// Same sequence as Add, but for exactly one info, taken from GetDataInfoSingle.
    /// </summary>
    public virtual O AddSingle(T item)
    {
        _isUpdating = true;
        var info = GetDataInfoSingle(item);
        info.LastUpdateTime = DateTime.Now;
        info.Index = 0;
        SaveLocalData(item, info);
        AddInfo(info);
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
        return info;
    }

    /// <summary>
    /// Runs the whole add, upload included, on the calling thread, without the cloud action lock.
    /// Exceptions reach the caller.
    /// </summary>
    public virtual List<O> AddSync(T item)
    {
        _isUpdating = true;
        var newInfos = GetDataInfo(item);
        foreach (var info in newInfos)
        {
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
        }

        return newInfos;
    }

    /// <summary>
    /// Used for an info that already exists. AddInfo is not called, so Infos and the caches are
    /// left as they are.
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
    /// Removes the info locally and from the list file at once; the cloud delete follows in the
    /// background.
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
    /// Drops the info from Infos on the calling thread and deletes its data file under a lock on
    /// the interned path. File.Delete does nothing when the file is missing, and other errors are
    /// logged.
    /// </summary>
    public virtual void DeleteLocalData(O info)
    {
        try
        {
            Infos.Remove(info);
            var dataFilePath = GetLocalDataFilePath(info);
            lock (string.Intern(dataFilePath))
            {
                File.Delete(dataFilePath);
            }
        }
        catch (Exception e)
        {
            Log.Error($"Error:{e}");
        }
    }

    public virtual string GetLocalDataFilePath(O info)
    {
        return GetDataFilePath(Owner, DataType, info.Guid);
    }

    public abstract void DeleteCloudData(O info);

    /// <summary>
    /// IsChanged stays true until an upload succeeds, so an info saved with IsChanged true still
    /// has a change waiting to reach the cloud. A failed upload leaves the flag set but still
    /// clears _isUpdating.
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
        catch (Exception e)
        {
            Log.Error($"Error:{e}");
            _isUpdating = false;
        }
    }

    /// <summary>
    /// Same steps as Update, but the upload runs on the calling thread; errors are logged and clear
    /// _isUpdating.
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
        catch (Exception e)
        {
            Log.Error($"Error:{e}");
            _isUpdating = false;
        }
    }

    /// <summary>
    /// Returns the info already known for the item if TryGetInfo finds one; otherwise a new one
    /// from CreateDataInfo.
    /// </summary>
    public virtual O GetDataInfoSingle(T item)
    {
        var list = TryGetInfo(item);
        if (list == null) return CreateDataInfo(item);
        return list;
    }

    /// <summary>
    /// An existing info comes back as a one-element list; otherwise CreateDataInfos may return
    /// several.
    /// </summary>
    public virtual List<O> GetDataInfo(T item)
    {
        var dataInfo = TryGetInfo(item);
        if (dataInfo == null) return CreateDataInfos(item);
        return
        [
            dataInfo
        ];
    }

    /// <summary>
    /// Looks in the Guid cache first, then the CloudGuid cache, then scans Infos for either key. A
    /// blank guid returns null at once.
    /// </summary>
    public virtual O GetDataInfoByGuid(string guid)
    {
        if (string.IsNullOrWhiteSpace(guid)) return null;
        if (_localDataInfosCache.ContainsKey(guid)) return _localDataInfosCache[guid];

        if (_cloudDataInfosCache.ContainsKey(guid)) return _cloudDataInfosCache[guid];
        return Infos.FirstOrDefault(info => info.CloudGuid == guid || info.Guid == guid);
    }

    protected abstract Response<List<T>> GetPageList(int pageIndex, int pageSize);
    protected abstract bool Upload(T item);

    /// <summary>
    /// By default this just wraps the synchronous page call; subclasses can supply a truly
    /// asynchronous one.
    /// </summary>
    protected virtual Task<Response<List<T>>> GetPageListAsync(int pageIndex, int pageSize)
    {
        return Task.FromResult(GetPageList(pageIndex, pageSize));
    }

    /// <summary>
    /// Returns default when the file is missing or cannot be read or parsed.
    /// </summary>
    public virtual T ReadLocalData(O dataInfo)
    {
        try
        {
            var dataFilePath = GetLocalDataFilePath(dataInfo);
            if (File.Exists(dataFilePath))
                lock (string.Intern(dataFilePath))
                {
                    return JsonUtil.Deserialize<T>(File.ReadAllText(dataFilePath, System.Text.Encoding.UTF8));
                }
        }
        catch (Exception e)
        {
            Log.Error($"Error:{e}");
        }

        return default;
    }

    public virtual void Refresh()
    {
        // Blocks the caller until the asynchronous refresh completes.
        RefreshAsync().GetAwaiter().GetResult();
    }

    /// <summary>
    /// Writes a snapshot of Infos, so the file reflects only changes already applied to the
    /// collection.
    /// </summary>
    public virtual void SaveInfoList()
    {
        var list = Infos.ToList();
        JsonUtil.Save(GetInfoListFilePath(), list);
    }

    /// <summary>
    /// With a null info, one is created only to get a Guid for the file path; it is not registered
    /// in the caches or Infos.
    /// </summary>
    public virtual void SaveLocalData(T item, O info)
    {
        if (info == null)
            info = CreateDataInfo(item);
        else
            UpdateInfo(item, info);
        JsonUtil.Save(GetDataFilePath(Owner, DataType, info.Guid), item);
    }

    protected virtual List<O> GetLocalInfoList()
    {
        return GetInfoList(Owner);
    }

    protected virtual List<O> GetInfoList(string owner)
    {
        return JsonUtil.Read<List<O>>(GetInfoListFilePath());
    }

    /// <summary>
    /// Data files live at docdata/owner/dataType/guid.json.
    /// </summary>
    protected static string GetDataFilePath(string ownerID, string dataType, string guid)
    {
        return Path.Combine(EnvironmentUtil.GetDocDataDir(true), ownerID, dataType, guid + ".json");
    }

    /// <summary>
    /// For example, owner Default and data type Font give Default/FontList.json under baseDir.
    /// </summary>
    protected virtual string CombineInfoListFilePath(string baseDir, string ownerID, string dataType)
    {
        return Path.Combine(baseDir, ownerID, dataType + "List.json");
    }

    protected virtual string GetInfoListFilePath()
    {
        return CombineInfoListFilePath(EnvironmentUtil.GetDocDataDir(true), Owner, DataType);
    }

    /// <summary>
    /// Same layout as GetDataFilePath, under the application data directory.
    /// </summary>
    protected static string GetOldDataFilePath(string ownerID, string dataType, string guid)
    {
        return Path.Combine(EnvironmentUtil.GetAppDataDir(false), ownerID, dataType, guid + ".json");
    }

    protected virtual string GetOldInfoListFilePath()
    {
        return CombineInfoListFilePath(EnvironmentUtil.GetAppDataDir(false), Owner, DataType);
    }
}

/// <summary>
/// Keeps each item inside its info's Detail, so the item travels in the info list file itself.
/// </summary>
public abstract class DataList<T> : DataList<T, DataInfo<T>>, IDataList<T> where T : ICloudData
{
    public DataList(string dataType, string owner) : base(dataType, owner)
    {
    }

    public override T ReadLocalData(DataInfo<T> dataInfo)
    {
        // The item is taken from Detail; no data file is read.
        return dataInfo.Detail;
    }

    protected override void UpdateInfo(T data, DataInfo<T> localInfo)
    {
        // Detail is set after the base update, so it always holds the latest item.
        base.UpdateInfo(data, localInfo);
        localInfo.Detail = data;
    }

    /// <summary>
    /// Does nothing: there is no separate file to delete, and the info stays in Infos here; Remove
    /// takes it out through RemoveInfo.
    /// </summary>
    public override void DeleteLocalData(DataInfo<T> info)
    {
    }
}
