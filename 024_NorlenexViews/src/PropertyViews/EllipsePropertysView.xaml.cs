/*
 * Code-behind for a WPF user control; construction calls InitializeComponent, which builds the
 * markup-declared elements.
 */
using System.Windows.Controls;

namespace Norlenex.Views.PropertyViews
{
    /// <summary>
    /// EllipsePropertysView.xaml 的交互逻辑
    /// </summary>
    public partial class EllipsePropertysView : UserControl
    {
        public EllipsePropertysView()
        {
            InitializeComponent();
        }
    }
}
