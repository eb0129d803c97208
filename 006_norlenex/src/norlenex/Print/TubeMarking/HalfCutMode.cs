/*
 * Cut and line modes, numbered from 0 for HalfCut to 5 for NoCut.
 */
namespace norlenex.Print.TubeMarking
{
    public enum HalfCutMode
    {
        HalfCut = 0,
        DashLine = 1,
        SolidLine = 2,
        None = 3,
        AllCut = 4,
        NoCut = 5
    }
}
