using System.Xml.Serialization;

namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// 椭圆
    /// </summary>
    public class EllipseElement : PathElement
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public EllipseElement ()
        {
            // Starts as a circle; set EllipseType to get an ellipse.
            this.EllipseType = EllipseType.Circle;
        }
        /// <summary>
        /// 圆形类型 椭圆/圆形
        /// </summary>
        public EllipseType EllipseType
        {
            get;
            
            set;
        }
    }
}
