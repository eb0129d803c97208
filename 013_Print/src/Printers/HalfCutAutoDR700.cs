/*
 * Variant of HalfCutAutoP800 whose default setup runs the base defaults first, then sets the
 * display name to DR700 and keeps the P800 icon.
 */
namespace norlenex.Print.Printers
{
    public class HalfCutAutoDR700 : HalfCutAutoP800
    {
        public HalfCutAutoDR700(string vid, string pid) : base(vid, pid)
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
