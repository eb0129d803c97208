/*
 * A command whose key is DefaultCommandKeys.Select; everything else comes from CommandBase.
 */
namespace Norlenex.Document.Views.ViewModels.Commands
{
    public class SelectCommand: CommandBase
    {
        public SelectCommand()
        {
            Key = DefaultCommandKeys.Select;
        }
    }
}
