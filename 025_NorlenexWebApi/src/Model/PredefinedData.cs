using System;
using System.Collections.Generic;
using Norlenex.Templates.Cloud;

namespace Norlenex.WebApi.Model
{
	public class Classification : ICloudData, IAgeingData, IGuidData
	{
		public int classification_id { get; set; }
		public string classification_name { get; set; }
		public string parent_id { get; set; }
		public List<Classification> children { get; set; }
		public int is_all { get; set; }
		/// <summary>
		/// Only the value 1 counts as "all"; any other value, including 0, is false.
		/// </summary>
		public bool IsAll()
		{
			return is_all == 1;
		}

		/// <summary>
		///  获取 Guid
		/// </summary>
		/// <returns></returns>
		public string GetGuid()
		{
			// The numeric id doubles as the Guid, so two categories with the same id share one
			// Guid.
			return classification_id.ToString();
		}

		/// <summary>
		/// 设置 Guid
		/// </summary>
		/// <param name="id"></param>
		public void SetGuid(string id)
		{
			int newId = 0;
			// A non-numeric or null id fails to parse and leaves the current id unchanged rather
			// than resetting it to zero.
			if (int.TryParse(id, out newId))
			{
				this.classification_id = newId;
			}
		}

		/// <summary>
		/// 获取最后更新的时间
		/// </summary>
		/// <returns></returns>
		public DateTime? GetLastUpdateTime()
		{
			// Always returns the current time, so a category always looks just updated to any age
			// check.
			return DateTime.Now;
		}
	}

	public class UserInfo
	{
		/// <summary>
		/// 登录标识
		/// </summary>
		public string session { get; set; }
		/// <summary>
		/// 账号ID
		/// </summary>
		public string user_id { get; set; }
		/// <summary>
		/// 账号名
		/// </summary>
		public string user_name { get; set; }
		/// <summary>
		/// 昵称
		/// </summary>
		public string nick_name { get; set; }
		/// <summary>
		/// 头像地址
		/// </summary>
		public string head_img_url { get; set; }
		/// <summary>
		/// 过期时间(过期时间 = 登录时间 + expires_in)
		/// </summary>
		public long expires_in { get; set; }
	}
}
