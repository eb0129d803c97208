/*
 * WPF user control code-behind; the constructor builds the XAML-declared content, and no other
 * behavior is defined here.
 */
using System.Windows.Controls;

namespace Norlenex.Views.PropertyViews
{
    /// <summary>
    /// DateTimeElementPropertysView.xaml 的交互逻辑
    /// </summary>
    public partial class DateTimeElementPropertysView : UserControl
    {
        public DateTimeElementPropertysView()
        {
            InitializeComponent();
        }
    }
}
