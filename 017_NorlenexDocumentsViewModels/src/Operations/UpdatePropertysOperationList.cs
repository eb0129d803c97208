using System.Collections.Generic;
using Norlenex.Documents.ViewModels.Commands;

namespace Norlenex.Documents.ViewModels.Operations
{
    /// <summary>
    /// Groups several property updates so they are done and undone as one step.
    /// </summary>
    public class UpdatePropertysOperationList : List<UpdatePropertysOperation>,IOperation
    {
        #region Implementation of IOperation

        public void Do()
        {
            foreach (var operation in this)
            {
                operation.Do();
            }
        }

        public void Undo()
        {
            // Undo runs the operations in list order, the same order as Do.
            foreach (var operation in this)
            {
                operation.Undo();
            }
        }

        public void Dispose()
        {
        }
        #endregion
    }
}
