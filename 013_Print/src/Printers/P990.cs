using Print.Printers.Categorys;
using Norlenex.WebApi.Model;
using Print.TubeMarking;
using Utils;
using Utils.RFID;

namespace Print.Printers {
    /// <summary>
    /// 扫管机P990
    /// </summary>
    public class P990 : P900 {
        public P990(string vpath)
            : base(vpath) {
        }

        /// <summary>
        /// Behaves exactly as P900, with the same offsets, cut depth and material query. Only the
        /// name and icon differ.
        /// </summary>
        protected override void InitializeDefaultProperty() {
            base.InitializeDefaultProperty();

            DefaultName = "P990";
            IconPath = "pack://application:,,,/Print;component/Images/P990.png";
        }
    }
}
