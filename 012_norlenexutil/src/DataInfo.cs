/*
 * Holds identity, cloud identity, last-modified time, change flag and index for a data item; the
 * generic subclass adds a typed Detail payload.
 */
using System;

namespace norlenex.Util
{ 
	public class DataInfo
	{
		// 数据唯一标识
		public string Guid { get; set; }
		// 云端数据唯一标识
		public string CloudGuid { get; set; }
		// 本地数据最后修改时间
		public DateTime LastUpdateTime { get; set; }
		// 是否有变化
		public bool IsChanged { get; set; }
		// Index
		public int Index { get; set; }
	}

	public class DataInfo<T> : DataInfo
	{
		public T Detail { get; set; }
	}
}
