namespace Norlenex.Document.Views.ViewModels.Codes
{
    /// <summary>
    /// EAN8码的ViewModel
    /// 总长度=7*1+5+7=19
    /// </summary>
    public class EAN8ViewModel: DefaultBarCodeDetailViewModel
    {
        /// <summary>
        /// 条码系统类型
        /// </summary>
        public override Norlenex.BarCodes.BarCodeSystem CodeSystem => Norlenex.BarCodes.BarCodeSystem.EAN_8;
        /// <summary>
        /// 默认文字
        /// </summary>
        public override string DefaultText => "12345670";
    }
}
