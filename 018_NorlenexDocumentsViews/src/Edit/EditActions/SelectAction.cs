/*
 * Selection mode for the document editor. While it is active, presses on element containers, their
 * mirrors and their adorners select them: Ctrl toggles one item, and a plain press on an
 * unselected item makes it the only selection. A plain press on empty canvas clears the selection
 * and captures the mouse. Once the pointer has moved at least 5 units, a rubber-band adorner
 * appears, and every change to it reselects the items it touches. Start and OnStart remove each
 * handler before adding it, so repeated starts do not stack handlers, and Exit and OnExit detach
 * them.
 */
using System.Collections.Generic;
using Norlenex.Documents.ViewModels;
using System.Windows.Input;
using Norlenex.Documents.Views.Edit.Adorners;
using Norlenex.Documents.Views.Edit.AdornerViews;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Norlenex.Documents.Utils;
using Norlenex.Documents.Views.Edit.ViewModels;
using Norlenex.Documents.Elements;
using Norlenex.Documents.Views.Tables;
using Norlenex.Documents.RepeatableOperations;
using Norlenex.Documents.ViewModels.Tables;

namespace Norlenex.Documents.Views.Edit.EditActions
{
    public class SelectAction:EditAction
    {
        /// <summary>
        /// The field is static, so every SelectAction shares it. It holds the press point in
        /// ItemsPanel coordinates, the same space that the moves and the rubber band use.
        /// </summary>
        private static Point _mouseDownPoint;
        public SelectAction(DocumentEditor documentEditor)
            : base(documentEditor)
        {
            IsExitByRightClick = false;
        }
        /// <summary>
        /// This is the drag distance, in ItemsPanel units, before the rubber band appears, so a
        /// plain click on empty space only clears the selection.
        /// </summary>
        static readonly double MinStartRectSelectLength = 5;
        private RectSelectionAdorner _rectSelectionAdorner;
        public override void Start()
        {
            base.Start();
            Editor.LayoutCanvas.MouseLeftButtonDown -= DocumentElementsEditPanel_MouseLeftButtonDown;
            Editor.LayoutCanvas.MouseLeftButtonDown += DocumentElementsEditPanel_MouseLeftButtonDown;
        }
        /// <summary>
        /// Ordinary containers and mirror views get the same handlers. Either list may be null, in
        /// which case it is skipped.
        /// </summary>
        protected override void OnStart(List<DocumentElementEditContainer> items, List<ElementMirrorEditView> mirrorItems)
        {
            List<DocumentElementEditContainerBase> allItems = new List<DocumentElementEditContainerBase>();
            if (items!=null)
            {
                allItems.AddRange(items);
            }
            if (mirrorItems!=null)
            {
                allItems.AddRange(mirrorItems);
            }
            foreach (var item in allItems)
            {
                item.MouseLeftButtonDown -= ItemContainer_MouseLeftButtonDown;
                item.MouseLeftButtonDown += ItemContainer_MouseLeftButtonDown;
                item.MouseRightButtonDown -= Item_MouseRightButtonDown;
                item.MouseRightButtonDown += Item_MouseRightButtonDown;
                item.AdornerMouseLeftButtonDown -= ItemContainer_MouseLeftButtonDown;
                item.AdornerMouseLeftButtonDown += ItemContainer_MouseLeftButtonDown;
                item.IsSelectMode = true;
            }
            base.OnStart(items,mirrorItems);
        }

        private void Item_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A right press goes through the same selection rules as a left press, including the
            // Ctrl toggle.
            ItemContainer_MouseLeftButtonDown(sender, e);
        }
        /// <summary>
        /// Undoes OnStart for the given lists: the three handlers are removed and IsSelectMode is
        /// cleared.
        /// </summary>
        protected override void OnExit(List<DocumentElementEditContainer> items, List<ElementMirrorEditView> mirrorItems)
        {
            List<DocumentElementEditContainerBase> allItems = new List<DocumentElementEditContainerBase>();
            if (items!=null)
            {
                allItems.AddRange(items);
            }
            if (mirrorItems!=null)
            {
                allItems.AddRange(mirrorItems);
            }
            foreach (var item in allItems)
            {
                item.MouseLeftButtonDown -= ItemContainer_MouseLeftButtonDown;
                item.MouseRightButtonDown -= Item_MouseRightButtonDown;
                item.AdornerMouseLeftButtonDown -= ItemContainer_MouseLeftButtonDown;
                item.IsSelectMode = false;
            }
            base.OnExit(items, mirrorItems);
        }
        public override void Exit()
        {
            // The move and up handlers are removed as well, since Exit can come while a drag is
            // under way.
            Editor.LayoutCanvas.MouseLeftButtonDown -= DocumentElementsEditPanel_MouseLeftButtonDown;
            Editor.LayoutCanvas.MouseMove -= DocumentElementsEditPanel_MouseMove;
            Editor.LayoutCanvas.MouseLeftButtonUp -= DocumentElementsEditPanel_MouseLeftButtonUp;
            base.Exit();
        }
        void ItemContainer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Presses that start inside a table cell are ignored here and leave the selection
            // unchanged.
            if (e.OriginalSource!=null)
            {
                var fe = e.OriginalSource as FrameworkElement;
                if (fe != null && fe.DataContext is TableCellViewModel)
                {
                    return;
                }
            }

