/*
 * Command keyed FreePen with no payload; Args stays null.
 */
namespace Norlenex.Documents.ViewModels.Commands
{
    public class FreePenCommand : CommandBase
    {
        public FreePenCommand()
        {
            Key = DefaultCommandKeys.FreePen;
        }
    }
}
