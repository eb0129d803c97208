/*
 * Lets a printer report its loaded material's shortcut code, or null when unknown.
 */
namespace Print.TubeMarking
{
    public interface IGetMaterialInstructEnabledPrinter
    {
        /// <summary>
        /// 获取打印机实际材料快捷指令
        /// </summary>
        /// <returns>打印机实际材料快捷指令，返回null表示未知材料</returns>
        int? GetMaterialInstruct();
    }
}
