using Norlenex.WebApi.Model;
using Print.TubeMarking;
using System.IO.Ports;
using Utils;
using Print.Printers.Categorys;

namespace Print.Printers {
    /// <summary>
    /// 专门用来偏移的PT1010
    /// </summary>
    public class OffsetOptimizePT1010 : OffsetOptimizeP800 {
        public OffsetOptimizePT1010(string vpath)
            : base(vpath) {
        }

        /// <summary>
        /// Keeps the OffsetOptimizeP800 offsets and negative half-cut range. Only the name and icon
        /// change, and the icon reuses the P800 image.
        /// </summary>
        protected override void InitializeDefaultProperty() {
            base.InitializeDefaultProperty();

            DefaultName = "PT1010";
            IconPath = "pack://application:,,,/Print;component/Images/P800.png";
        }
    }
}
