/*
 * Marks columns 10–44 and 50–84 as text areas, so bars starting in them are shortened and all
 * others keep the extra row.
 */
namespace Norlenex.BarCodes.Views
{
    public class UPCABarGrid : EANBarGrid
    {
        protected override bool IsTextArea(int column)
        {
            return (10 <= column && column < 45) ||
                   (50 <= column && column < 85);
        }
    }
}
