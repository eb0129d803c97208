/*
 * Derives from OffsetOptimizeP800 and, after its defaults run, sets only the DR700 name and the
 * P800 icon; everything else about printing is inherited unchanged.
 */
namespace norlenex.Print.Printers
{
    /// <summary>
    /// 机械偏移已优化
    /// 当切刀深度为0时(注意,-1是补偿1mm，0是关闭)
    /// 需要重写GetTop,GetLeft方法增加坐标补偿
    /// </summary>
    public class OffsetOptimizeDR700 : OffsetOptimizeP800
    {
        public OffsetOptimizeDR700(string vid, string pid) : base(vid, pid)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            DefaultName = "DR700";
            IconPath = "pack://application:,,,/Print;component/Images/P800.png";
        }
    }
}
