/*
 * Names two ring edit point positions, Left and LeftTop.
 */
namespace Norlenex.Documents.ViewModels.EditPointRules
{
    public enum RingEditPointPosition
    {
        // 边框线左侧
        Left,

        // 边框线的左上角
        LeftTop
    }
}
