/*
 * Describes a two-dimensional code: its text, symbology, error-correction level and text encoding.
 */
using System;
using System.Text;

namespace Codes.TwoDimensionalCodes
{
    public class TwoDimensionalCode
    {
        public TwoDimensionalCode() : base()
        {
            // Level 3 is H in ErrorCorrectionLevelEnum.
            Level = 3;
            Encoding = TwoDimensionalCodeEncoding.UTF_8;
            System = TwoDimensionalCodeSystem.QR_CODE;
        }

        #region basic properties
        public String Text { get; set; }

        public TwoDimensionalCodeSystem System { get; set; }

        public int Level { get; set; }

        public TwoDimensionalCodeEncoding Encoding { get; set; }
        #endregion
    }

}
