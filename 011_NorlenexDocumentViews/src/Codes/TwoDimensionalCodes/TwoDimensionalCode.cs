/*
 * Holds the settings for one code to generate: text, symbology, level and text encoding. Defaults
 * are QR code, UTF-8 and level 3.
 */
using Avalonia.Media;
using renjuzhihui.shiyu.barcode;
using System;
using System.Text;
using ZXing;
using ZXing.QrCode;
using Norlenex.Document.Views.Documents;

namespace Codes.TwoDimensionalCodes
{
    public class TwoDimensionalCode
    {
        public TwoDimensionalCode()
        {
            Level = 3;
            Encoding = TwoDimensionalCodeEncoding.UTF_8;
            System = TwoDimensionalCodeSystem.QR_CODE;
        }
        //文本
        public string Text { get; set; }
        //二维码系统
        public TwoDimensionalCodeSystem System { get; set; }
        /// <summary>
        /// Interpreted per symbology by the factory: mapped to a QR level, passed raw for PDF417,
        /// or incremented for HanXin.
        /// </summary>
        public Int32 Level { get; set; }
        public TwoDimensionalCodeEncoding Encoding { get; set; }
    }
}
