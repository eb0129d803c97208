/*
 * Holds the bookkeeping for one stored item: its local and cloud ids, last update time, pending
 * flag and list position. The comparer orders these records by Index ascending and, within equal
 * Index, newest first. DataInfo<T> also carries the item itself.
 */
using System.Runtime;

namespace Norlenex.Cloud
{
    using System;
    using System.Collections.Generic;
    using System.Linq;


    public class DataInfoCompare : IComparer<DataInfo>
    {
        public int Compare(DataInfo x, DataInfo y)
        {
            if (x.Index == y.Index)
            {
                if (x.LastUpdateTime == y.LastUpdateTime)
                    return 0;
                else if (x.LastUpdateTime > y.LastUpdateTime)
                    return -1;
                else
                    return 1;
            }
            else
                return x.Index - y.Index;
        }
    }

    public class DataInfo
    {
        public string Guid { get; set; }
      
        public string CloudGuid { get; set; }

        public DateTime LastUpdateTime { get; set; }

       
        public bool IsChanged { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public int Index { get; set; }

    }

    public class DataInfo<T>:DataInfo
    {
        public T Detail { get; set; }
    }
}
