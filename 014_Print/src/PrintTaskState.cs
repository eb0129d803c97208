/*
 * Print task lifecycle states, including ribbon-related interruptions and pausing.
 */
namespace Print
{
    public enum PrintTaskState
    {
        Waiting = 0,
        Printing = 1,
        Completed = 2,
        Fault = 3,
        Canceled = 4,
        LidNotClosedAfterChangedRibbon = 5,
        NeedChangeRibbon = 6,
        WrongColorRibbon = 7,
        Pausing = 8
    }
}
