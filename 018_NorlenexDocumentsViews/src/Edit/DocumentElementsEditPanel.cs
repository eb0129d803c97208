/*
 * Supplies the edit-mode element panel. The base panel's item and mirror hooks are overridden so
 * each view-model item gets a DocumentElementEditContainer and an ElementMirrorEditView, and the
 * list factories create lists typed to those views.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Norlenex.Documents.ViewModels;

namespace Norlenex.Documents.Views.Edit
{
    /// <summary>
    /// 正式编辑时的元素面板
    /// </summary>
    public class DocumentElementsEditPanel : DocumentElementsPanel
    {
        public DocumentElementsEditPanel()
        {
            // A transparent brush, unlike a null one, makes the panel's empty area hit-testable in
            // WPF, so it receives mouse input between elements.
            Background = Brushes.Transparent;
        }

        protected override FrameworkElement GetItemContainer(DocumentElementViewModel item)
        {
            return new DocumentElementEditContainer { DataContext = item };
        }

        protected override FrameworkElement GetItemMirrorContainer(DocumentElementViewModel item)
        {
            return new ElementMirrorEditView { DataContext = item };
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
            return base.GetElementMirrorViews().Cast<ElementMirrorEditView>().ToList();
        }
    }
}
