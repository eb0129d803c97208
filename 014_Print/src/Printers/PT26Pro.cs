/*
 * Uses the PT20Pro printing protocol unchanged and only replaces the default name and icon during
 * property initialization.
 */
using Utils;

namespace Print.Printers
{
    public class PT26Pro : PT20Pro
    {
        public PT26Pro(string vPath)
            : base(vPath)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            DefaultName = "PT26";
            IconPath = "pack://application:,,,/Print;component/Images/PT26.png";
        }
    }
}
