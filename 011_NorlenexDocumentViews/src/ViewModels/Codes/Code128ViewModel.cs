/*
 * Base for the Code 128 variants. It replaces the inherited geometry-based validity with a text
 * rule: text is valid when it is non-empty and every character is below 128. Geometry still comes
 * from the inherited factory call with the Code_128 system.
 */
namespace Norlenex.Document.Views.ViewModels.Codes
{
    /// <summary>
    /// 一维码-code128码的ViewModel，
    /// 里面集成了Code128A,Code128B,Code128C三种码。实际生成跟根据不同的文本来区分生成哪一种
    /// </summary>
    public class Code128ViewModel : DefaultBarCodeDetailViewModel
    {
        /// <summary>
        /// 条码系统类型
        /// </summary>
        public override Norlenex.BarCodes.BarCodeSystem CodeSystem => Norlenex.BarCodes.BarCodeSystem.Code_128;
        /// <summary>
        /// 默认文字
        /// </summary>
        public override string DefaultText => "12345678";

        /// <summary>
        /// 判断字符是否有效
        /// </summary>
        public override bool IsValid
        {
            get
            {
                // Null or empty text is invalid before any character is inspected.
                if (string.IsNullOrEmpty(Parent.Text))
                {
                    return false;
                }
                string str = Parent.Text;
                foreach (var c in str)
                {
                    // 过滤掉扩展ASCII，剩下的都有效
                    if (c >= 128)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
    }
}
