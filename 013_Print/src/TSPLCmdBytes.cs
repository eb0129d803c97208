/*
 * Supplies the status-query command bytes as a new array on each read, so a caller changing one
 * array does not affect the next.
 */
using Common.Enums;

namespace Print
{
    /// <summary>
    /// TSPLコマンドのバイトデータを返すクラス
    /// </summary>
    public static class TSPLCmdBytes
    {
        /// <summary>状態取得
        /// </summary>
        public static byte[] GetState
        {
            get { return new byte[] { 0x1B, 0x21, 0x3F }; }
        }
    }
}
