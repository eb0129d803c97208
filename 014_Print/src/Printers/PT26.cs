using Drawing = System.Drawing;
using System.Drawing.Imaging;
using System.Security.Permissions;
using System.Windows.Media;
using Common.Apps;
using Utils;
using Print.Series;
using USB;
using Print.Printers.Categorys;

namespace Print.Printers
{
    /// <summary>
    /// PT20 with its own name and icon; status polling and defaults come from PT20.
    /// </summary>
    public class PT26 : PT20
    {
        public PT26(string vPath) : base(vPath) { }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            DefaultName = "PT26";
            IconPath = "pack://application:,,,/Print;component/Images/PT26.png";
        }
    }
}
