/*
 * Defines a PT20 variant that reuses all of PT20's state handling and changes only the default
 * name and icon.
 */
using Drawing = System.Drawing;
using System.Drawing.Imaging;
using System.Security.Permissions;
using norlenex.Util;
using norlenex.Print.Series;
using norlenex.USB;
using norlenex.Print.Printers.Categorys;

namespace norlenex.Print.Printers
{
    public class PT26 : PT20
    {
        public PT26(string vid, string pid) : base(vid, pid) { }

        protected override void InitializeDefaultProperty()
        {
            // Base defaults are applied first, so only these two values differ.
            base.InitializeDefaultProperty();
            DefaultName = "PT26";
            IconPath = "pack://application:,,,/Print;component/Images/PT26.png";
        }
    }
}
