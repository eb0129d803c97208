/*
 * Selection view for an element's edit container. It only loads its markup; Target storage and
 * left-press forwarding come from the base class.
 */
using Norlenex.Documents.Elements;
using Norlenex.Documents.ViewModels.Tables;
using Norlenex.Documents.ViewModels;
using System.Windows.Controls;
using System.Windows;

namespace Norlenex.Documents.Views.Edit.AdornerViews
{
    public partial class SelectedDocumentElementView:SelectedDocumentElementViewBase
    {
        public SelectedDocumentElementView(DocumentElementEditContainerBase target):base(target)
        {
            InitializeComponent();
        }


    }
}
