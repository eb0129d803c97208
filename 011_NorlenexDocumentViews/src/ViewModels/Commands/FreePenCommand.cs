/*
 * Command object that identifies the free-pen tool by setting its Key to the free-pen default key.
 */
using Avalonia.Controls;

using CommunityToolkit.Mvvm.Input;

using Norlenex.Document.Views.Edit;

namespace Norlenex.Document.Views.ViewModels.Commands
{
    public class FreePenCommand : CommandBase
    {
        public FreePenCommand()
        {
            Key = DefaultCommandKeys.FreePen;
        }
    }
}
