/*
 * Command keyed GetImageOutline with no payload; Args stays null.
 */
namespace Norlenex.Documents.ViewModels.Commands
{
    public class GetImageOutlineCommand : CommandBase
    {
        public GetImageOutlineCommand()
        {
            Key = DefaultCommandKeys.GetImageOutline;
        }
    }
}
