/*
 * Derives a PT26 printer from PT20 that keeps PT20's construction and changes only the default
 * name and icon.
 */
using System.Windows;
using Print.Entity;
using Print.Services.PrintService;
using Print.Utilities;


namespace Print.Printers
{
    public class PT26 : PT20
    {
        public PT26(string vPath)
            : base(vPath)
        {

        }

        protected override void InitializeDefaultProperty()
        {
            // The base call runs first, so the two assignments below overwrite whatever PT20 set
            // for these properties.
            base.InitializeDefaultProperty();
            this.DefaultName = "PT26";
            // WPF pack URI for an image resource inside the Print assembly.
            this.IconPath = "pack://application:,,,/Print;component/Images/PT26.png";
        }
    }
}
