/*
 * P990 model that shares all P900 behaviour, including rotated image output and the material
 * query. After P900's defaults it only changes the display name and icon.
 */
using norlenex.Print.Printers.Categorys;
using Norlenex.WebApi.Model;
using norlenex.Print.TubeMarking;
using norlenex.Util;

namespace norlenex.Print.Printers {
    /// <summary>
    /// 扫管机P990
    /// </summary>
    public class P990 : P900 {
        public P990(string vid, string pid)
            : base(vid, pid) {
        }

        protected override void InitializeDefaultProperty() {
            base.InitializeDefaultProperty();

            DefaultName = "P990";
            IconPath = "pack://application:,,,/Print;component/Images/P990.png";
        }
    }
}
