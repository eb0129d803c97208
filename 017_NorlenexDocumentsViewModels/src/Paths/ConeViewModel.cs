/*
 * A path view model for a ConeElement that declares nothing of its own; its constructor hands the
 * element and parent document to PathViewModel.
 */
using System.Windows;
using Utils.Extensions;
using Norlenex.Documents.Tools;
using Norlenex.Documents.ViewModels.EditPointRules;
using Norlenex.Documents.ViewModels.Operations;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Documents.ViewModels.Paths
{
    public class ConeViewModel : PathViewModel
    {
        public ConeViewModel(ConeElement element, DocumentViewModel parent)
            : base(element, parent)
        {
        }
    }
}
