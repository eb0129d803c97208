/*
 * Defines a series that leaves margins unset, so they stay 0, and keeps the base print width and
 * label limits. It sets a 50 by 30 default label and limits paper to the gap type, with one model
 * name.
 */
using System.Collections.Generic;
namespace Print.Series
{
    public class PT801Series : PrinterSeries
    {
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            IsAnyAngleRotateEnabled = true;
            Name = "PT801*";
            IconPath = "pack://application:,,,/Print;component/Images/PT801.png";
            DefaultWidth = 50;
            DefaultHeight = 30;
            // Replacing the base list leaves gap as the only paper type offered.
            PaperTypes = new List<PaperGapType>();
            PaperTypes.Add(PaperGapType.Gap);
            PrinterSeriesType = PrinterSeriesType.PT801Series;
            ID = ((int)CapitalTypeExternal.PT801Series).ToString();
        }

        public override List<string> GetPrinters()
        {
            var printers = new List<string>
                               {
                                   "PT801"
                               };
            return printers;
        }
    }
}
