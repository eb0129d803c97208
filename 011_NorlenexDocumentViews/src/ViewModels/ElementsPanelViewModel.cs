/*
 * Base view model for elements that hold child elements, keeping child view models in Elements and
 * answering questions about the whole group by asking each child. The constructor builds one child
 * view model per model element through the owning DocumentViewModel and adds it with AddItem,
 * which hooks the child's VisualChanged so any child change is re-raised by the panel. Colours,
 * binding flags, disposal and foreground changes are all spread over or gathered from the
 * children, and First searches nested panels as well.
 */
using System;
using System.Collections.ObjectModel;
using Avalonia.Media;
using Norlenex.Document.Views.Elements;
using System.Linq;
using System.Collections.Generic;
using Norlenex.Documents.Elements;
using Norlenex.Documents.ViewModels;

namespace Norlenex.Document.Views.ViewModels
{
    public abstract class ElementsPanelViewModel : DocumentElementViewModel, IElementsPanelViewModel
    {
        /// <summary>
        /// Children are created in the order of panel.Elements and added through AddItem so their
        /// events are wired from the start.
        /// </summary>
        public ElementsPanelViewModel(IElementsPanel panel, DocumentViewModel parent) : base(panel as DocumentElement, parent!)
        {
            Elements = new ObservableCollection<DocumentElementViewModel>();
            foreach (var item in panel.Elements)
            {
                var vm = parent!.GetViewModel(item);
                AddItem(vm);
            }
        }

        public ObservableCollection<DocumentElementViewModel> Elements { get; protected set; }

        public void AddItem(DocumentElementViewModel item)
        {
            Elements.Add(item);
            // Detaching first leaves a single handler per item if the same item is added again,
            // although the collection still takes the second entry.
            item.VisualChanged -= Item_VisualChanged;
            item.VisualChanged += Item_VisualChanged;
        }

        public void RemoveItem(DocumentElementViewModel item)
        {
            Elements.Remove(item);
            item.VisualChanged -= Item_VisualChanged;
        }

        /// <summary>
        /// A child's visual change becomes this panel's own VisualChanged, so nested panels pass it
        /// up level by level.
        /// </summary>
        private void Item_VisualChanged(object? sender, EventArgs e)
        {
            RaiseVisualChangedEvent();
        }

        public override List<Color> GetColors()
        {
            List<Color> colors = new List<Color>();
            foreach (var item in Elements)
            {
                colors.AddRange(item.GetColors());
            }
            // Distinct drops colours that several children share; children reporting [Red, Blue]
            // and [Blue] yield Red and Blue once each.
            colors = colors.Distinct().ToList();
            return colors;
        }

        public override bool HasExternalDataBinding
        {
            get
            {
                // True as soon as one child reports a binding; an empty panel gives false.
                foreach (var item in Elements)
                {
                    if (item.HasExternalDataBinding)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public override bool HasAutoInscreseDataBinding
        {
            get
            {
                foreach (var item in Elements)
                {
                    if(item.HasAutoInscreseDataBinding)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // Children are disposed after the panel's own base cleanup.
            foreach (var item in Elements)
            {
                item.Dispose();
            }
        }

        public override void SetForeground(SolidColorBrush foreground)
        {
            // Children get the brush before the panel itself.
            foreach (var item in Elements)
            {
                item.SetForeground(foreground);
            }
            base.SetForeground(foreground);
        }
        /// <summary>
        /// Depth-first search in Elements order: a child of type T is returned without looking
        /// inside it, a nested panel is searched fully before the next sibling, and null means no
        /// match at any depth.
        /// </summary>
        public T? First<T>() where T : DocumentElementViewModel
        {
            foreach (var item in Elements)
            {

                if (item is T)
                {
                    return item as T;
                }else if(item is IElementsPanelViewModel)
                {
                    var r = (item as IElementsPanelViewModel).First<T>();
                    if(r != null)
                    {
                        return r;
                    }
                }
            }
            return null;
        }
    }
}
