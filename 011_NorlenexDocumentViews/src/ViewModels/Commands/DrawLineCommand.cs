/*
 * A command that carries the given line view model as its argument under the DrawLine key.
 */
using Norlenex.Document.Views.VectorElements;
using Norlenex.Document.Views.ViewModels.Paths;
using Norlenex.Documents.ViewModels.Paths;

namespace Norlenex.Document.Views.ViewModels.Commands {
    public class DrawLineCommand : CommandBase {

        public DrawLineCommand(ILineViewModel line) {
            Key = DefaultCommandKeys.DrawLine;
            Args = line;
        }
    }
}
