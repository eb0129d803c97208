/*
 * Turns a BarCode model into vector geometry. It checks length rules for a few systems, maps some
 * systems onto the ZXing format they share along with encoder hints, encodes the text into a
 * BitMatrix with MultiFormatWriter and converts that matrix into a PathGeometry. Any exception is
 * logged and reported as null, so callers see null for both rejected and failed input. GetCheckSum
 * separately computes an ITF check digit.
 */
using Avalonia.Media;
using Codes;
using norlenex.Util;
using System;
using System.Collections.Generic;
using ZXing;
using ZXing.Common;
using ZXing.QrCode.Internal;
using ZXing.Rendering;
using Norlenex.BarCodes;

namespace Norlenex.Document.Views.Models.BarCodes
{
    public class BarCodeFactory
    {
        /// <summary>
        /// 根据条码生成路径几何对象
        /// </summary>
        /// <param name="code">条码</param>
        /// <returns>路径</returns>
        public static PathGeometry? GetPathGeometry(BarCode code, int height, int width)
        {
            try
            {
                if (code == null || string.IsNullOrEmpty(code.Text))
                {
                    return null;
                }

                var system = code.System;
                var text = code.Text;

                // ITF needs an even digit count because it encodes digits in pairs. The UPC and
                // EAN checks allow the length both with and without the check digit.
                if (system == BarCodeSystem.ITF && (text.Length % 2 != 0)) return null;

                if (system == BarCodeSystem.UPC_E && (text.Length != 7 && text.Length != 8))
                {
                    return null;
                }
                if (system == BarCodeSystem.UPC_A && (text.Length != 11 && text.Length != 12))
                {
                    return null;
                }
                if (system == BarCodeSystem.EAN_8 && (text.Length != 7 && text.Length != 8))
                {
                    return null;
                }
                if (system == BarCodeSystem.EAN_13 && (text.Length != 12 && text.Length != 13))
                {
                    return null;
                }

                ErrorCorrectionLevel ecLevel = ErrorCorrectionLevel.H;

                var hints = new System.Collections.Generic.Dictionary<EncodeHintType, object?>();

                // Code 128B and EAN-128 become plain Code 128 with a forced code set B hint or a
                // GS1 hint, and ITF-14 is encoded as ITF.
                if (system == BarCodeSystem.Code_128B)
                {
                    system = BarCodeSystem.Code_128;
                    hints.Add(EncodeHintType.CODE128_FORCE_CODESET_B, true);
                }
                else if (system == BarCodeSystem.EAN_128)
                {
                    system = BarCodeSystem.Code_128;
                    hints.Add(EncodeHintType.GS1_FORMAT, true);
                }
                else if (system == BarCodeSystem.ITF14)
                {
                    system = BarCodeSystem.ITF;
                }
                // The error correction level H hint is added for every system, and margin 0 leaves
                // no quiet zone in the matrix.
                hints.Add(EncodeHintType.ERROR_CORRECTION, ecLevel);
                hints.Add(EncodeHintType.MARGIN, 0);
                hints.Add(EncodeHintType.PURE_BARCODE, true);

                // The cast depends on the BarCodeSystem values matching ZXing.BarcodeFormat
                // numerically; width and height are passed as the requested matrix size.
                var bitMatrix =
                new MultiFormatWriter().encode(text ?? "", (ZXing.BarcodeFormat)system, width, height, hints);

                return new BitMatrixToPathGeometryConverter().ToPathGeometry(bitMatrix);
            }
            catch (Exception exp)
            {
                norlenex.Util.Log.Error($"Error: {exp}");
            }

            return null;
        }

        /// <summary>
        /// 获取ITF校验码
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static int? GetCheckSum(string content)
        {
            char[] allCharacters = content.ToCharArray();
            int length = content.Length;
            int sum = 0;

            // Starting from the rightmost character, every other character is tripled and the rest
            // are added once, with characters not checked to be digits. For "1234": (4 + 2) * 3 +
            // (3 + 1) = 22, and (1000 - 22) % 10 = 8.
            for (int i = length - 1; i >= 0; i -= 2)
            {
                int tmp = allCharacters[i] - 0x30;

                sum += tmp;
            }

            sum *= 3;

            for (int i = length - 2; i >= 0; i -= 2)
            {
                int tmp = allCharacters[i] - 0x30;

                sum += tmp;
            }

            return (1000 - sum) % 10;
        }
    }
}
