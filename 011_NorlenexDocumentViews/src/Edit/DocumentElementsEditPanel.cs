/*
 * Edit-mode form of DocumentElementsPanel: its overrides give each element view model a
 * DocumentElementEditContainer, each mirror an ElementMirrorEditView, and typed lists to hold
 * them.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Norlenex.Document.Views.ViewModels;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Norlenex.Document.Views.Edit
{
    public class DocumentElementsEditPanel : DocumentElementsPanel
    {
        public DocumentElementsEditPanel() : base()
        {
            // A transparent brush, unlike a null background, lets empty areas of the panel take
            // pointer input.
            this.Background = Brushes.Transparent;
        }

        protected override Control GetItemContainer(DocumentElementViewModel item)
        {
            return new DocumentElementEditContainer() { DataContext = item };
        }
        protected override Control GetItemMirrorContainer(DocumentElementViewModel item)
        {
            return new ElementMirrorEditView() { DataContext = item };
        }

        protected override IList GetItemsList()
        {
            return new List<DocumentElementEditContainer>();
        }

        protected override IList GetItemsMirrorList()
        {
            return new List<ElementMirrorEditView>();
        }

        public override IList GetElementMirrorViews()
        {
            // Returns a new list; any base entry that is not an ElementMirrorEditView makes the
            // cast throw.
            return (base.GetElementMirrorViews().Cast<ElementMirrorEditView>()).ToList();
        }
    }
}
