namespace Norlenex.Document.Views.ViewModels.Codes
{
    /// <summary>
    /// UPCA码的ViewModel
    /// </summary>
    public class UPCAViewModel: DefaultBarCodeDetailViewModel
    {
        /// <summary>
        /// 条码系统类型
        /// </summary>
        public override Norlenex.BarCodes.BarCodeSystem CodeSystem => Norlenex.BarCodes.BarCodeSystem.UPC_A;
        /// <summary>
        /// 默认文字
        /// </summary>
        public override string DefaultText => "123456780002";
    }
}
