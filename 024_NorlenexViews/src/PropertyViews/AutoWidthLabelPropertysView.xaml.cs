/*
 * Code-behind for a WPF user control; its constructor only loads the control's XAML-defined
 * content through InitializeComponent.
 */
using System.Windows.Controls;

namespace Norlenex.Views.PropertyViews
{
    /// <summary>
    /// AutoWidthLabelPropertysView.xaml 的交互逻辑
    /// </summary>
    public partial class AutoWidthLabelPropertysView : UserControl
    {
        public AutoWidthLabelPropertysView()
        {
            InitializeComponent();
        }
    }
}
