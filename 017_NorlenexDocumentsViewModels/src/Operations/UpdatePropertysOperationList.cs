/*
 * Groups several property updates into one operation, so a single Do or Undo applies or reverts
 * the whole group.
 */
using System.Collections.Generic;
using Norlenex.Documents.ViewModels.Commands;

namespace Norlenex.Documents.ViewModels.Operations
{
    public class UpdatePropertysOperationList : List<UpdatePropertysOperation>,IOperation
    {
        #region Implementation of IOperation

        /// <summary>
        /// Applies each operation in list order; an exception in one leaves the later ones
        /// unapplied.
        /// </summary>
        public void Do()
        {
            foreach (var operation in this)
            {
                operation.Do();
            }
        }

        public void Undo()
        {
            // Undo runs the operations in reverse list order, the opposite of Do.
            for (int i = Count - 1; i >= 0; i--)
            {
                this[i].Undo();
            }
        }

        public void Dispose()
        {
        }
        #endregion
    }
}
