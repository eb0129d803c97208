/*
 * Reuses every PT20Pro setting except the display name and icon, and turns RFID support off for
 * this model.
 */
namespace Print.Printers
{
    public class PT26Pro : PT20Pro
    {
        public PT26Pro(string vPath)
            : base(vPath)
        { }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            DefaultName = "PT26";
            IsRFIDEnabled = false;
            IconPath = "pack://application:,,,/Print;component/Images/PT26.png";
        }
    }
}
