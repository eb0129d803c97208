/*
 * Lists barcode systems whose numbers are cast directly to ZXing formats; Code_128B, EAN_128 and
 * ITF14 are first remapped to Code_128 or ITF by BarCodeFactory.
 */
namespace Codes.BarCodes
{
    public enum BarCodeSystem
    {
        Codabar = 2,
        Code_25 = 3,
        Code_39 = 4,
        Code_93 = 8,
        Code_128 = 16,
        Code_128A = 17,
        Code_128B = 18,
        Code_128C = 19,
        EAN_8 = 64,
        EAN_8_2 = 65,
        EAN_8_5 = 66,
        EAN_13 = 128,
        EAN_13_2 = 129,
        EAN_13_5 = 130,
        EAN_128 = 131,
        ITF = 256,
        ITF14 = 257,
        RSS_14 = 4096,
        UPC_A = 16384,
        UPC_A_2 = 16385,
        UPC_A_5 = 16386,
        UPC_E = 32768,
        UPC_E_2 = 32769,
        UPC_E_5 = 32770,
    }
}
