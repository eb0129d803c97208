/*
 * Orientations start at 3, so Portrait is 3, Landscape 4, ReversePortrait 5 and ReverseLandscape
 * 6.
 */
namespace norlenex.Print
{
    public enum PageOrientation
    {
        Portrait = 3,
        Landscape,
        ReversePortrait,
        ReverseLandscape
    }
}
