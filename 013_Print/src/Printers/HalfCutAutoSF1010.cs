/*
 * HalfCutAutoP800 variant that, after the inherited defaults, renames itself SF1010 and uses its
 * own SF1010 icon; everything else is inherited.
 */
namespace norlenex.Print.Printers
{
    public class HalfCutAutoSF1010 : HalfCutAutoP800
    {
        public HalfCutAutoSF1010(string vid, string pid) : base(vid, pid)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            this.DefaultName = "SF1010";
            IconPath = "pack://application:,,,/Print;component/Images/SF1010.png";
        }
    }

}
