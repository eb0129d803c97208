/*
 * A Canvas-based overlay that owns one MoveAnchorsAdornerView, gives it the adorned control's
 * DataContext, and sizes and places it over that control. Children are kept in a private list with
 * their own add, remove, count and change-event members, separate from the Canvas's Children.
 * Measure and Arrange take size and bounds from the adorned control, whereas UpdateEraserPosition
 * turns the view into a small square centred on a given point.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Logging;
using Avalonia.Media;
using Avalonia.VisualTree;
using Norlenex.Document.Views;
using Norlenex.Document.Views.ViewModels;

namespace Norlenex.Documents.Views.Edit.Adorners
{
    /// <summary>
    /// Adorner for move a path edit
    /// </summary>
    public class MoveAnchorsAdorner : Canvas
    {
        #region Attached Properties
        private Control _adornedElement;
        
        /// <summary>
        /// Setting a different control only replaces the field; the View keeps the DataContext it
        /// was given at construction.
        /// </summary>
        public Control AdornedElement 
        {
            get => _adornedElement;
            set
            {
                if (_adornedElement != value)
                {
                    _adornedElement = value;
                    UpdateAdornedElement();
                }
            }
        }
        #endregion
        
        #region Private Fields
        /// <summary>
        /// Insertion order here is the index order used by GetVisualChild.
        /// </summary>
        private readonly List<Visual> _visualChildren = new List<Visual>();
        #endregion

        /// <summary>
        /// The field must be set before CreateEraserView, which reads its DataContext. A null
        /// control is accepted and leaves the View without a DataContext.
        /// </summary>
        public MoveAnchorsAdorner(Control adornedElement)
        {
            _adornedElement = adornedElement;
            CreateEraserView();
        }

        public MoveAnchorsAdornerView View { get; private set; }
        
        private void CreateEraserView()
        {
            View = new MoveAnchorsAdornerView();
            if (_adornedElement?.DataContext != null)
            {
                View.DataContext = _adornedElement.DataContext;
            }
            AddVisualChild(View);
        }
        
        private void UpdateAdornedElement()
        {
        }
        
        #region Visual Children Support
        public int VisualChildrenCount => _visualChildren.Count;
        
        /// <summary>
        /// Throws ArgumentOutOfRangeException for an index outside 0..VisualChildrenCount-1.
        /// </summary>
        public Visual GetVisualChild(int index)
        {
            return _visualChildren[index];
        }
        
        /// <summary>
        /// Raises VisualChildrenChanged and requests a redraw on every add, including a duplicate
        /// add.
        /// </summary>
        public void AddVisualChild(Visual visual)
        {
            _visualChildren.Add(visual);
            VisualChildrenChanged?.Invoke(this, EventArgs.Empty);
            InvalidateVisual();
        }
        
        /// <summary>
        /// Raises the event and redraws only when the visual was actually in the list.
        /// </summary>
        public bool RemoveVisualChild(Visual visual)
        {
            bool result = _visualChildren.Remove(visual);
            if (result)
            {
                VisualChildrenChanged?.Invoke(this, EventArgs.Empty);
                InvalidateVisual();
            }
            return result;
        }
        
        public event EventHandler VisualChildrenChanged;
        #endregion

        #region Layout Override
        /// <summary>
        /// Has the same signature as Layoutable.Measure, so it hides that method and runs only when
        /// called through a MoveAnchorsAdorner reference. Children are measured at the adorned
        /// control's DesiredSize, which is also the returned size.
        /// </summary>
        public Size Measure(Size availableSize)
        {
            if (_adornedElement == null)
                return new Size(0, 0);
                
            // Take the adorned element's desired size
            Size adornedSize = _adornedElement.DesiredSize;
            
            // Measure visual children
            foreach (var child in _visualChildren)
            {
                if (child is Control control)
                {
                    control.Measure(adornedSize);
                }
            }
            
            return adornedSize;
        }
        
        /// <summary>
        /// Hides Layoutable.Arrange in the same way, so the layout system's own arrange pass does
        /// not reach it.
        /// </summary>
        public void Arrange(Rect finalRect)
        {
            if (_adornedElement == null)
                return;
                
            // Get the translation matrix from the canvas to the adorned element
            var transform = _adornedElement.TransformToVisual(this);
            // TransformToVisual has no value when the two controls share no common visual
            // ancestor, and in that case nothing is arranged.
            if (!transform.HasValue)
                return;
                
            // Calculate the adorned element's bounds in the canvas coordinate space
            var elementBounds = new Rect(_adornedElement.Bounds.Size);
            // Gives the control's axis-aligned box in this canvas. A 100×50 control offset by
            // (30,40) yields (30,40,100,50); rotated by 90°, it would become 50 wide and 100 high.
            var transformedBounds = elementBounds.TransformToAABB(transform.Value);
            
            // Arrange visual children to match the adorned element's position and size
            foreach (var child in _visualChildren)
            {
                if (child is Control control)
                {
                    control.Arrange(transformedBounds);
                }
            }
        }
        #endregion
        
        #region Eraser Positioning
        /// <summary>
        /// Overrides the arranged size with an eraserSize square and shifts the View so its centre
        /// sits on position: position (100,60) with size 20 translates by (90,50).
        /// </summary>
        public void UpdateEraserPosition(Point position, double eraserSize = 20)
        {
            if (View == null) return;
            
            View.Width = eraserSize;
            View.Height = eraserSize;
            View.RenderTransform = new TranslateTransform(
                position.X - eraserSize / 2,
                position.Y - eraserSize / 2);
        }
        #endregion
    }
}
