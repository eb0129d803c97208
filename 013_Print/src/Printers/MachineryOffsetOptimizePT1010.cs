/*
 * MachineryOffsetOptimizeP800 variant whose defaults, applied after the base ones, only rename it
 * PT1010 and use the P800 icon; depth and offsets are inherited.
 */
namespace norlenex.Print.Printers
{
    public class MachineryOffsetOptimizePT1010 : MachineryOffsetOptimizeP800
    {
        public MachineryOffsetOptimizePT1010(string vid, string pid) : base(vid, pid)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            DefaultName = "PT1010";
            IconPath = "pack://application:,,,/Print;component/Images/P800.png";
        }
    }
}
