/*
 * Turns a TwoDimensionalCode into either vector geometry (GetImage) or a black-and-white bitmap
 * (GetImageBitmap). Both choose a .NET text encoding from the code's enum. HanXin is encoded
 * through HanXinCode, and every other symbology through ZXing's MultiFormatWriter by casting the
 * System enum to BarcodeFormat. GetImage hands the resulting matrix to
 * BitMatrixToPathGeometryConverter, while GetImageBitmap writes one pixel per module into a
 * WriteableBitmap. Failures are logged and reported as null.
 */
using Avalonia.Media;
using renjuzhihui.shiyu.barcode;
using System;
using System.Collections.Generic;
using System.Text;
using Avalonia.Media.Imaging;
using Avalonia;
using Avalonia.Platform;
using Avalonia.Platform.Storage;
using SkiaSharp;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using Norlenex.Document.Views.Documents;

namespace Codes.TwoDimensionalCodes
{
    public class TwoDimensionalCodeFactory
    {
        /// <summary>
        /// Registers the code-pages provider once per process; without it,
        /// Encoding.GetEncoding("gbk") throws on .NET Core and later.
        /// </summary>
        static TwoDimensionalCodeFactory()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
        //由枚举类型得到真实类型
        private static System.Text.Encoding GetEncoding(TwoDimensionalCodeEncoding encoingType)
        {
            switch (encoingType)
            {
                case TwoDimensionalCodeEncoding.UTF_8:
                    {
                        return Encoding.UTF8;
                    }
                case TwoDimensionalCodeEncoding.GBK:
                    {
                        return Encoding.GetEncoding("gbk");
                    }
                case TwoDimensionalCodeEncoding.ISO8859_1:
                    {
                        return Encoding.GetEncoding("iso-8859-1");
                    }
            }
            // Any enum value not listed above falls back to UTF-8.
            return Encoding.UTF8;
        }

        /// <summary>
        /// Returns null for a null code or empty text, and also when encoding throws (after
        /// logging), so callers cannot tell the two cases apart. Output coordinates use the
        /// converter's default of 10 units per module.
        /// </summary>
        public static PathGeometry GetImage(TwoDimensionalCode code, int width)
        {
            PathGeometry pathGeometry = null;
            try
            {
                if (code == null || string.IsNullOrEmpty(code.Text))
                {
                    return null;
                }
                //进行编码
                System.Text.Encoding encoding = GetEncoding(code.Encoding);

                //从二维码中得到文本
                string text = code.Text;
                // A square size is requested: height always equals width.
                int height = width;
                if (code.System == TwoDimensionalCodeSystem.HanXin)
                {
                    // The HanXin encoder receives Level + 1, so the default level 3 becomes 4. ret
                    // and eccLevel are passed by reference, and their values afterward are not
                    // read. width is not used on this path.
                    int eccLevel = code.Level + 1;
                    int ret = 1;
                    var matrix = HanXinCode.Encode(BarcodeTools.format_transmit_data(text, encoding), ref ret, ref eccLevel, 3, 0);
                    // The byte[,] result goes to the converter overload whose second index is
                    // horizontal.
                    pathGeometry = new BitMatrixToPathGeometryConverter().ToPathGeometry(matrix);
                }
                else
                {
                    var writer = new MultiFormatWriter();
                    Dictionary<EncodeHintType, object>
                        hints = new Dictionary<EncodeHintType, object>();
                    //设置编码
                    hints.Add(EncodeHintType.CHARACTER_SET, encoding.WebName);
                    // CODE_128 gets no error-correction hint. PDF417 gets the raw integer Level,
                    // and every other ZXing symbology gets Level mapped to a QR error-correction
                    // level.
                    if (code.System != TwoDimensionalCodeSystem.CODE_128)
                    {
                        //PDF417
                        if (code.System == TwoDimensionalCodeSystem.PDF_417)
                        {
                            hints.Add(EncodeHintType.ERROR_CORRECTION, code.Level);
                        }
                        else
                        {
                            // Starts at H, so a Level outside the four mapped values still yields
                            // H, the same as GetErrorCorrectionLevel.
                            ZXing.QrCode.Internal.ErrorCorrectionLevel errorCorrectionLevel =
                                 ZXing.QrCode.Internal.ErrorCorrectionLevel.H;
                            switch ((ErrorCorrectionLevelEnum)code.Level)
                            {
                                case ErrorCorrectionLevelEnum.L:
                                    {
                                        errorCorrectionLevel = ZXing.QrCode.Internal.ErrorCorrectionLevel.L;
                                        break;
                                    }
                                case ErrorCorrectionLevelEnum.Q:
                                    {
                                        errorCorrectionLevel = ZXing.QrCode.Internal.ErrorCorrectionLevel.Q;
                                        break;
                                    }
                                case ErrorCorrectionLevelEnum.M:
                                    {
                                        errorCorrectionLevel = ZXing.QrCode.Internal.ErrorCorrectionLevel.M;
                                        break;
                                    }
                                case ErrorCorrectionLevelEnum.H:
                                    {
                                        errorCorrectionLevel = ZXing.QrCode.Internal.ErrorCorrectionLevel.H;
                                        break;
                                    }
                            }
                            hints.Add(EncodeHintType.ERROR_CORRECTION, errorCorrectionLevel);
                        }
                    }
                    // ECI is disabled and the quiet-zone margin is zero, so the geometry starts at
                    // the first module with no border around it.
                    hints.Add(EncodeHintType.DISABLE_ECI, true);
                    hints.Add(EncodeHintType.MARGIN, 0);

                    // The System enum is cast directly to ZXing's BarcodeFormat, so its numeric
                    // values must match BarcodeFormat's for every symbology other than HanXin,
                    // which is handled above.
                    var matrix = writer.encode(text, (BarcodeFormat)code.System, width, height, hints);
                    pathGeometry = new BitMatrixToPathGeometryConverter().ToPathGeometry(matrix);
                }
            }
            catch (Exception ex)
            {
                norlenex.Util.Log.Error($"Error: {ex}");
                return null;
            }
            return pathGeometry;
        }

