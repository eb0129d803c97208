/*
 * Selection view for a line element. It only loads its markup; the base class stores the container
 * and forwards left presses.
 */
using Norlenex.Documents.ViewModels;
using Norlenex.Documents.Elements;
using System.Windows.Controls;
using System.Windows;

namespace Norlenex.Documents.Views.Edit.AdornerViews
{
    public partial class LineEditView:SelectedDocumentElementViewBase
    {
        public LineEditView(DocumentElementEditContainerBase target):base(target)
        {
            InitializeComponent();
        }
    }
}
