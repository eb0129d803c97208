using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;

namespace Norlenex.Document.Views.Edit.Adorners
{
    /// <summary>
    /// Base for overlays drawn over one edit container; left presses on the overlay are forwarded
    /// to that container (Avalonia port of 018's WPF view base).
    /// </summary>
    public class SelectedDocumentElementViewBase : UserControl
    {
        public static readonly StyledProperty<DocumentElementEditContainerBase> TargetProperty =
            AvaloniaProperty.Register<SelectedDocumentElementViewBase, DocumentElementEditContainerBase>(nameof(Target));

        /// <summary>
        /// Parameterless form leaves Target unset and adds no pointer forwarding.
        /// </summary>
        public SelectedDocumentElementViewBase()
        {
        }

        public SelectedDocumentElementViewBase(DocumentElementEditContainerBase target)
        {
            Target = target;
            this.PointerPressed += SelectedDocumentElementView_PointerPressed;
        }

        private void SelectedDocumentElementView_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                Target.RaiseMouseDownEvent(sender, e);
            }
        }

        public DocumentElementEditContainerBase Target
        {
            get => GetValue(TargetProperty);
            set => SetCurrentValue(TargetProperty, value);
        }
    }
}
