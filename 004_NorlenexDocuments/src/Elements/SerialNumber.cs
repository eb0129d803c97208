using System.Xml.Serialization;

namespace Norlenex.Documents.Elements
{
	/// <summary>
	/// 流水号
	/// </summary>
	public class SerialNumber : TextElement
	{
		/// <summary>
		/// 前缀
		/// </summary>
		public string Prefix { get; set; }

		/// <summary>
		/// 后缀
		/// </summary>
		public string Suffix { get; set; }

		/// <summary>
		/// 格式
		/// </summary>
		public SerialNumberFormat Format { get; set; }

		/// <summary>
		/// 起始数字
		/// </summary>
		public string StartNumber { get; set; }

		/// <summary>
		/// 终止数字
		/// </summary>
		public string EndNumber { get; set; }

		/// <summary>
		/// 间隔量
		/// </summary>
		public int Interval { get; set; }
	}
}
