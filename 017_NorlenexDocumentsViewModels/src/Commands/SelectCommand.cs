/*
 * Command keyed Select with no payload; Args stays null.
 */
namespace Norlenex.Documents.ViewModels.Commands
{
    public class SelectCommand : CommandBase
    {
        public SelectCommand()
        {
            Key = DefaultCommandKeys.Select;
        }
    }
}
