/*
 * Treats columns 3 through 44 as text area (0x2d is 45), which is 42 columns in all.
 */
namespace Norlenex.BarCodes.Views
{
    using Norlenex.BarCodes;
    using Norlenex.BarCodes.Encoders;
    public class UPCEBarGrid : EANBarGrid
    {
        protected override bool IsTextArea(int column)
        {
            return ((3 <= column) && (column < 0x2d));
        }
    }
}
