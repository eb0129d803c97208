/*
 * Undoable operation that combines a fixed set of elements. The element list is copied from the
 * combination view model at construction. Do combines those elements and keeps the view model that
 * Combine returns, and Undo calls Separate on whichever view model is stored at that time, so Do
 * must run before Undo separates the combined result.
 */
using System.Collections.Generic;
using System.Linq;
using Norlenex.Document.Views.ViewModels;
using Norlenex.Documents.ViewModels.Operations;

namespace Norlenex.Document.Views.Operations
{
    public class CombineOperation(CombinationViewModel combinationViewModel) : IOperation
    {
        public CombinationViewModel CombinationViewModel { get; protected set; } = combinationViewModel;

        /// <summary>
        /// ToList takes a snapshot, so later changes to the view model's Elements collection do not
        /// change what Do combines.
        /// </summary>
        public List<DocumentElementViewModel> Elements { get; protected set; } = combinationViewModel.Elements.ToList();


        public void Dispose()
        {

        }

        public void Do()
        {
            CombinationViewModel = CombinationViewModel.Combine(Elements);
        }

        public void Undo()
        {
            CombinationViewModel.Separate();
        }
    }
}
