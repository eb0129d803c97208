/*
 * A command that carries a new DocumentElement under the AddElement key, and calling OnLoad raises
 * Loaded with that element for any subscribed handlers.
 */
using Norlenex.Documents.ViewModels.Commands;
namespace Norlenex.Document.Views.ViewModels.Commands
{
    public class AddElementCommand : CommandBase
    {
        public event NewElementLoadedEventHandler Loaded;

        public AddElementCommand(DocumentElement element)
        {
            Key = DefaultCommandKeys.AddElement;
            Args = element;
        }

        public void OnLoad()
        {
            // If Args no longer holds a DocumentElement, the cast gives null and handlers receive
            // null.
            Loaded?.Invoke(this,Args as DocumentElement);
        }
    }
}
