/*
 * MachineryOffsetOptimizeP800 variant whose defaults, applied after the base ones, only rename it
 * DR700 and point at the P800 icon; all depth and offset handling is inherited.
 */
namespace norlenex.Print.Printers
{
    public class MachineryOffsetOptimizeDR700 : MachineryOffsetOptimizeP800
    {
        public MachineryOffsetOptimizeDR700(string vid, string pid) : base(vid, pid)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            this.DefaultName = "DR700";
            IconPath = "pack://application:,,,/Print;component/Images/P800.png";
        }
    }
}
