/*
 * Builds the PrinterInfo records for the tube marking printers, with every size, density and id
 * value stored as text. MakeInfo picks a branch by series and fills one record. The P800, P900 and
 * both TF980S branches share most values and differ in model name, id, density maximum, type text,
 * series number and agreement type. Each branch ends by asking DefTubeConsumablesTypesFactory for
 * the consumable types of the same series. MakeInfoUsbNetTF980S builds one fixed TF980S record
 * that also carries the margin choices.
 */
using Norlenex.WebApi.Model;
using norlenex.Print.Series;

namespace norlenex.Print.TubeMarking
{
    public class DefTubePrinterInfoFactory
    {
        /// <summary>
        /// UnKnown gives null. Any other series not handled below gets a PrinterInfo that holds
        /// only the constructor's defaults.
        /// </summary>
        public static PrinterInfo MakeInfo(TubePrinterSeries printerSeries)
        {
            // Checked before the object is created, so UnKnown yields no instance at all.
            if (printerSeries == TubePrinterSeries.UnKnown)
            {
                return null;
            }
            PrinterInfo result = new PrinterInfo();
            if (printerSeries == TubePrinterSeries.P800)
            {
                // Only the P800 record gets an empty id; the other branches here set it to null.
                result.id = "";
                result.mRibbonWidth = "12";
                result.mPrintAccuracy = "12";
                result.mPrintWidth = "300";
                result.mPrintMode = "1";
                result.mSupportPaperSize = "12";
                result.mType = "线号";
                result.mModel = "P800";
                result.mDescribe = null;
                // The series number is the TubeMarkingSeries enum value turned into text by string
                // concatenation, the same form TubeMarkingSeries uses for its ID.
                result.series = (int)PrinterSeriesType.TubeMarkingSeries + "";
                result.tenant = null;
                result.bluetoothName = "P800";
                result.maxWidth = "300";
                result.minWidth = "5";
                result.maxHeight = "12";
                result.minHeight = "5";
                // A density ceiling of 5, matching the value GetDefTypesMaxConcentration returns
                // for P800.
                result.maxConcentration = "5";
                result.minConcentration = "1";
                result.maxSpeed = "1";
                result.minSpeed = "1";
                result.imgUrl = "";
                result.isShow = 1;
                result.printWidth = "300";
                result.printHeadX = "0";
                result.printHeadY = "0";
                result.paperType = "1";
                result.defaultWidth = "30";
                result.defaultHeight = "7";
                result.agreementType = "P800";
                // The same vId and pId pair is used in every branch and in MakeInfoUsbNetTF980S,
                // so these two fields do not tell the models apart.
                result.vId = "0483";
                result.pId = "5720";
                result.mSType = 0;
                result.xSkewing = "0";
                result.ySkewing = "0";
                result.cutMode = ("1");
                result.templateHeight = ("7");
                // The consumable types are built for the same series as this record. This gives
                // P800 its three types, whose specs are numbered 0 to 8.
                result.TubeConsumablesTypes = DefTubeConsumablesTypesFactory.MakeTypes(TubePrinterSeries.P800);

            }
            else if (printerSeries == TubePrinterSeries.P900)
            {
                result.id = null;
                result.mRibbonWidth = "12";
                result.mPrintAccuracy = "12";
                result.mPrintWidth = "300";
                result.mPrintMode = "1";
                result.mSupportPaperSize = "12";
                result.mType = "线号";
                result.mModel = "P900";
                result.mDescribe = null;
                result.series = (int)PrinterSeriesType.TubeMarkingSeries + "";
                result.tenant = null;
                result.bluetoothName = "P900";
                result.maxWidth = "300";
                result.minWidth = "5";
                result.maxHeight = "12";
                result.minHeight = "5";
                // P900 allows density up to 7, which matches the maximum its consumable types get.
                result.maxConcentration = "7";
                result.minConcentration = "1";
                result.maxSpeed = "1";
                result.minSpeed = "1";
                result.imgUrl = "";
                result.isShow = 1;
                result.printWidth = "300";
                result.printHeadX = "0";
                result.printHeadY = "0";
                result.paperType = "1";
                result.defaultWidth = "30";
                result.defaultHeight = "7";
                result.agreementType = "P900";
                result.vId = "0483";
                result.pId = "5720";
                result.mSType = 0;
                result.xSkewing = "0";
                result.ySkewing = "0";
                result.cutMode = ("1");
                result.templateHeight = ("7");
                // P900 gets four types, including the designation strip, with instruct values 0 to
                // 12 across their specs.
                result.TubeConsumablesTypes = DefTubeConsumablesTypesFactory.MakeTypes(TubePrinterSeries.P900);

            }
            else if (printerSeries == TubePrinterSeries.TF980S_Usb)
            {
                result.id = null;
                result.mRibbonWidth = "12";
                result.mPrintAccuracy = "12";
                result.mPrintWidth = "300";
                result.mPrintMode = "1";
                result.mSupportPaperSize = "12";
                result.mType = "线号";
                // In this branch the model, the Bluetooth name and the agreement type all read
                // TF980S_USB.
                result.mModel = "TF980S_USB";
                result.mDescribe = null;
                result.series = (int)PrinterSeriesType.TubeMarkingSeries + "";
                result.tenant = null;
                result.bluetoothName = "TF980S_USB";
                result.maxWidth = "300";
                result.minWidth = "5";
                result.maxHeight = "12";
                result.minHeight = "5";
                result.maxConcentration = "7";
                result.minConcentration = "1";
                result.maxSpeed = "1";
                result.minSpeed = "1";
                result.imgUrl = "";
                result.isShow = 1;
                result.printWidth = "300";
                result.printHeadX = "0";
                result.printHeadY = "0";
                result.paperType = "1";
                result.defaultWidth = "30";
                result.defaultHeight = "7";
                result.agreementType = "TF980S_USB";
                result.vId = "0483";
                result.pId = "5720";
                result.mSType = 0;
                result.xSkewing = "0";
                result.ySkewing = "0";
                result.cutMode = ("1");
                result.templateHeight = ("7");
                // Only the label type is returned for TF980S_Usb, with five label specs numbered 0
                // to 4.
                result.TubeConsumablesTypes = DefTubeConsumablesTypesFactory.MakeTypes(TubePrinterSeries.TF980S_Usb);

            }
            else if (printerSeries == TubePrinterSeries.TF980S_Net)
            {
                result.id = null;
                result.mRibbonWidth = "12";
                result.mPrintAccuracy = "12";
                result.mPrintWidth = "300";
                result.mPrintMode = "1";
                result.mSupportPaperSize = "12";
                // The network variant differs in its type text and its series, which points to
                // NetTubeMarkingSeries instead of TubeMarkingSeries.
                result.mType = "网络线号";
                result.mModel = "TF980S";
                result.mDescribe = null;
                result.series = (int)PrinterSeriesType.NetTubeMarkingSeries + "";
                result.tenant = null;
                result.bluetoothName = "TF980S";
                result.maxWidth = "300";
                result.minWidth = "5";
                result.maxHeight = "12";
                result.minHeight = "5";
                result.maxConcentration = "7";
                result.minConcentration = "1";
                result.maxSpeed = "1";
                result.minSpeed = "1";
                result.imgUrl = "";
                result.isShow = 1;
                result.printWidth = "300";
                result.printHeadX = "0";
                result.printHeadY = "0";
                result.paperType = "1";
                result.defaultWidth = "30";
                result.defaultHeight = "7";
                // The agreement type here is P900, while each other branch uses its own model
                // name.
                result.agreementType = "P900";
                result.vId = "0483";
                result.pId = "5720";
                result.mSType = 0;
                result.xSkewing = "0";
                result.ySkewing = "0";
                result.cutMode = ("1");
                result.templateHeight = ("7");
                // TF980S_Net shares the label-only types with TF980S_Usb but gets a density
                // maximum of 7 from GetDefTypesMaxConcentration.
                result.TubeConsumablesTypes = DefTubeConsumablesTypesFactory.MakeTypes(TubePrinterSeries.TF980S_Net);

            }
            // Reached by every series except UnKnown, whether or not a branch filled the record.
            return result;

        }

