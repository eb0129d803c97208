/*
 * Supplies TSPL command bytes; each read of GetState returns a new three-byte status query.
 */
namespace norlenex.Print;

public static class TSPLCmdBytes
{
    /// <summary>
    /// 判断打印机是否可以工作
    /// </summary>
    public static byte[] GetState  // 查询打印机状态
    {
        get
        {
            return new byte[] { 0x1B, 0x21, 0x3F };
        }
    }
}
