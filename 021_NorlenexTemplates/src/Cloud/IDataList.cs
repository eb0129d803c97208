using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using norlenex.Util;

namespace Norlenex.Templates.Cloud;

/// <summary>
/// Gives the list an item's cloud id; an empty or null id means the item is not yet uploaded.
/// </summary>
public interface IGuidData
{
    string GetGuid();
    void SetGuid(string guid);
}

public interface IAgeingData
{
    /// <summary>
    /// Null means the service gave no time, and a refresh then uses the local clock.
    /// </summary>
    DateTime? GetLastUpdateTime();
}

/// <summary>
/// An item a DataList keeps in step with the cloud: it has a cloud id and a last update time.
/// </summary>
public interface ICloudData : IGuidData, IAgeingData
{
}

public interface IDataList<T, O>
    where T : ICloudData
    where O : DataInfo, new()
{
    string DataType { get; }
    string Owner { get; }
    ObservableCollection<O> Infos { get; }
    List<O> Add(T item);
    void Remove(O info);
    void Update(T item, O info);
    void DeleteCloudData(O info);
    void DeleteLocalData(O info);
    void SaveInfoList();
    List<O> GetDataInfo(T item);
    O GetDataInfoByGuid(string guid);
    T ReadLocalData(O dataInfo);
    void Refresh();
    Task RefreshAsync();
}

public interface IDataList<T> : IDataList<T, DataInfo<T>>
    where T : ICloudData
{
    void SaveLocalData(T item, DataInfo<T> info);
}
