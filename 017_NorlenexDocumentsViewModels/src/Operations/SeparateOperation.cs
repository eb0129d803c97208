/*
 * An undoable ungrouping step that holds the elements to regroup on Undo. Do separates the stored
 * combination and returns early while none is stored. Undo combines the elements again and keeps
 * the resulting combination, so a later Do can separate it.
 */
using System.Collections.Generic;

namespace Norlenex.Documents.ViewModels.Operations
{
    public class SeparateOperation : IOperation
    {
        #region Constructor

        public SeparateOperation(List<DocumentElementViewModel> elements)
        {
            Elements = elements;
        }


        #endregion

        #region Properties

        public CombinationViewModel CombinationViewModel { get;  protected set; }

        public List<DocumentElementViewModel> Elements { get; protected set; }

        #endregion

        #region IOperation Members

        public void Dispose()
        {
        }

        public void Do()
        {
            if (CombinationViewModel == null)
            {
                return;
            }
            CombinationViewModel.Separate();
        }

        public void Undo()
        {
            CombinationViewModel = CombinationViewModel.Combine(Elements);
        }

        #endregion
    }

}
