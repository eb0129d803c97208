/*
 * Treats columns 3 to 44, the six UPC-E digits, as a single text area, leaving the guard columns
 * outside it.
 */
namespace Norlenex.Document.Views.Controls.BarCodeControls
{
    public class UPCEBarGrid : EANBarGrid
    {
        protected override bool IsTextArea(int column)
        {
            return (3 <= column && column < 45);
        }
    }
}
