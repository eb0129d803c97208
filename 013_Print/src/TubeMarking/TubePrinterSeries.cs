/*
 * Tube printer series; UnKnown is 0, so it is the default value.
 */
namespace Print.TubeMarking
{
    public enum TubePrinterSeries
    {
        UnKnown,
        P800,
        P900
    }
}
