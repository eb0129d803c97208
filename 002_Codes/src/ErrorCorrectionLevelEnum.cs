/*
 * Four error-correction levels, numbered 0 to 3 from L to H.
 */
namespace Codes
{
    public enum ErrorCorrectionLevelEnum
    {
        L = 0,
        M = 1,
        Q = 2,
        H = 3,
    }
}
