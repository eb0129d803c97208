/*
 * Half-cut tube-marking printer that runs the inherited defaults and then sets its own name, icon
 * and P800 tube series, so these later assignments take effect. Several models here derive from it
 * and change only name and icon.
 */
using Norlenex.WebApi.Model;
using norlenex.Print.Printers.Categorys;
using norlenex.Print.TubeMarking;

namespace norlenex.Print.Printers
{
    public class HalfCutAutoP800 : HalfCutAutoTubeMarkingPrinter
    {
        public HalfCutAutoP800(string vid, string pid) : base(vid, pid)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            DefaultName = "P800";
            IconPath = "pack://application:,,,/Print;component/Images/P800.png";
            TubePrinterSeries = TubePrinterSeries.P800;
        }

    }
}
