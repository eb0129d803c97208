using norlenex.Print.MutilColorPrint;
using norlenex.Print.RFID;
using norlenex.Print.TubeMarking;
using norlenex.Util;
using norlenex.webApi;
using norlenex.webApi.ApiQueryIncludes;

namespace norlenex.Print
{
    /// <summary>
    /// Values follow declaration order with Waiting at 0, so append new states at the end.
    /// </summary>
    public enum PrintTaskState
    {
        Waiting,
        Printing,
        Completed,
        Fault,
        Canceled,
        LidNotClosedAfterChangedRibbon,
        NeedChangeRibbon,
        WrongColorRibbon,
        Pausing,
        DataProcessing,
        PrinterBusy
    }
}
