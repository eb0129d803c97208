namespace Print
{
	/// <summary>
	/// TSPL 获取打印信息用的byte[]
	/// </summary>
	public static class TSPLCmdBytes
	{
        /// <summary>
        /// 获取打印机状态
        /// </summary>
        public static byte[] GetState
        {
            // A new array on each read, so changing one does not affect later reads.
            get { return new byte[] { 0x1B, 0x21, 0x3F }; }

        }
	}
}