            // sender is the container or mirror whose handler fired; the adorner press is hooked
            // to this same method.
            var editContainer = sender as DocumentElementEditContainerBase;
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                editContainer.IsSelected = !editContainer.IsSelected;
            }
            else
            {
                // Pressing an already selected item keeps the whole current selection intact.
                if (editContainer.IsSelected)
                {
                    //do nothing
                }
                else
                {
                    foreach (var item in this.GetItemViews())
                    {
                        // Matching by DataContext rather than by view selects every listed view
                        // that shows the same element and deselects all others.
                        item.IsSelected = (item.DataContext == editContainer.DataContext);
                    }
                }
            }
        }
        private void DocumentElementsEditPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only presses that land directly on the bare canvas, the items panel or the edit grid
            // can start a rubber band.
            if (e.OriginalSource == Editor.LayoutCanvas || e.OriginalSource==Editor.ItemsPanel || e.OriginalSource==Editor.EditGrid)
            {
                // With Ctrl held nothing happens, so an existing selection survives a Ctrl press
                // on empty space.
                if ((Keyboard.Modifiers&ModifierKeys.Control)==0)
                {
                    foreach (var item in GetItemViews())
                    {
                        item.IsSelected = false;
                    }
                    // Capture keeps move and up events coming to the canvas while the pointer is
                    // dragged outside it.
                    e.MouseDevice.Capture(Editor.LayoutCanvas);
                    Editor.LayoutCanvas.MouseMove -= DocumentElementsEditPanel_MouseMove;
                    Editor.LayoutCanvas.MouseMove += DocumentElementsEditPanel_MouseMove;
                    Editor.LayoutCanvas.MouseLeftButtonUp -= DocumentElementsEditPanel_MouseLeftButtonUp;
                    Editor.LayoutCanvas.MouseLeftButtonUp += DocumentElementsEditPanel_MouseLeftButtonUp;
                    _mouseDownPoint = e.GetPosition(Editor.ItemsPanel);
                }
            }
        }
        private void DocumentElementsEditPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnMouseUp();
        }
        void OnMouseUp()
        {
            // Ends the drag. It releases capture, stops tracking moves and removes the band, and
            // the selection the band produced stays. The up handler stays attached; the next
            // empty-space press removes and re-adds it, so it is never doubled.
            Editor.LayoutCanvas.ReleaseMouseCapture();
            Editor.LayoutCanvas.MouseMove -= DocumentElementsEditPanel_MouseMove;
            if (_rectSelectionAdorner!=null)
            {
                // Unsubscribing first stops further changes on the discarded view from touching
                // the selection.
                _rectSelectionAdorner.SelectionView.SelectedRectChanged -= SelectionView_SelectedRectChanged;
                AdornerLayer adornerLayer = GetAdornerLayer();
                if (adornerLayer != null)
                {
                    adornerLayer.Remove(_rectSelectionAdorner);
                }
                _rectSelectionAdorner = null;
            }
        }
       
        void DocumentElementsEditPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.MouseDevice.LeftButton == MouseButtonState.Pressed)
            {
                Point mousePoint = e.GetPosition(Editor.ItemsPanel);
                if (_rectSelectionAdorner == null)
                {
                    // For example, a press at (100,100) followed by a move to (103,104) gives
                    // length 5, which is enough to create the band, while (102,102) gives about
                    // 2.8 and is ignored.
                    var lenth = (mousePoint - _mouseDownPoint).Length;
                    if (lenth >= MinStartRectSelectLength)
                    {
                       
                        AdornerLayer adornerLayer = GetAdornerLayer();

                        // If no adorner layer is found, nothing is created and each later move
                        // tries again.
                        if (adornerLayer != null)
                        {
                            _rectSelectionAdorner = new RectSelectionAdorner(Editor.ItemsPanel, _mouseDownPoint, mousePoint);
                            _rectSelectionAdorner.SelectionView.SelectedRectChanged += SelectionView_SelectedRectChanged;
                            adornerLayer.Add(_rectSelectionAdorner);
                        }
                    }
                }
                else
                {
                    _rectSelectionAdorner.SelectionView.UpdateSelectedRect(mousePoint);
                }
            }
            else
            {
                // A move with the button up counts as the release, ending the drag even when the
                // up event was not received.
                OnMouseUp();
            }
        }

        void SelectionView_SelectedRectChanged(object sender, Rect newRect)
        {
            // Every item is reassigned on each change, so items drop out of the selection when the
            // band shrinks away from them. Items whose DataContext is not a
            // DocumentElementViewModel keep their current state.
            foreach (var item in GetItemViews())
            {
                DocumentElementViewModel viewModel = item.DataContext as DocumentElementViewModel;
                if (viewModel != null)
                {
                    Rect currentRect = viewModel.ActualRect;
                    // IntersectsWith counts partial overlap and touching edges, so an item need
                    // not lie fully inside the band. A mirror rectangle is checked only when the
                    // element has one.
                    bool isIntesrct = currentRect.IntersectsWith(newRect);
                    if (!isIntesrct)
                    {
                        if (viewModel.HasElementMirror)
                        {
                            isIntesrct = viewModel.ElementMirrorRect.IntersectsWith(newRect);
                        }
                    }
                    item.IsSelected = isIntesrct;
                }
            }
        }
    }
}
