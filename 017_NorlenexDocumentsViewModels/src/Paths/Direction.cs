namespace Norlenex.Documents.ViewModels.Paths
{
    /// <summary>
    /// 方向
    /// </summary>
    public enum Direction
    {
        // 左
        Left,

        // 上
        Top,

        // 右
        Right,

        // 下
        Bottom,

        // 左上角
        LeftTop,

        // 右上角
        RightTop,

        // 右下角
        RightBottom,

        // 左下角
        LeftBottom
    }
}
