/*
 * WPF user control code-behind with no logic of its own; construction just builds the
 * markup-defined visual tree.
 */
using System.Windows.Controls;

namespace Norlenex.Views.PropertyViews
{
    /// <summary>
    /// BarCodeElementPropertysView.xaml 的交互逻辑
    /// </summary>
    public partial class BarCodeElementPropertysView : UserControl
    {
        public BarCodeElementPropertysView()
        {
            InitializeComponent();
        }
    }
}
