/*
 * Base for editor commands: a string Key identifying the command and an untyped Args payload.
 */
namespace Norlenex.Documents.ViewModels.Commands
{
    public abstract class CommandBase
    {
        public string Key { get; set; }

        public object Args { get; set; }
        protected CommandBase()
        {
            
        }
    }
}
