/*
 * Code-behind for a WPF user control whose constructor only calls InitializeComponent to build its
 * markup-defined content.
 */
using System.Windows.Controls;

namespace Norlenex.Views.PropertyViews
{
    /// <summary>
    /// CommonLabelPropertysView.xaml 的交互逻辑
    /// </summary>
    public partial class CommonLabelPropertysView : UserControl
    {
        public CommonLabelPropertysView()
        {
            InitializeComponent();
        }
    }
}
