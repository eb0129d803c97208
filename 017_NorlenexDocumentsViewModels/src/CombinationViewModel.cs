/*
 * Groups several document element view models into one combination element and splits a
 * combination back apart. Combine measures the union of the members' rectangles and their highest
 * z-index, removes every member from the owner document, and shifts each member's model so its
 * position is relative to the union's top-left corner. It then adds a new, selected combination
 * view model to the document. Separate reverses the shift: it removes the combination and re-adds
 * each child with the combination's offset added back.
 */
namespace Norlenex.Documents.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using Norlenex.Documents.Elements;

    [DocumentElementViewModelAttribute(typeof(CombinationElement))]
    public class CombinationViewModel : ElementsPanelViewModel
    {
        /// <summary>
        /// Initializes a new instance of the CombinationViewModel class.
        /// </summary>
        public CombinationViewModel(CombinationElement combinationElement, DocumentViewModel parent)
            : base(combinationElement, parent)
        {
        }

        /// <summary>
        /// Returns the same child view model instances, now owned by the document again. Example: a
        /// combination at (100, 50) holding a child at (10, 20) puts that child at (110, 70).
        /// </summary>
        public List<DocumentElementViewModel> Separate()
        {
            // Copied to a list so the loop works on a fixed set while this combination is being
            // removed from the document.
            var items = this.Elements.ToList();

            this.OwnerDocument.RemoveElement(this);

            foreach (var item in items)
            {
                var location = new Point(item.Left, item.Top);
                item.Left = location.X + this.Left;
                item.Top = location.Y + this.Top;
                this.OwnerDocument.AddItem(item);
            }

            return items;
        }

        /// <summary>
        /// Returns null for an empty list; otherwise every element is taken to belong to the first
        /// element's document. Example: rectangles (10,10)-(30,40) and (20,5)-(50,25) give left 10,
        /// top 5, width 40 and height 35. Models whose positions match those rectangles move to
        /// (0,5) and (10,0).
        /// </summary>
        public static CombinationViewModel Combine(List<DocumentElementViewModel> elements)
        {
            if (elements.Count == 0)
            {
                return null;
            }

            DocumentViewModel documentViewModel = elements.First().OwnerDocument;
            CombinationElement combinationElement = new CombinationElement();

            // Extremes start at the opposite limits so the first item always replaces them.
            double left = double.MaxValue;
            double top = double.MaxValue;
            double right = double.MinValue;
            double bottom = double.MinValue;
            int zIndex = int.MinValue;

            foreach (var item in elements)
            {
                var rect = item.ActualRect;
                if (rect.Left < left)
                {
                    left = rect.Left;
                }

                if (rect.Right > right)
                {
                    right = rect.Right;
                }

                if (rect.Top < top)
                {
                    top = rect.Top;
                }

                if (rect.Bottom > bottom)
                {
                    bottom = rect.Bottom;
                }

                if (item.ZIndex > zIndex)
                {
                    zIndex = item.ZIndex;
                }

                documentViewModel.RemoveItem(item);
            }

            // A second pass is needed because every offset depends on the final left and top from
            // the whole first pass; only the models are moved, not the view models.
            foreach (var item in elements)
            {
                var model = item.Model;
                model.Left = model.Left - left;
                model.Top = model.Top - top;
                combinationElement.Elements.Add(model);
            }

            combinationElement.Left = left;
            combinationElement.Top = top;
            combinationElement.Width = right - left;
            combinationElement.Height = bottom - top;
            combinationElement.ZIndex = zIndex;

            // The base constructor builds the child view models from combinationElement.Elements,
            // so the models must be added before this call.
            CombinationViewModel viewModel = new CombinationViewModel(combinationElement, documentViewModel);
            documentViewModel.AddItem(viewModel);

            viewModel.IsSelected = true;

            return viewModel;
        }

        /// <summary>
        /// Rotation follows the owner document's setting, while resizing a combination as a whole
        /// is always turned off.
        /// </summary>
        public override bool IsAnyAngleRotateEnabled
        {
            get
            {
                return this.OwnerDocument.IsAnyAngleRotateEnabled;
            }
        }

        public override bool IsResizable
        {
            get
            {
                return false;
            }
        }
    }
}
