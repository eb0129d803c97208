/*
 * Command keyed Erase. It sets no payload, so Args stays null.
 */
using System.Windows;
using Norlenex.Documents.ViewModels.Commands;
using Utils.Extention;

namespace Norlenex.Documents.ViewModels.Commands
{
    public class EraseCommand : CommandBase
    {
        public EraseCommand()
        {
            Key = DefaultCommandKeys.Erase;
        }
        
    }
}
