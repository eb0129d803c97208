/*
 * Delegates both validation and encoding to the Code25 encoder. IsValid asks a Code25 built from
 * the parent's text. GetGeometry re-checks that rule, encodes the text to a bit matrix and
 * converts the matrix to a path geometry.
 */
using Avalonia.Media;
using Codes;
using Norlenex.Document.Views.Elements.Codes;
using Norlenex.Document.Views.Models.BarCodes;
using Norlenex.BarCodes;

namespace Norlenex.Document.Views.ViewModels.Codes
{
    /// <summary>
    /// Code 25码
    /// </summary>
    public class Code25ViewModel: DefaultBarCodeDetailViewModel
    {
        /// <summary>
        /// 条码系统类型
        /// </summary>
        public override BarCodeSystem CodeSystem => BarCodeSystem.Code_25;
        /// <summary>
        /// 默认文字
        /// </summary>
        public override string DefaultText => "12345678";
        /// <summary>
        /// 判断字符是否有效
        /// </summary>
        public override bool IsValid => new Code25(Parent?.Text).IsValid();

        public override Geometry GetGeometry()
        {
            // Invalid text returns null, so the encoder only ever sees text it has already
            // accepted.
            if (!IsValid)
            {
                return null;
            }

            // 创建条形码编码器
            var code25=new Code25(Parent.Text);
            var data = code25.Encode();

            return new BitMatrixToPathGeometryConverter().ToPathGeometry(data);
        }
    }
}
