/*
 * Command keyed Pen with no payload; Args stays null.
 */
namespace Norlenex.Documents.ViewModels.Commands
{
    public class PenCommand:CommandBase
    {
        public PenCommand()
        {
            Key = DefaultCommandKeys.Pen;
        }
    }
}
