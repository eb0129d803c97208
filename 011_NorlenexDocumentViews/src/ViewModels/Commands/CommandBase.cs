/*
 * A base for commands: a string Key names the action and Args carries untyped data.
 */
namespace Norlenex.Document.Views.ViewModels.Commands
{
    public abstract class CommandBase
    {
        public string Key { get; set; }
        public object Args { get; set; }
    }
}
