/*
 * Defines a printer model that takes all its behavior from T3200 and only changes its default name
 * to PT2600.
 */
using norlenex.Print.Series;
using norlenex.Util;

namespace norlenex.Print.Printers
{
    public class PT2600 : T3200
    {
        public PT2600(string vid, string pid) : base(vid, pid)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            DefaultName = "PT2600";
        }
    }
}
