/*
 * Holds a target edit container and provides an overridable step that shifts an element on its
 * parent Canvas by a drag delta.
 */
using System.Windows.Controls.Primitives;
using System.Windows;
using Utils;
using System.Windows.Controls;

namespace Norlenex.Documents.Views.Edit
{
    public class MoveThumb:Control
    { 
        /// <summary>
        /// The change callback has no body, so assigning Target has no side effect here.
        /// </summary>
        public static DependencyProperty TargetProperty = DependencyProperty.Register("Target", typeof(DocumentElementEditContainerBase), typeof(MoveThumb), new PropertyMetadata(null, OnTargetChanged));
        public static void OnTargetChanged(object sender, DependencyPropertyChangedEventArgs args)
        {

        }

        public DocumentElementEditContainerBase Target
        {
            get { return (DocumentElementEditContainerBase)GetValue(TargetProperty); }
            set { SetCurrentValue(TargetProperty, value); }
        }

        /// <summary>
        /// Unset Canvas.Left and Canvas.Top read as NaN and are treated as 0: an element with no
        /// Left, moved by deltaX 5, ends at Left 5.
        /// </summary>
        protected virtual void UpdatePosition(FrameworkElement view, double deltaX,double deltaY)
        {
            double left = Canvas.GetLeft(view);
            double top = Canvas.GetTop(view);
            if (double.IsNaN(left)) left = 0;
            if (double.IsNaN(top)) top = 0;

            Canvas.SetLeft(view, left + deltaX);
            Canvas.SetTop(view, top + deltaY);
        }

    }
}
