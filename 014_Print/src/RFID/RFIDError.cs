namespace Print.RFID
{
    /// <summary>
    /// RFID module status codes. PrinterError stores them as 1000 plus the code, so NoTag 0x11
    /// becomes RFIDNoTag 1017.
    /// </summary>
    public enum RFIDError
    {
        NoError = 0x00,
		/// <summary>
		/// 命令数据块无效的参数
		/// </summary>
		InvalidParameters = 0x01,
		/// <summary>
		/// 打印机接收超时
		/// </summary>
		TimeOut = 0x02,
		/// <summary>
		/// 不支持该类的标签
		/// </summary>
		NoSupport = 0x03,
		/// <summary>
		/// 标签找不到 
		/// </summary>
		NoTag = 0x11,
		/// <summary>
		/// 无效的密码或者无密码
		/// </summary>
		WrongPassword = 0x12,
		/// <summary>
		/// 读标签失败
		/// </summary>
		ReadFailed = 0x13,
		/// <summary>
		/// 写标签失败
		/// </summary>
		WriteFailed = 0x14,
		/// <summary>
		/// 锁打印失败
		/// </summary>
		LockFailed = 0x015,
		/// <summary>
		/// 销毁打印失败
		/// </summary>
		KillFailed = 0x16,

		UnknowError = 0xFF
    }
}
