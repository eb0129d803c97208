using Avalonia;
using Avalonia.Media;

namespace Norlenex.Document.Views.VectorElements
{
    /// <summary>
    /// PathFigureクラスのStartPointプロパティのアンカーです。
    /// </summary>
    public class StartAnchor : Anchor
    {
        /// <summary>
        /// PathFigureクラス。
        /// </summary>
        private PathFigure _pathFigure;

        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        /// <param name="pathFigure">対象のPathFigure。</param>
        public StartAnchor(PathFigure pathFigure) : base(pathFigure) => _pathFigure = pathFigure;

        /// <summary>
        /// StartPointプロパティに値を設定します。
        /// </summary>
        /// <param name="newPoint">座標を保持する値。</param>
        public override void SetPoint(Point newPoint) => _pathFigure.StartPoint = newPoint;

        /// <summary>
        /// StartPointプロパティから値を取得します。
        /// </summary>
        /// <returns>座標を保持する値。</returns>
        public override Point GetPoint() => _pathFigure.StartPoint;
    }
}
