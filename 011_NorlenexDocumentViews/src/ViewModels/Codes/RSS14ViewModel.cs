/*
 * Hands RSS-14 text to the RSS14 encoder both for the validity test and for the bit matrix, which
 * is then converted to a path geometry. IsValid reads Parent.Text without a null check, so a
 * parent must be set before validity is asked.
 */
using Avalonia.Media;
using Codes;
using Norlenex.Document.Views.Elements.Codes;
using Norlenex.BarCodes;

namespace Norlenex.Document.Views.ViewModels.Codes
{
    /// <summary>
    /// RSS-14码的ViewModel
    /// </summary>
    public class RSS14ViewModel: DefaultBarCodeDetailViewModel
    {
        /// <summary>
        /// 条码系统类型
        /// </summary>
        public override Norlenex.BarCodes.BarCodeSystem CodeSystem => Norlenex.BarCodes.BarCodeSystem.RSS_14;
        /// <summary>
        /// 判断是否有效
        /// </summary>
        public override bool IsValid => new RSS14(Parent.Text).IsValid();
        /// <summary>
        /// 默认文字
        /// </summary>
        public override string DefaultText => "12345678901231";

        public override Geometry GetGeometry()
        {
            // Invalid text yields null before encoding.
            if (!IsValid)
            {
                return null;
            }

            var code=new RSS14(Parent.Text);
            var data = code.Encode();

            return new BitMatrixToPathGeometryConverter().ToPathGeometry(data);
        }
    }
}
