/*
 * A Border subclass whose static constructor sets its default style key to its own type, so WPF
 * looks up a style keyed by ElementLayoutRoot instead of Border.
 */
using System.Windows;
using System.Windows.Controls;


namespace Norlenex.Documents.Views
{
    public class ElementLayoutRoot : Border
    {
        static ElementLayoutRoot()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ElementLayoutRoot),
                new FrameworkPropertyMetadata(typeof(ElementLayoutRoot)));
        }

        public ElementLayoutRoot()
            : base()
        {

        }
    }
}
