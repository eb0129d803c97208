/*
 * Turns a BarCode into a WPF PathGeometry. It rejects empty text and wrong lengths, then maps the
 * code system to a ZXing format plus encode hints. It encodes with ZXing's MultiFormatWriter and
 * hands the resulting BitMatrix to BitMatrixToPathGeometryConverter. Rejected input and any
 * exception both come back as null. A separate helper computes a mod-10 check digit, weighting
 * digits by 3 and 1 counted from the rightmost digit.
 */
using System;
using System.Collections.Generic;

namespace Codes.BarCodes
{
    public class BarCodeFactory
    {
        /// <summary>
        /// Returns null for a null code, empty text or a length the system does not accept; width
        /// and height go straight to ZXing as the requested matrix size.
        /// </summary>
        public static System.Windows.Media.PathGeometry GetPathGeometry(BarCode code, int height, int width)
        {
            try
            {
                if (code == null || System.String.IsNullOrEmpty(code.Text))
                {
                    return null;
                }

                var system = code.System;
                var content = code.Text;
                // ITF14 is remapped to ITF only further down, so this even-length rule does not
                // apply to it.
                if (system == BarCodeSystem.ITF && content.Length % 2 != 0)
                {
                    return null;
                }
                if (system == BarCodeSystem.UPC_E && ((content.Length != 7) && (content.Length != 8)))
                {
                    return null;
                }
                if (system == BarCodeSystem.UPC_A && ((content.Length != 11) && (content.Length != 12)))
                {
                    return null;
                }
                if (system == BarCodeSystem.EAN_8 && ((content.Length != 7) && (content.Length != 8)))
                {
                    return null;
                }
                if (system == BarCodeSystem.EAN_13 && ((content.Length != 12) && (content.Length != 13)))
                {
                    return null;
                }
                var qrLevel = ZXing.QrCode.Internal.ErrorCorrectionLevel.H;

                var dict = new Dictionary<ZXing.EncodeHintType, object>();

                // Code_128B and EAN_128 become Code_128 with a hint forcing code set B or GS1
                // format, and ITF14 becomes ITF, so the cast below sees Code_128 or ITF for them.
                if (system == BarCodeSystem.Code_128B)
                {
                    system = BarCodeSystem.Code_128;
                    dict.Add(ZXing.EncodeHintType.CODE128_FORCE_CODESET_B, true);
                }
                else if (system == BarCodeSystem.EAN_128)
                {
                    system = BarCodeSystem.Code_128;
                    dict.Add(ZXing.EncodeHintType.GS1_FORMAT, true);
                }
                else if (system == BarCodeSystem.ITF14)
                {
                    system = BarCodeSystem.ITF;
                }

                dict.Add(ZXing.EncodeHintType.ERROR_CORRECTION, qrLevel);
                dict.Add(ZXing.EncodeHintType.MARGIN, 0);
                dict.Add(ZXing.EncodeHintType.PURE_BARCODE, true);

                ZXing.MultiFormatWriter writer = new ZXing.MultiFormatWriter();
                // The enum value is cast straight to ZXing.BarcodeFormat, so BarCodeSystem numbers
                // must equal ZXing's numbers for the same format.
                var matrix = writer.encode(content, (ZXing.BarcodeFormat)system, width, height, dict);

                {

                    var converter = new BitMatrixToPathGeometryConverter();
                    return converter.ToPathGeometry(matrix);
                }
            }
            catch (Exception e)
            {
                // Any exception from encoding or conversion is logged and falls through to the
                // null return.
                Utils.LogUtil.Log(e, "");
            }
            return null;
        }

        /// <summary>
        /// Sums the digits at odd positions from the right (rightmost first), triples that, adds
        /// the other digits and returns (1000 - sum) % 10. For "1234567": 7+5+3+1 = 16, times 3 is
        /// 48, plus 6+4+2 gives 60, so the result is 0. Empty text returns 0, and any non-digit
        /// throws ArgumentException.
        /// </summary>
        public static int? GetCheckSum(string content)
        {
            var csq = content;
            var length = csq.Length;
            var sum = 0;
            for (int i = length - 1; i >= 0; i -= 2)
            {
                var temp = csq[i] - '0';
                if (temp < 0 || temp > 9)
                {
                    throw new ArgumentException("Contents should only contain digits, but got '" + csq[i] + "'");
                }
                sum += temp;
            }
            sum *= 3;
            for (int i = length - 2; i >= 0; i -= 2)
            {
                var temp = csq[i] - '0';
                if (temp < 0 || temp > 9)
                {
                    throw new ArgumentException("Contents should only contain digits, but got '" + csq[i] + "'");
                }
                sum += temp;
            }
            return (1000 - sum) % 10;
        }
    }
}
