using System.Xml.Serialization;

namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// 平行四边形
    /// </summary>
    public class ParallelogramElement : PathWithEditPoint
    {
        /// <summary>
        /// 默认一个编辑点, 在30%的位置
        /// </summary>
        public ParallelogramElement()
        {
            // The single edit point starts at 30% of the width.
            EditPointPercent = 0.3;
        }
        
    }
}
