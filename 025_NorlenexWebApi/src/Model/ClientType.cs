namespace Norlenex.WebApi.Model
{
	/// <summary>
	/// 客户端类型
	/// </summary>
	public enum ClientType
	{
		/// <summary>
		/// iOS客户端
		/// </summary>
		IOS = 0,

		/// <summary>
		/// Android客户端
		/// </summary>
		Android = 1,

		/// <summary>
		/// PC客户端
		/// </summary>
		PC = 2,

		/// <summary>
		/// 微信小程序客户端
		/// </summary>
		SmallApp = 3,

		/// <summary>
		/// 桌面客户端
		/// </summary>
		Desktop = 4,

		LeaDesignerDesktop = 5,

		USBD3Editor = 6,

		/// <summary>
		/// A label made in this application; a tube-marking (RFID tube printer) label.
		/// </summary>
		app = PC,

		TubeMarking = 7
	}
}
