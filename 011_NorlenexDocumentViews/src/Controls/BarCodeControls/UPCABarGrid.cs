/*
 * Treats columns 10 to 44 and 50 to 84 as UPC-A text area, leaving the guard columns and the first
 * and last digit columns outside it.
 */
namespace Norlenex.Document.Views.Controls.BarCodeControls
{
    public class UPCABarGrid : EANBarGrid
    {
        protected override bool IsTextArea(int column)
        {
            return (10 <= column && column < 45) || (50 <= column && column < 85);
        }
    }
}
