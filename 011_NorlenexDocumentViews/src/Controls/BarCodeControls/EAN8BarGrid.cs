/*
 * Treats columns 3 to 30 and 36 to 63, the two four-digit halves of an EAN-8 pattern, as text
 * area, leaving the guard columns outside them.
 */
namespace Norlenex.Document.Views.Controls.BarCodeControls
{
    public class EAN8BarGrid : EANBarGrid
    {
        protected override bool IsTextArea(int column)
        {
            return (3 <= column && column < 31) || (36 <= column && column < 64);
        }
    }
}
