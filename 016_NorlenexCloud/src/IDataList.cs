/*
 * Declares the contracts the list classes build on. Items expose an id that can be read and set,
 * plus an optional last-update time. Two list interfaces describe the same operations, one generic
 * over the info type and one fixed to DataInfo<T>.
 */
using System.Runtime;
namespace Norlenex.Cloud
{
    using System;
    using System.Collections.ObjectModel;

    public interface IGuidData
    {
        string GetGuid();
        void SetGuid(string guid);
    }

    public interface IAgeingData
    {
        /// <summary>
        /// Null means no time is known; Refresh then stamps the record with the current time and
        /// takes the cloud copy.
        /// </summary>
        DateTime? GetLastUpdateTime();
    }

    public interface IDataList<T,O>
        where T:ICloudData
        where O:DataInfo,new()
    {
        string DataType { get; }
        string Owner { get; }
        ObservableCollection<O> Infos { get;}
        O Add(T item);
        void Remove(O info);
        void Update(T item, O info);

        void DeleteCloudData(O info);
        void DeleteLocalData(O info);
        void SaveInfoList();
        O GetDataInfo(T item);
        O GetDataInfoByGuid(string guid);
        T ReadLocalData(O dataInfo);
        void Refresh();
    }
    /// <summary>
    /// Form implemented by the single-argument DataList; unlike the two-argument form, it exposes
    /// SaveLocalData but not DeleteLocalData.
    /// </summary>
    public interface IDataList<T>
       where T:ICloudData
    {
        string DataType { get; }
        string Owner { get; }
        ObservableCollection<DataInfo<T>> Infos { get; }
        DataInfo<T> Add(T item);
        void Remove(DataInfo<T> info);
        void Update(T item, DataInfo<T> info);

        void DeleteCloudData(DataInfo<T> info);
        void SaveLocalData(T item, DataInfo<T> info);
        void SaveInfoList();
        DataInfo<T> GetDataInfo(T item);
        DataInfo<T> GetDataInfoByGuid(string guid);
        T ReadLocalData(DataInfo<T> dataInfo);
        void Refresh();
    }

}
