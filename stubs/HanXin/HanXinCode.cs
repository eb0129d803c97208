// Stand-in for the Han Xin code library (namespace renjuzhihui.shiyu.barcode), which no served
// package provides. It holds only the two members that the 2D code factories call. Encoding a
// Han Xin symbol is not rebuilt here: HanXinCode.Encode always throws, and the factories catch
// the exception, log it and return no geometry, so a Han Xin element shows nothing.
using System;
using System.Text;

namespace renjuzhihui.shiyu.barcode
{
    public static class BarcodeTools
    {
        /// <summary>
        /// The bytes of the text in the chosen character encoding.
        /// </summary>
        public static byte[] format_transmit_data(string text, Encoding encoding)
        {
            return encoding.GetBytes(text);
        }
    }

    public static class HanXinCode
    {
        /// <summary>
        /// Always throws NotSupportedException: no Han Xin encoder is available in this build.
        /// </summary>
        public static byte[,] Encode(byte[] data, ref int version, ref int eccLevel, int arg4, int arg5)
        {
            throw new NotSupportedException("Han Xin codes need the Han Xin library, which this build does not have.");
        }
    }
}
