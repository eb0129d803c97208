namespace Norlenex.Document.Views.ViewModels.Codes
{
    /// <summary>
    /// ITF码的ViewModel
    /// </summary>
    public class ITFViewModel: DefaultBarCodeDetailViewModel
    {
        /// <summary>
        /// 条码系统类型
        /// </summary>
        public override Norlenex.BarCodes.BarCodeSystem CodeSystem => Norlenex.BarCodes.BarCodeSystem.ITF;
    }
}
