using Avalonia;
using Avalonia.Media;

namespace Norlenex.Document.Views.VectorElements
{
    /// <summary>
    /// PathGeometry情報クラスです。
    /// </summary>
    public class PathGeometryInfo
    {
        /// <summary>
        /// PathGeometryを取得または設定します。
        /// </summary>
        public PathGeometry PathGeometry { get; set; }
        /// <summary>
        /// 外接四角形を取得または設定します。
        /// </summary>
        public Rect Rect { get; set; }
    }
}
