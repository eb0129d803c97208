/*
 * PT1020 model built on P900 that inherits P900's density, width, half-cut and image rotation
 * behaviour. After P900's defaults it sets only its own name and icon.
 */
using norlenex.Print.Printers.Categorys;
using Norlenex.WebApi.Model;
using norlenex.Print.TubeMarking;
using norlenex.Util;

namespace norlenex.Print.Printers {
    /// <summary>
    /// 扫管机PT1020
    /// </summary>
    public class PT1020 : P900 {
        public PT1020(string vid, string pid)
            : base(vid, pid) {
        }

        protected override void InitializeDefaultProperty() {
            base.InitializeDefaultProperty();

            DefaultName = "PT1020";
            IconPath = "pack://application:,,,/Print;component/Images/PT1020.png";
        }
    }
}
