/*
 * Supplies the EAN_128 system to the inherited factory path. Validity is overridden with a text
 * rule: non-empty, with every character below 128, regardless of whether a geometry was produced.
 */
namespace Norlenex.Document.Views.ViewModels.Codes
{
    /// <summary>
    /// EAN-128码的ViewModel
    /// </summary>
    public class EAN128ViewModel: DefaultBarCodeDetailViewModel
    {
        /// <summary>
        /// 条码系统类型
        /// </summary>
        public override Norlenex.BarCodes.BarCodeSystem CodeSystem => Norlenex.BarCodes.BarCodeSystem.EAN_128;
        /// <summary>
        /// 判断字符是否有效
        /// </summary>
        public override bool IsValid
        {
            get
            {
                if (string.IsNullOrEmpty(Parent.Text))
                {
                    return false;
                }
                string str = Parent.Text;
                // Any character at or above 128 makes the text invalid. For example, "AB01" passes
                // and "é" fails.
                foreach (var c in str)
                {
                    // 过滤掉扩展ASCII，剩下的都有效。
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
