/*
 * Builds a fixed PrinterInfo for a tube printer series. It returns null for UnKnown, a filled
 * record for either of the two named series, and an empty PrinterInfo for any other value. The two
 * filled records differ only in id, model and Bluetooth names, agreement type and maximum
 * concentration. Each gets its consumable types from DefTubeConsumablesTypesFactory for the same
 * series. Most numbers are stored as strings.
 */
using Norlenex.WebApi.Model;
using Print.TubeMarking.Tube;

namespace Print.TubeMarking
{
    /// <summary>
    /// 默认管材标签机信息工厂
    /// </summary>
    public class DefTubePrinterInfoFactory
    {
        /// <summary>
        /// 生成打印机信息
        /// </summary>
        /// <param name="printerSeries">打印机系列</param>
        /// <returns></returns>
        public static PrinterInfo MakeInfo(TubePrinterSeries printerSeries)
        {
            // The unknown series yields null rather than an empty record, so callers must check
            // for null.
            if (printerSeries == TubePrinterSeries.UnKnown)
            {
                return null;
            }

            // Created before the branch, so any series value other than the three handled ones
            // returns this object with all fields at their defaults.
            var item = new PrinterInfo();
            if (printerSeries == TubePrinterSeries.P800)
            {
                item.id = "";
                item.mRibbonWidth = "12";
                item.mPrintAccuracy = "12";
                item.mPrintWidth = "300";
                item.mPrintMode = "1";
                item.mSupportPaperSize = "12";
                item.mType = "线号";
                item.mModel = "P800";
                item.mDescribe = null;
                item.series = 15.ToString();
                item.tenant = null;
                item.bluetoothName = "P800";
                item.maxWidth = "300";
                item.minWidth = "5";
                item.maxHeight = "12";
                item.minHeight = "5";
                item.maxConcentration = "5";
                item.minConcentration = "1";
                // Speed has a single allowed value, since both limits are 1.
                item.maxSpeed = "1";
                item.minSpeed = "1";
                item.imgUrl = "";
                item.isShow = 1;
                item.printWidth = "300";
                item.printHeadX = "0";
                item.printHeadY = "0";
                item.paperType = "1";
                // The 30 by 7 default sits inside the 5 to 300 width and 5 to 12 height limits set
                // above.
                item.defaultWidth = "30";
                item.defaultHeight = "7";
                item.agreementType = "P800";
                // The vId and pId strings are identical in both branches, so these fields alone do
                // not tell the two series apart.
                item.vId = "0483";
                item.pId = "5720";
                item.mSType = 0;
                item.xSkewing = "0";
                item.ySkewing = "0";
                item.cutMode = "1";
                item.templateHeight = "7";
                // The consumable types come from the sibling factory for the same series value.
                item.TubeConsumablesTypes = DefTubeConsumablesTypesFactory.MakeTypes(TubePrinterSeries.P800);
            }
            else if (printerSeries == TubePrinterSeries.P900)
            {
                item.id = null;
                item.mRibbonWidth = "12";
                item.mPrintAccuracy = "12";
                item.mPrintWidth = "300";
                item.mPrintMode = "1";
                item.mSupportPaperSize = "12";
                item.mType = "线号";
                item.mModel = "P900";
                item.mDescribe = null;
                item.series = 15.ToString();
                item.tenant = null;
                item.bluetoothName = "P900";
                item.maxWidth = "300";
                item.minWidth = "5";
                item.maxHeight = "12";
                item.minHeight = "5";
                // This is the only limit that differs between the branches: a maximum of 7 here
                // against 5 above, matching MaxDensity 7 in the tube-marking series.
                item.maxConcentration = "7";
                item.minConcentration = "1";
                item.maxSpeed = "1";
                item.minSpeed = "1";
                item.imgUrl = "";
                item.isShow = 1;
                item.printWidth = "300";
                item.printHeadX = "0";
                item.printHeadY = "0";
                item.paperType = "1";
                item.defaultWidth = "30";
                item.defaultHeight = "7";
                item.agreementType = "P900";
                item.vId = "0483";
                item.pId = "5720";
                item.mSType = 0;
                item.xSkewing = "0";
                item.ySkewing = "0";
                item.cutMode = "1";
                item.templateHeight = "7";
                item.TubeConsumablesTypes = DefTubeConsumablesTypesFactory.MakeTypes(TubePrinterSeries.P900);
            }

            return item;
        }
    }
}