        /// <summary>
        /// Builds a fresh TF980S record on each call in one object initializer. Unlike MakeInfo, it
        /// uses a density maximum of 9, matching MakeTypesUsbNetTF980S, and uses TF980S as both the
        /// type text and the agreement type. It also adds the four left/right margin choices from
        /// GetLeftRightMagin.
        /// </summary>
        public static PrinterInfo MakeInfoUsbNetTF980S()
        {
            {
                // Both list properties are filled by calls made inside the initializer, so each
                // record gets lists built at that moment.
                return new PrinterInfo
                {
                    id = null,
                    mRibbonWidth = "12",
                    mPrintAccuracy = "12",
                    mPrintWidth ="300",
                    mPrintMode = "1",
                    mSupportPaperSize = "12",
                    mType = "TF980S",
                    mModel = "TF980S",
                    mDescribe = null,
                    series = (int)PrinterSeriesType.NetTubeMarkingSeries + "",
                    tenant = null,
                    bluetoothName = "TF980S",
                    maxWidth = "300",
                    minWidth = "5",
                    maxHeight = "12",
                    minHeight = "5",
                    maxConcentration = "9",
                    minConcentration = "1",
                    maxSpeed = "1",
                    minSpeed = "1",
                    imgUrl = "",
                    isShow = 1,
                    printWidth = "300",
                    printHeadX = "0",
                    printHeadY = "0",
                    paperType = "1",
                    defaultWidth = "30",
                    defaultHeight = "7",
                    agreementType = "TF980S",
                    vId = "0483",
                    pId = "5720",
                    mSType = 0,
                    xSkewing = "0",
                    ySkewing = "0",
                    cutMode = ("1"),
                    templateHeight = ("7"),
                    TubeConsumablesTypes = DefTubeConsumablesTypesFactory.MakeTypesUsbNetTF980S(),
                    UsbNet980SLeftRightMagin = DefTubeConsumablesTypesFactory.GetLeftRightMagin()

                };

            }

        }

    }
}
