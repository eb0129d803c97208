/*
 * HalfCutAutoP800 variant that, after the inherited defaults, renames itself PT1010 and keeps the
 * P800 icon; series and all behavior stay inherited.
 */
namespace norlenex.Print.Printers
{
    public class HalfCutAutoPT1010 : HalfCutAutoP800
    {
        public HalfCutAutoPT1010(string vid, string pid) : base(vid, pid)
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
