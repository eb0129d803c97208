/*
 * Selection view for an element's mirror. It only loads its markup; the base class keeps the
 * mirror view as Target and forwards left presses to it.
 */
using Norlenex.Documents.Elements;
using Norlenex.Documents.ViewModels.Tables;
using Norlenex.Documents.ViewModels;
using System.Windows.Controls;
using System.Windows;

namespace Norlenex.Documents.Views.Edit.AdornerViews
{
    public partial class SelectedDocumentElementMirrorView:SelectedDocumentElementViewBase
    {
        public SelectedDocumentElementMirrorView(ElementMirrorEditView target):base(target)
        {
            InitializeComponent();
        }
    }
}
