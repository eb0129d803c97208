namespace Norlenex.Document.Views.ViewModels.Codes
{
    /// <summary>
    /// ITF-14码的ViewModel
    /// </summary>
    public class ITF14ViewModel: DefaultBarCodeDetailViewModel
    {
        /// <summary>
        /// 条码系统类型
        /// </summary>
        public override Norlenex.BarCodes.BarCodeSystem CodeSystem => Norlenex.BarCodes.BarCodeSystem.ITF14;
        /// <summary>
        /// 默认文字
        /// </summary>
        public override string DefaultText => "1234567890123";
    }
}
