/*
 * Plain model pairing a barcode system with the text to encode; BarCodeFactory reads both to build
 * the geometry.
 */
using System.Xml.Serialization;
using Norlenex.BarCodes;

namespace Norlenex.Document.Views.Models.BarCodes
{
    public class BarCode
    {
        /// <summary>
        /// 条码系统
        /// </summary>
        public BarCodeSystem System
        {
            get; set;
        }

        /// <summary>
        ///条码
        /// </summary>
        public string? Text
        {
            get; set;
        }
    }
}
