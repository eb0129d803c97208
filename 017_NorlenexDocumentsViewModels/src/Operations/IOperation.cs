/*
 * Operation contract with Do, Undo and Dispose; it does not extend IDisposable.
 */
namespace Norlenex.Documents.ViewModels.Operations
{
    public interface IOperation
    {
        void Undo();

        void Do();
        void Dispose();
    }
}
