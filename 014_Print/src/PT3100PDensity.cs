/*
 * Three PT3100P density levels as signed steps: Light -1, Normal 0, Strong 1.
 */
using norlenex.USB;
using norlenex.Util;
using norlenex.Print.Recognizers;
namespace norlenex.Print
{
    public enum PT3100PDensity
    {
        Normal = 0,
        Strong = 1,
        Light = -1
    }
}
