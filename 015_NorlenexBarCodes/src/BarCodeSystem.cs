/*
 * Enumerations for choosing a barcode symbology, a Code 128 character set and where text sits
 * relative to the bars. Variants take values just above their family's base value, such as
 * Code_128A to Code_128C at 0x11 to 0x13.
 */
namespace Norlenex.BarCodes
{
    public enum BarCodeSystem
    {
        Codabar = 2,
        Code_25 = 3,
        Code_39 = 4,
        Code_93 = 8,
        Code_128 = 0x10,
        Code_128A = 0x11,
        Code_128B = 0x12,
        Code_128C = 0x13,
        EAN_8 = 0x40,
        EAN_8_2 = 0x41,
        EAN_8_5 = 0x42,
        EAN_13 = 0x80,
        EAN_13_2 = 0x81,
        /// <summary>
        /// Written in decimal, but 130 equals 0x82, which keeps it in sequence with its neighbours.
        /// </summary>
        EAN_13_5 = 130,
        EAN_128 = 0x83,
        ITF = 0x100,
        ITF14 = 0x101,
        RSS_14 = 0x1000,
        UPC_A = 0x4000,
        UPC_A_2 = 0x4001,
        UPC_A_5 = 0x4002,
        UPC_E = 0x8000,
        UPC_E_2 = 0x8001,
        UPC_E_5 = 0x8002,
    }

    public enum Code128CharSet { 
        A=0,
        B=1,
        C=2
    }

    public enum TextPosition
    {
        None,
        Top,
        Bottom
    }
}
