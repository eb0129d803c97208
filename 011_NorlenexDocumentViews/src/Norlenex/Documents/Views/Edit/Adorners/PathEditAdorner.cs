/*
 * A Canvas-based overlay hosting one PathEditView, whose PathData follows the DataContext's
 * PathGeometry property through a one-way binding. The view shares the adorned control's
 * DataContext and is kept in a private child list with add, remove, count and change-event
 * members, separate from the Canvas's Children. Measure and Arrange size and place it over the
 * adorned control, and UpdateEraserPosition resizes it to a square centred on a point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.LogicalTree;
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
    public class PathEditAdorner : Canvas
    {
        #region Attached Properties
        private Control _adornedElement;
        
        /// <summary>
        /// Changing the control only swaps the field; the View keeps its earlier DataContext and
        /// binding.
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
        /// Insertion order is the index order for GetVisualChild.
        /// </summary>
        private readonly List<Visual> _visualChildren = new List<Visual>();
        #endregion

        /// <summary>
        /// element must not be null, because its DataContext is read before any null check.
        /// </summary>
        public PathEditAdorner(Control element)
        {
            View = new PathEditView();
            View.DataContext = element.DataContext;
            // The binding names no source, so it resolves against the View's DataContext and
            // follows it if that changes later.
            View.Bind(PathEditView.PathDataProperty, new Avalonia.Data.Binding("PathGeometry") { Mode = Avalonia.Data.BindingMode.OneWay });
            _adornedElement = element;
            CreatePathEditView();
        }

        public PathEditView View { get; private set; }
        
        private void CreatePathEditView()
        {
            // When non-null, this assigns the same DataContext the constructor already set.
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
        /// Every add, duplicates included, raises VisualChildrenChanged and requests a redraw.
        /// </summary>
        public void AddVisualChild(Visual visual)
        {
            _visualChildren.Add(visual);
            VisualChildrenChanged?.Invoke(this, EventArgs.Empty);
            InvalidateVisual();
        }
        
        /// <summary>
        /// The event fires only when the visual was present and removed.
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
        /// Hides Layoutable.Measure because the signature is the same, so only calls made through a
        /// PathEditAdorner reference reach it. Children get the adorned control's DesiredSize,
        /// which is also returned, or zero when there is no control.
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
        /// Hides Layoutable.Arrange in the same way.
        /// </summary>
        public void Arrange(Rect finalRect)
        {
            if (_adornedElement == null)
                return;
                
            // Get the translation matrix from the canvas to the adorned element
            var transform = _adornedElement.TransformToVisual(this);
            // There is no transform when the controls share no visual ancestor, and then no child
            // is arranged.
            if (!transform.HasValue)
                return;
                
            // Calculate the adorned element's bounds in the canvas coordinate space
            var elementBounds = new Rect(_adornedElement.Bounds.Size);
            // Axis-aligned box of the control in this canvas's coordinates; a 40×40 control at
            // offset (10,20) yields (10,20,40,40).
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
        /// Forces the View to an eraserSize square centred on position: (50,50) with size 20
        /// translates it by (40,40).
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
