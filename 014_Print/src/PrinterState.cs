/*
 * Basic printer availability: idle, printing or offline.
 */
namespace Print
{
    public enum PrinterState
    {
        Idle = 0,
        Printing = 1,
        Offline = 2
    }
}
