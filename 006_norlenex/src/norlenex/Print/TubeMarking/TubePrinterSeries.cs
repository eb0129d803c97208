/*
 * Tube-printer models; UnKnown is the zero value, and TF980S has _Usb and _Net variants.
 */
namespace norlenex.Print.TubeMarking
{
    public enum TubePrinterSeries
    {
        UnKnown,
        P800,
        P900,
        TF980S_Usb,
        TF980S_Net
    }
}
