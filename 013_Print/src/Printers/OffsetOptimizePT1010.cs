/*
 * PT1010 variant of the offset-tuned P800 that keeps its negative half-cut depth range and
 * per-material corrections. After the base defaults it only sets the name and reuses the P800
 * icon.
 */
using Norlenex.WebApi.Model;
using norlenex.Print.TubeMarking;
using System.IO.Ports;
using norlenex.Util;
using norlenex.Print.Printers.Categorys;

namespace norlenex.Print.Printers {
    /// <summary>
    /// 专门用来偏移的PT1010
    /// </summary>
    public class OffsetOptimizePT1010 : OffsetOptimizeP800 {
        public OffsetOptimizePT1010(string vid, string pid)
            : base(vid, pid) {
        }

        protected override void InitializeDefaultProperty() {
            base.InitializeDefaultProperty();

            DefaultName = "PT1010";
            IconPath = "pack://application:,,,/Print;component/Images/P800.png";
        }
    }
}
