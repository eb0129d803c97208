/*
 * Contract for types that hand out their TextElementViewModel instances as an enumerable sequence.
 */
using System.Collections.Generic;
using Norlenex.Document.Views.ViewModels;

namespace Norlenex.Documents.ViewModels
{
    public interface ITextElementViewModelCollection
    {
        IEnumerable<TextElementViewModel> GetTextElementViewModels();
    }
}
