namespace Norlenex.Document.Views.ViewModels.Codes
{
    /// <summary>
    /// Code128B码的ViewModel
    /// </summary>
    public class Code128BViewModel: Code128ViewModel
    {
        /// <summary>
        /// 判断字符是否有效
        /// </summary>
        public override bool IsValid => Geometry!=null;

        /// <summary>
        /// 条码系统类型
        /// </summary>
        public override Norlenex.BarCodes.BarCodeSystem CodeSystem => Norlenex.BarCodes.BarCodeSystem.Code_128B;
    }
}
