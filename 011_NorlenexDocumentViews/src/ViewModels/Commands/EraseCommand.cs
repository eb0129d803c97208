/*
 * A command with the Erase key and no argument.
 */
namespace Norlenex.Document.Views.ViewModels.Commands {
    public class EraseCommand : CommandBase {
        public EraseCommand() {
            Key = DefaultCommandKeys.Erase;
        }
    }
}
