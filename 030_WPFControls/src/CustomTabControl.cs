/*
 * A TabControl subclass whose only override just calls the base implementation, so it behaves like
 * TabControl.
 */
using System.Windows;
using System.Windows.Controls;

namespace WPF.Controls
{
    public class CustomTabControl : TabControl
    {

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

        }
    }
}
