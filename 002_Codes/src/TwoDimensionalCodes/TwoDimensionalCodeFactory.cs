/*
 * Turns a TwoDimensionalCode into a WPF PathGeometry. Han Xin codes are encoded by the
 * BarcodeTools and HanXinCode helpers into a byte array. All other systems go through ZXing's
 * MultiFormatWriter with character set, error-correction and margin hints. Either result is
 * converted by BitMatrixToPathGeometryConverter. A null code, empty text or any exception gives
 * null.
 */
using Codes;
using System;
using System.Collections.Generic;
using System.Text;

namespace Codes.TwoDimensionalCodes
{
    public class TwoDimensionalCodeFactory
    {
        /// <summary>
        /// Unknown values fall back to UTF-8, the same as the UTF_8 case.
        /// </summary>
        private static Encoding GetEncoding(TwoDimensionalCodeEncoding encoingType)
        {
            switch (encoingType)
            {
                case TwoDimensionalCodeEncoding.UTF_8:
                    return Encoding.UTF8;
                case TwoDimensionalCodeEncoding.GBK:
                    return Encoding.GetEncoding("gbk");
                case TwoDimensionalCodeEncoding.ISO8859_1:
                    return Encoding.GetEncoding("iso-8859-1");
            }
            return Encoding.UTF8;
        }

        public static System.Windows.Media.PathGeometry GetImage(TwoDimensionalCode code, int width)
        {
            try
            {
                if (code == null || System.String.IsNullOrEmpty(code.Text))
                {
                    return null;
                }

                var enc = GetEncoding(code.Encoding);
                // Output is always square: the single width is used for both sides.
                var height = width;

                if (code.System == TwoDimensionalCodeSystem.HanXin)
                {
                    // Level is raised by one for the Han Xin encoder; version and level are passed
                    // by reference and not read after the call.
                    int level = code.Level + 1;
                    int version = 1;
                    string contents = code.Text;

                    byte[] data = renjuzhihui.shiyu.barcode.BarcodeTools.format_transmit_data(contents, enc);
                    byte[,] matrix = renjuzhihui.shiyu.barcode.HanXinCode.Encode(data, ref version, ref level, 3, 0);
                    var converter = new BitMatrixToPathGeometryConverter();
                    return converter.ToPathGeometry(matrix);
                }

                ZXing.MultiFormatWriter writer = new ZXing.MultiFormatWriter();
                var dict = new Dictionary<ZXing.EncodeHintType, object>();
                // ZXing receives the encoding's WebName as the character set.
                dict.Add(ZXing.EncodeHintType.CHARACTER_SET, enc.WebName);

                // System value 1 is CODE_128, which gets no error-correction hint.
                if (code.System != (TwoDimensionalCodeSystem)1)
                {
                    if (code.System == TwoDimensionalCodeSystem.PDF_417)
                    {
                        // PDF417 takes Level as a plain integer rather than a QR level.
                        dict.Add(ZXing.EncodeHintType.ERROR_CORRECTION, code.Level);
                    }
                    else
                    {
                        ZXing.QrCode.Internal.ErrorCorrectionLevel level = ZXing.QrCode.Internal.ErrorCorrectionLevel.H;
                        // Level 0 to 3 maps to L, M, Q or H through ErrorCorrectionLevelEnum; any
                        // other number leaves H.
                        switch ((ErrorCorrectionLevelEnum)code.Level)
                        {
                            case ErrorCorrectionLevelEnum.L:
                                level = ZXing.QrCode.Internal.ErrorCorrectionLevel.L;
                                break;
                            case ErrorCorrectionLevelEnum.Q:
                                level = ZXing.QrCode.Internal.ErrorCorrectionLevel.Q;
                                break;
                            case ErrorCorrectionLevelEnum.M:
                                level = ZXing.QrCode.Internal.ErrorCorrectionLevel.M;
                                break;
                            case ErrorCorrectionLevelEnum.H:
                                level = ZXing.QrCode.Internal.ErrorCorrectionLevel.H;
                                break;
                        }
                        dict.Add(ZXing.EncodeHintType.ERROR_CORRECTION, level);
                    }
                }

                dict.Add(ZXing.EncodeHintType.DATA_MATRIX_COMPACT, true);
                dict.Add(ZXing.EncodeHintType.MARGIN, 0);

                // The system value is cast directly to ZXing.BarcodeFormat, so its numbers must
                // match ZXing's numbers.
                var bitMatrix = writer.encode(code.Text, (ZXing.BarcodeFormat)code.System, width, height, dict);

                {

                    var converter = new BitMatrixToPathGeometryConverter();

                    return converter.ToPathGeometry(bitMatrix);
                }
            }
            catch (Exception e)
            {
                // Errors from encoding lookup, encoding or conversion are logged and end in null.
                Utils.LogUtil.Log(e, "");
            }
            return null;
        }
    }
}
