/*
 * Base for view models whose element holds child elements. The constructor asks the owner document
 * for a view model for each child element and adds it, and each child's VisualChanged event is
 * relayed as this panel's own. Colors, data-binding flags, foreground and disposal are all taken
 * from or passed on to the children. First searches nested panels depth first.
 */
namespace Norlenex.Documents.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Media;
    using Norlenex.Documents.Elements;

    [DocumentElementViewModel(typeof(IElementsPanel))]
    public abstract class ElementsPanelViewModel : DocumentElementViewModel, IElementsPanelViewModel
    {
        /// <summary>
        /// Child view models, added in the order of the panel's element list.
        /// </summary>
        private ObservableCollection<DocumentElementViewModel> _elements;

        /// <summary>
        /// Initializes a new instance of the ElementsPanelViewModel class.
        /// </summary>
        public ElementsPanelViewModel(IElementsPanel panel, DocumentViewModel parent)
            : base(panel as DocumentElement, parent)
        {
            Elements = new ObservableCollection<DocumentElementViewModel>();
            foreach (var element in panel.Elements)
            {
                var viewModel = parent.GetViewModel(element, null, false);
                this.AddItem(viewModel);
            }
        }

        public ObservableCollection<DocumentElementViewModel> Elements
        {
            get
            {
                return _elements;
            }
            // The two binding flags are computed from this collection, so they are announced again
            // whenever it is replaced.
            protected set
            {
                if (object.Equals(_elements, value))
                {
                    return;
                }

                _elements = value;
                OnPropertyChanged("HasExternalDataBinding");
                OnPropertyChanged("HasAutoInscreseDataBinding");
                OnPropertyChanged("Elements");
            }
        }

        /// <summary>
        /// Unsubscribing before subscribing keeps a single handler per item, so adding the same
        /// item twice does not relay its changes twice.
        /// </summary>
        public void AddItem(DocumentElementViewModel item)
        {
            this.Elements.Add(item);
            item.VisualChanged -= Item_VisualChanged;
            item.VisualChanged += Item_VisualChanged;
        }

        /// <summary>
        /// Detaching the handler stops a removed child from raising this panel's VisualChanged.
        /// </summary>
        public void RemoveItem(DocumentElementViewModel item)
        {
            this.Elements.Remove(item);
            item.VisualChanged -= Item_VisualChanged;
        }

        private void Item_VisualChanged(object sender, EventArgs e)
        {
            RaiseVisualChangedEvent();
        }

        /// <summary>
        /// Concatenates every child's colors, including those of nested panels through their own
        /// overrides, and then drops duplicates.
        /// </summary>
        public override List<System.Windows.Media.Color> GetColors()
        {
            List<Color> colors = new List<Color>();
            foreach (var item in this.Elements)
            {
                colors.AddRange(item.GetColors());
            }

            colors = colors.Distinct().ToList();
            return colors;
        }

        public override bool HasExternalDataBinding
        {
            get
            {
                return this.Elements.Any(i => i.HasExternalDataBinding);
            }
        }

        public override bool HasAutoInscreseDataBinding
        {
            get
            {
                return this.Elements.Any(i => i.HasAutoInscreseDataBinding);
            }
        }

        /// <summary>
        /// The panel's own base disposal runs before its children are disposed.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            foreach (var item in this.Elements)
            {
                item.Dispose();
            }
        }

        /// <summary>
        /// Children receive the brush first, then the panel itself.
        /// </summary>
        public override void SetForeground(SolidColorBrush foreground)
        {
            foreach (var item in this.Elements)
            {
                item.SetForeground(foreground);
            }

            base.SetForeground(foreground);
        }

        /// <summary>
        /// Walks children in collection order and recurses into nested panels, so the first child
        /// that is T or contains one wins. Example: [panel holding a text element, text element]
        /// returns the nested one. A panel that is itself T is returned without searching inside
        /// it; null means no match.
        /// </summary>
        public T First<T>() where T : DocumentElementViewModel
        {
            foreach (var element in this.Elements)
            {
                if (element is T)
                {
                    return (T)element;
                }
                else if (element is IElementsPanelViewModel)
                {
                    var item = ((IElementsPanelViewModel)element).First<T>();
                    if (item != null)
                    {
                        return item;
                    }
                }
            }

            return null;
        }
    }
}
