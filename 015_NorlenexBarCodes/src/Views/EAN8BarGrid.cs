/*
 * Marks columns 3–30 and 36–63 as text areas for EANBarGrid, so bars starting there get the
 * shorter span.
 */
namespace Norlenex.BarCodes.Views
{
    using System.Windows;
    using System.Windows.Controls;

    public class EAN8BarGrid : EANBarGrid
    {
        protected override bool IsTextArea(int column)
        {
            return (3 <= column && column < 31) ||
                   (36 <= column && column < 64);
        }
    }
}
