/*
 * A templated grip that forwards pointer presses and moves to its Target when that target is a
 * DocumentElementEditContainer, and that container carries out the drag. Releasing the pointer
 * clears its capture. UpdatePosition is a helper that shifts a control's Canvas Left and Top by a
 * delta.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;

namespace Norlenex.Document.Views.Edit
{

    /// <summary>
    /// 控件移动抓手
    /// </summary>
    public class MoveThumb : global::Avalonia.Controls.Primitives.TemplatedControl
    {
        /// <summary>
        /// Typed as the base container, but the handlers act only when the target is the
        /// DocumentElementEditContainer subtype. Any other target ignores input.
        /// </summary>
        public static global::Avalonia.StyledProperty<DocumentElementEditContainerBase> TargetProperty = global::Avalonia.AvaloniaProperty.Register<MoveThumb, DocumentElementEditContainerBase>("Target",defaultBindingMode:Avalonia.Data.BindingMode.OneWay);

        public MoveThumb()
        {
            PointerPressed += SelectedDocumentElementView_PointerPressed;
            PointerMoved += Element_MouseMove;
            PointerReleased += SelectedDocumentElementView_PointerReleased;
        }

        private void SelectedDocumentElementView_PointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            // Clears any capture held by the pointer so later moves are no longer routed to a
            // captured element.
            e.Pointer.Capture(null);
        }

        private void SelectedDocumentElementView_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            if (this.Target is DocumentElementEditContainer container)
            {
                // The press event args are passed on so the container can begin the drag from
                // them.
                container.OnDragMoveStart(e);
            }
        }

        private void Element_MouseMove(object? sender, PointerEventArgs e)
        {
            if (this.Target is DocumentElementEditContainer container)
            {
                // Every pointer move is forwarded, whether or not a button is pressed. This class
                // keeps no drag state of its own.
                container.MoveThumb(e);
            }
        }

        public DocumentElementEditContainerBase? Target
        {
            get { return GetValue(TargetProperty); }
            // SetCurrentValue leaves any binding on Target in place.
            set { SetCurrentValue(TargetProperty, value); }
        }

        /// <summary>
        /// Moves the view by the delta from its current Canvas Left and Top. Unset values read as
        /// NaN and are taken as 0.
        /// </summary>
        protected virtual void UpdatePosition(Avalonia.Controls.Control? view, double deltaX, double deltaY)
        {
            var left = Canvas.GetLeft(view);
            var top = Canvas.GetTop(view);
            if (double.IsNaN(left)) left = 0;
            if (double.IsNaN(top)) top = 0;

            // For example, with Left unset and deltaX 5, Left becomes 5.
            Canvas.SetLeft(view, left + deltaX);
            Canvas.SetTop(view, top + deltaY);
        }

    }
}