        /// <summary>
        /// Produces one pixel per module at 96 DPI, black for set modules and white otherwise.
        /// Returns null for missing input or on any failure, which is logged.
        /// </summary>
        public static WriteableBitmap GetImageBitmap(TwoDimensionalCode code, int width)//等比缩放
        {
            if (code == null || string.IsNullOrEmpty(code.Text))
            {
                return null;
            }

            try
            {
                // 进行编码
                Encoding encoding = GetEncoding(code.Encoding);
                int height = width;//宽高一样

                // Caps each side at 500 before encoding: width 800 becomes a 500×500 request,
                // while width 300 stays 300×300. Only the ZXing path uses the size, since HanXin
                // ignores it.
                int maxWidth = 500;//最大宽不超过多少（图片超大显示）
                if(width > maxWidth){
                    width = maxWidth;
                }
                if(height > maxWidth){
                    height = maxWidth;
                }


                BitMatrix bitMatrix;
                if (code.System == TwoDimensionalCodeSystem.HanXin)
                {
                    int eccLevel = code.Level + 1;
                    int ret = 1;
                    var hanxinMatrix = HanXinCode.Encode(BarcodeTools.format_transmit_data(code.Text, encoding), ref ret, ref eccLevel, 3, 0);
                    // Converted to BitMatrix so that both paths share the pixel loop below.
                    bitMatrix = ConvertToBitMatrix(hanxinMatrix);
                }
                else
                {
                    var writer = new MultiFormatWriter();
                    var hints = new Dictionary<EncodeHintType, object>
                    {
                        { EncodeHintType.CHARACTER_SET, encoding.WebName },
                        { EncodeHintType.MARGIN, 0 }
                    };

                    // Same hint rules as GetImage, except that no DISABLE_ECI hint is added here.
                    if (code.System != TwoDimensionalCodeSystem.CODE_128)
                    {
                        if (code.System == TwoDimensionalCodeSystem.PDF_417)
                        {
                            hints.Add(EncodeHintType.ERROR_CORRECTION, code.Level);
                        }
                        else
                        {
                            var errorCorrectionLevel = GetErrorCorrectionLevel(code.Level);
                            hints.Add(EncodeHintType.ERROR_CORRECTION, errorCorrectionLevel);
                        }
                    }

                    bitMatrix =
                        writer.encode(code.Text, (BarcodeFormat)code.System, width, height, hints);
                }

                // 创建黑白二值图像
                var bitmap = new WriteableBitmap(new PixelSize(bitMatrix.Width, bitMatrix.Height),
                    new Vector(96, 96), PixelFormat.Bgra8888, AlphaFormat.Opaque);
                // The framebuffer is writable only while locked, and disposing the lock at the end
                // of the using block releases it.
                using (var lockedBitmap = bitmap.Lock())
                {
                    unsafe
                    {
                        var pBackBuffer = (uint*)lockedBitmap.Address;
                        // RowBytes can exceed Width * 4 when rows are padded, so the row step is
                        // taken from RowBytes in 4-byte pixels rather than from Width.
                        var stride = lockedBitmap.RowBytes / 4;

                        for (var y = 0; y < bitMatrix.Height; y++)
                        {
                            for (var x = 0; x < bitMatrix.Width; x++)
                            {
                                // As a Bgra8888 uint, 0xFF000000 is opaque black and 0xFFFFFFFF is
                                // opaque white.
                                var color = bitMatrix[x, y] ? 0xFF000000 : 0xFFFFFFFF;
                                pBackBuffer[y * stride + x] = color;
                            }
                        }
                    }
                }

                return bitmap;
            }
            catch (Exception ex)
            {
                norlenex.Util.Log.Error($"Error generating QR code bitmap: {ex}");
                return null;
            }
        }



        /// <summary>
        /// Reads the array as [row, column], so dimension 0 is the height and dimension 1 the
        /// width; each nonzero entry becomes a set module at (x, y).
        /// </summary>
        private static BitMatrix ConvertToBitMatrix(byte[,] matrix)
        {
            int width = matrix.GetLength(1);
            int height = matrix.GetLength(0);
            var bitMatrix = new BitMatrix(width, height);

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (matrix[y, x] != 0)
                    {
                        bitMatrix[x, y] = true;
                    }
                }
            }
            return bitMatrix;
        }

        /// <summary>
        /// Same mapping as the inline switch in GetImage, with unmatched levels giving H.
        /// </summary>
        private static ZXing.QrCode.Internal.ErrorCorrectionLevel GetErrorCorrectionLevel(int level)
        {
            switch ((ErrorCorrectionLevelEnum)level)
            {
                case ErrorCorrectionLevelEnum.L: return ZXing.QrCode.Internal.ErrorCorrectionLevel.L;
                case ErrorCorrectionLevelEnum.Q: return ZXing.QrCode.Internal.ErrorCorrectionLevel.Q;
                case ErrorCorrectionLevelEnum.M: return ZXing.QrCode.Internal.ErrorCorrectionLevel.M;
                case ErrorCorrectionLevelEnum.H: return ZXing.QrCode.Internal.ErrorCorrectionLevel.H;
                default: return ZXing.QrCode.Internal.ErrorCorrectionLevel.H;
            }
        }

    }
}
