/*
 * PT1010 model built on the standard P800 that keeps P800's half-cut depth clamped to 0 to 9, its
 * left corrections and its series. After P800's defaults it only sets the name and reuses the P800
 * icon.
 */
using norlenex.Print.Printers.Categorys;
using Norlenex.WebApi.Model;
using norlenex.Print.TubeMarking;
using norlenex.Util;

namespace norlenex.Print.Printers {
    /// <summary>
    /// 扫管机PT1010
    /// </summary>
    public class PT1010 : P800 {
        public PT1010(string vid, string pid)
            : base(vid, pid) {
        }

        protected override void InitializeDefaultProperty() {
            base.InitializeDefaultProperty();

            DefaultName = "PT1010";
            IconPath = "pack://application:,,,/Print;component/Images/P800.png";
        }
    }
}
