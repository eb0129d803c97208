/*
 * Base class for the selection views. The constructor that takes an edit container stores it in
 * the Target dependency property and forwards every left press on the view to that container's
 * RaiseMouseDownEvent. The parameterless constructor leaves Target null and hooks nothing, so
 * presses are not forwarded in that case. Target is written with SetCurrentValue, which leaves any
 * binding on it in place.
 */
using System.Windows.Controls;
using Norlenex.Documents.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace Norlenex.Documents.Views.Edit.AdornerViews
{
    public class SelectedDocumentElementViewBase:UserControl
    {
        public SelectedDocumentElementViewBase()
        {
            
        }
        public SelectedDocumentElementViewBase(DocumentElementEditContainerBase target)
        {
            Target = target;
            this.MouseLeftButtonDown += SelectedDocumentElementView_MouseLeftButtonDown;
        }

        private void SelectedDocumentElementView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Target.RaiseMouseDownEvent(sender,e);
        }


        public DocumentElementEditContainerBase Target
        {
            get
            {
                return (DocumentElementEditContainerBase)GetValue(TargetProperty);
            }
            set
            {
                SetCurrentValue(TargetProperty, value);
            }
        }

        /// <summary>
        /// This DependencyProperty will specify the edit container this view belongs to
        /// </summary>
        public static DependencyProperty TargetProperty =
            DependencyProperty.Register("Target", typeof(DocumentElementEditContainerBase), typeof(SelectedDocumentElementViewBase));
    }
}
