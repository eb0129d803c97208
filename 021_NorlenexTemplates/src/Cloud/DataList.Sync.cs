using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using norlenex.Util;

namespace Norlenex.Templates.Cloud;

/// <summary>
/// The other half of DataList: how infos are made and matched to items, and the paged refresh
/// that brings the local list in step with the cloud.
/// </summary>
public abstract partial class DataList<T, O>
{
    /// <summary>
    /// The cloud id stored in the info's data file; empty rather than null marks it as checked.
    /// </summary>
    protected virtual string GetCloudGuid(O info)
    {
        var item = ReadLocalData(info);
        return item != null ? item.GetGuid() ?? string.Empty : string.Empty;
    }

    /// <summary>
    /// Public data is always taken from the cloud; otherwise the cloud copy wins when it is not
    /// older than the local one.
    /// </summary>
    protected virtual bool IsCloudDataChanged(T data, O localInfo)
    {
        if (Owner == DataOwner.Public) return true;
        return data.GetLastUpdateTime().Value >= localInfo.LastUpdateTime;
    }

    /// <summary>
    /// Puts the known cloud id on the item, so an upload updates the cloud record instead of
    /// adding a new one.
    /// </summary>
    protected virtual void UpdateData(O info, T item)
    {
        if (info != null && !string.IsNullOrWhiteSpace(info.CloudGuid)) item.SetGuid(info.CloudGuid);
    }

    public virtual O TryGetInfo(T item)
    {
        return GetDataInfoByGuid(item.GetGuid());
    }

    /// <summary>
    /// A new info keyed by the item's cloud id, or by a new local Guid when it has none.
    /// </summary>
    protected virtual O CreateDataInfo(T item)
    {
        var guid = item.GetGuid();
        if (string.IsNullOrWhiteSpace(guid)) guid = Guid.NewGuid().ToString();
        return new O { Guid = guid };
    }

    /// <summary>
    /// The infos one item is listed under; one by default.
    /// </summary>
    protected virtual List<O> CreateDataInfos(T item)
    {
        return [CreateDataInfo(item)];
    }

    /// <summary>
    /// Takes the cloud id (never overwriting one already set) and the item's update time.
    /// </summary>
    protected virtual void UpdateInfo(T data, O localInfo)
    {
        if (string.IsNullOrWhiteSpace(localInfo.CloudGuid)) localInfo.CloudGuid = data.GetGuid();
        var lastUpdateTime = data.GetLastUpdateTime();
        if (lastUpdateTime.HasValue) localInfo.LastUpdateTime = lastUpdateTime.Value;
    }

    /// <summary>
    /// Pages through the cloud list: new items are added, items changed in the cloud are saved,
    /// local changes are uploaded, items never uploaded are sent again, and items gone from the
    /// cloud are removed. One refresh runs at a time; it waits up to 30 s for a pending update, and
    /// a failed page ends it without removing anything.
    /// </summary>
    public virtual async Task RefreshAsync()
    {
        if (_isRefreshing) return;
        _isRefreshing = true;
        try
        {
            for (var waited = 0; _isUpdating; waited += 100)
            {
                if (waited > 30 * 1000) return;
                await Task.Delay(100).ConfigureAwait(false);
            }

            var refreshTime = DateTime.Now;
            var pageSize = Math.Max(PageSize, 1);
            var pageIndex = 0;
            var count = 0;
            var refreshedInfos = new Dictionary<string, O>();
            while (true)
            {
                var response = await GetPageListAsync(pageIndex, pageSize).ConfigureAwait(false);
                if (!response.IsSuccess) return;
                if (response.Data == null || response.Data.Count < 1) break;
                var total = response.Total;
                var index = pageIndex * pageSize;
                pageIndex++;
                count += response.Data.Count;
                foreach (var item in response.Data)
                {
                    var info = TryGetInfo(item);
                    if (info == null)
                    {
                        foreach (var newInfo in GetDataInfo(item))
                        {
                            newInfo.Index = index;
                            SaveLocalData(item, newInfo);
                            refreshedInfos[newInfo.Guid] = newInfo;
                            newInfo.IsChanged = false;
                            AddInfo(newInfo, true);
                        }
                    }
                    else
                    {
                        info.Index = index;
                        refreshedInfos[info.Guid] = info;
                        var cloudLastUpdateTime = item.GetLastUpdateTime();
                        if (!cloudLastUpdateTime.HasValue)
                        {
                            info.LastUpdateTime = DateTime.Now;
                            info.IsChanged = false;
                            SaveLocalData(item, info);
                        }
                        else if (IsCloudDataChanged(item, info))
                        {
                            info.LastUpdateTime = cloudLastUpdateTime.Value;
                            info.IsChanged = false;
                            SaveLocalData(item, info);
                        }
                        else
                        {
                            info.IsChanged = cloudLastUpdateTime < info.LastUpdateTime;
                        }

                        UpdateInfo(item, info);
                    }

                    index++;
                }

                if (count >= total) break;
            }

            foreach (var info in Infos.ToList())
            {
                if (!refreshedInfos.ContainsKey(info.Guid) && (string.IsNullOrEmpty(info.CloudGuid) || !refreshedInfos.ContainsKey(info.CloudGuid)))
                {
                    var item = ReadLocalData(info);
                    if (item != null && string.IsNullOrWhiteSpace(item.GetGuid()))
                        Add(item, info);
                    else if (info.LastUpdateTime < refreshTime)
                        RemoveInfo(info);
                }
                else if (info.IsChanged)
                {
                    Update(ReadLocalData(info), info);
                }
            }

            SaveInfoList();
        }
        catch (Exception e)
        {
            Log.Error($"Error:{e}");
        }
        finally
        {
            _isRefreshing = false;
        }
    }
}
