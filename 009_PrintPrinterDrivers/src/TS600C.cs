/*
 * Defines a printer that reuses its base class's defaults and changes only the DPI, to 300.
 */
using System.Drawing.Printing;


namespace Print.PrinterDrivers
{
    // Uses the TR-600C printer driver.
    public class TS600C : TR600C
    {
        public TS600C(string name) : base(name) { }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();

            // This is set after the base call, so it replaces any DPI the base defaults assigned.
            DPI = 300;
        }
    }
}
