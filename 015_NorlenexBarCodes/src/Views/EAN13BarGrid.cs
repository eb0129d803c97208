/*
 * Marks columns 3–44 and 50–91 as text areas, so bars starting there get the shorter span and all
 * others keep the extra row.
 */
namespace Norlenex.BarCodes.Views
{
    using System.Windows;
    using System.Windows.Controls;

    public class EAN13BarGrid : EANBarGrid
    {
        protected override bool IsTextArea(int column)
        {
            return (3 <= column && column < 45) ||
                   (50 <= column && column < 92);
        }
    }
}
