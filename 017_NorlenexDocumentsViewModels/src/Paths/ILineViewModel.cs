/*
 * Line contract with settable Avalonia start and end points and a read-only flag for showing a
 * resize border.
 */
using Avalonia;

namespace Norlenex.Documents.ViewModels.Paths
{
    public interface ILineViewModel
    {
        /// <summary>
        /// 起点坐标
        /// </summary>
        Point StartPoint { get; set; }

        /// <summary>
        /// 终点坐标
        /// </summary>
        Point EndPoint { get; set; }

        bool ShowResizeBorder { get; }
    }
}
