/*
 * Undoable step that splits a combination back into its elements. Do separates the combination
 * held in CombinationViewModel and returns at once while that is null. Undo regroups Elements with
 * CombinationViewModel.Combine and keeps the result, so a later Do separates that new group.
 */
using Norlenex.Document.Views.ViewModels;
using Norlenex.Documents.ViewModels.Operations;
using System.Collections.Generic;
namespace Norlenex.Document.Views.Operations;
public class SeparateOperation : IOperation {

    public SeparateOperation(List<DocumentElementViewModel> elements)
    {
        Elements = elements;
    }

    public CombinationViewModel? CombinationViewModel { get; protected set; }
    public List<DocumentElementViewModel> Elements { get; protected set; }

    public void Dispose()
    {
    }

    public void Do() {
        if (CombinationViewModel == null) return;
        CombinationViewModel.Separate();
    }


    public void Undo() {
        this.CombinationViewModel = CombinationViewModel.Combine(Elements);
    }
}
