/*
 * A 2D code element whose whole content lives in one Code object, which stays null until assigned.
 */
using Codes.TwoDimensionalCodes;

namespace Norlenex.Documents.Elements.Codes
{
    /// <summary>
    /// 二维码
    /// </summary>
    public class TwoDimensionalCodeElement:DocumentElement
    {
        /// <summary>
        /// 二维码对象
        /// </summary>
        public TwoDimensionalCode Code
        {
            get;
            set;
        }
    }
}
