/*
 * Keeps each item inside its DataInfo<T> instead of in a separate file. Reading returns the stored
 * Detail, and cloud updates refresh it. New records carry the item and reuse its id, or a new GUID
 * when it has none. Local deletion leaves files alone.
 */
namespace Norlenex.Cloud
{
    using System;
    using Utils;

    public abstract class DataList<T>:DataList<T, DataInfo<T>>,IDataList<T>
        where T:ICloudData
    {
        public DataList(string dataType, string owner)
            : base(dataType, owner)
        {
        }

        public override T ReadLocalData(DataInfo<T> dataInfo)
        {
            return dataInfo.Detail;
        }

        protected override void UpdateInfo(T data, DataInfo<T> localInfo)
        {
            base.UpdateInfo(data, localInfo);
            // Detail is replaced after the base has copied the item's cloud id and time, so the
            // info and the item it holds stay in step.
            localInfo.Detail = data;
        }

        protected override DataInfo<T> CreateDataInfo(T item)
        {
            string guid = item.GetGuid();
            if (string.IsNullOrWhiteSpace(guid))
            {
                guid = System.Guid.NewGuid().ToString();
            }
            var info = new DataInfo<T>()
            {
                Guid = guid,
                Detail = item
            };
            return info;
        }
        public override void DeleteLocalData(DataInfo<T> info)
        {
            //不删除本地数据
        }
    }
}
