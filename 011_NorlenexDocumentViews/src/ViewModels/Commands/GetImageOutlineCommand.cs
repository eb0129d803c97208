/*
 * Command object that identifies the image-outline tool by setting its Key to the outline default
 * key.
 */
using CommunityToolkit.Mvvm.Input;

using Norlenex.Document.Views.Edit;

namespace Norlenex.Document.Views.ViewModels.Commands
{
    public class GetImageOutlineCommand : CommandBase
    {
        public GetImageOutlineCommand()
        {
            Key = DefaultCommandKeys.GetImageOutline;
        }
    }
}
