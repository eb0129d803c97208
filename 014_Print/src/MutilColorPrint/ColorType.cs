/*
 * Color choices with fixed numeric values, from Black = 0 to Custom = 6.
 */
namespace Print.MutilColorPrint
{
    public enum ColorType
    {
        Black = 0,
        White = 1,
        Red = 2,
        Green = 3,
        Blue = 4,
        Yellow = 5,
        Custom = 6
    }
}
