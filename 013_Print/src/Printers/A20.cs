/*
 * Keeps the parent's defaults, then sets its own default name, turns RFID support off and picks
 * its icon.
 */
using Carving;

namespace Print.Printers
{
    public class A20 : PT20Pro
    {
        public A20(string vPath)
            : base(vPath)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            DefaultName = "A20";
            IsRFIDEnabled = false;
            IconPath = "pack://application:,,,/Print;component/Images/PT26.png";
        }
    }
}
