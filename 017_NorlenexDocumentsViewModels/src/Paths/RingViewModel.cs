/*
 * Draws an elliptical ring from the outer and inner radii supplied by the base class. The inner
 * ellipse shares the outer one's center and is cut out of it.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Documents.ViewModels.Paths
{
    /// <summary>
    /// 表示环状图形的<see cref="PathViewModel"/>
    /// </summary>
    public class RingViewModel : PathWithInnerPartViewModel
    {
        /// <summary>
        /// 初始化<see cref="RingViewModel"/>的新实例
        /// </summary>
        /// <param name="ringElement">该<see cref="RingViewModel"/>封装的<see cref="RingElement"/></param>
        /// <param name="parent">该<see cref="RingViewModel"/>的父容器</param>
        public RingViewModel(RingElement ringElement, DocumentViewModel parent) : base(ringElement, parent)
        {
            SaveCurrentValues();
        }

        /// <summary>
        /// 获取<see cref="Norlenex.Documents.ViewModels.Paths.PathWithInnerPartViewModel"/>所绘制的路径
        /// </summary>
        /// <returns>表示图形的<see cref="Geometry"/>.</returns>
        protected override Geometry GetGeometry()
        {
            // Exclude keeps the parts of Geometry1 not covered by Geometry2, which is what opens
            // the hole.
            CombinedGeometry combinedGeometry = new CombinedGeometry { GeometryCombineMode = GeometryCombineMode.Exclude };

            // Centered at (XRadius, YRadius) so the ellipse's bounds start at the element's
            // top-left corner.
            combinedGeometry.Geometry1 = new EllipseGeometry(new Point(XRadius, YRadius), XRadius, YRadius);

            // With InnerScale at 1 or above no inner ellipse is set, so nothing is cut out.
            if (InnerScale < 1)
            {
                combinedGeometry.Geometry2 = new EllipseGeometry(new Point(XRadius, YRadius), XInnerRadius, YInnerRadius);
            }

            return combinedGeometry;
        }

        /// <summary>
        /// 获取当前模式下此元素的预览图标
        /// </summary>
        /// <returns></returns>
        public override Cursor GetCursor()
        {
            // Loads the cursor image registered under the name Ring.
            return CursorFactory.GetImageCursor("Ring");
        }

    }
}
