/*
 * WPF user control whose code-behind constructor just calls InitializeComponent to build the
 * markup-declared visual tree.
 */
using System.Windows.Controls;

namespace Norlenex.Views.PropertyViews
{
    /// <summary>
    /// StarPropertysView.xaml 的交互逻辑
    /// </summary>
    public partial class StarPropertysView : UserControl
    {
        public StarPropertysView()
        {
            InitializeComponent();
        }
    }
}
