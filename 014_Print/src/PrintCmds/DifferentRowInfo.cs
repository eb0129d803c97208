/*
 * Holds one changed row from PrintImageInfo.GetDifferentRows: the row index, first changed column,
 * the changed span and the whole new row.
 */
namespace Print.PrintCmds
{
    /// <summary>
    /// 两张带有差异点的图片的基础与差异点信息
    /// </summary>
    public class DifferentRowInfo
    {
        public int RowIndex { get; set; }

        public int DifferentStartIndex { get; set; }

        public byte[] Data { get; set; }
        public byte[] NewRow { get; set; }
    }
}
