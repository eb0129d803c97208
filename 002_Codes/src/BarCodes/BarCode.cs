/*
 * Holds a barcode's text and the BarCodeSystem used to encode it.
 */
using System;

namespace Codes.BarCodes
{
    public class BarCode
    {
        public BarCodeSystem System { get; set; }

        public String Text { get; set; }
    }
}
