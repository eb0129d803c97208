/*
 * A text element that also carries an RFID type and an RFID position, which a new element sets to
 * Item and Begin.
 */
namespace Norlenex.Templates
{
    using Norlenex.Document.Views.Elements;
    using RFID;

    public class RFIDElement : TextElement
    {
        public RFIDElement()
        {
            this.RFIDPosition = RFIDPosition.Begin;
            this.RFIDType = RFIDType.Item;
        }

        public RFIDType RFIDType { get; set; }

        /// <summary>
        /// RFID到标签的位置
        /// </summary>
        public RFIDPosition RFIDPosition { get; set; }
    }
}
