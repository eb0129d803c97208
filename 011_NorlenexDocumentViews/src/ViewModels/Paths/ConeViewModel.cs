/*
 * Links a cone element to the document view model, adding nothing to what PathViewModel provides.
 */
using Norlenex.Document.Views.Elements.Paths;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Document.Views.ViewModels.Paths;

public class ConeViewModel
    : PathViewModel
{
    public ConeViewModel(ConeElement element, DocumentViewModel parent) : base(element, parent) {}
}
