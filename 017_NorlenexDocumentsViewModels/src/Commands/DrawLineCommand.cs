/*
 * Command keyed DrawLine whose Args is the ILineViewModel handed to the constructor.
 */
using Norlenex.Documents.ViewModels.Commands;
using Norlenex.Documents.ViewModels.Paths;

namespace Norlenex.Documents.ViewModels.Commands
{
    public class DrawLineCommand : CommandBase
    {
        public DrawLineCommand(ILineViewModel line)
        {
            Key = DefaultCommandKeys.DrawLine;
            Args = line;
        }
    }
}
