namespace Norlenex.Document.Views.ViewModels.Codes
{
    /// <summary>
    /// UPCE码的ViewModel
    /// 总长度=51
    /// </summary>
    public class UPCEViewModel : DefaultBarCodeDetailViewModel
    {
        /// <summary>
        /// 条码系统类型
        /// </summary>
        public override Norlenex.BarCodes.BarCodeSystem CodeSystem => Norlenex.BarCodes.BarCodeSystem.UPC_E;
        /// <summary>
        /// 默认文字
        /// </summary>
        public override string DefaultText => "01234565";
    }
}
