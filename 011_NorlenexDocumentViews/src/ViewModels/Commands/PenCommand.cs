
/*
 * Command that sets its Key to DefaultCommandKeys.Pen when constructed.
 */
namespace Norlenex.Document.Views.ViewModels.Commands
{
    /// <summary>
    /// 钢笔命令
    /// </summary>
    public class PenCommand : CommandBase
    {
        public PenCommand()
        {
            Key = DefaultCommandKeys.Pen;
        }
    }
}
