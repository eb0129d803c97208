/*
 * Delegate signature for handlers that receive a sender and a DocumentElement.
 */
using Norlenex.Document.Views;
namespace Norlenex.Documents.ViewModels.Commands
{
    public delegate void NewElementLoadedEventHandler(object sender, DocumentElement element);
}
