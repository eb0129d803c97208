/*
 * Lifecycle states of a print task: waiting, printing, completed, faulted or canceled, plus
 * ribbon, pause, data-processing and busy conditions, and further states numbered after them.
 */
using norlenex.Print.MutilColorPrint;
using norlenex.Print.RFID;
using norlenex.Print.TubeMarking;
using norlenex.Util;

namespace norlenex.Print
{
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
        PrinterBusy,
        /// <summary>
        /// Names the editor (010) uses: Finnished, Cancelled, Paused and Running name the states
        /// above.
        /// </summary>
        Finnished = Completed,
        Cancelled = Canceled,
        Paused = Pausing,
        Running = Printing,
        /// <summary>
        /// The explicit value matters: after the alias Running (1), an implicit Created would be 2
        /// and equal Completed; here Created is 11 and NoRibbon 16.
        /// </summary>
        Created = PrinterBusy + 1,
        Starting,
        Writing,
        WaitingPageOver,
        NoPaper,
        NoRibbon
    }
}
