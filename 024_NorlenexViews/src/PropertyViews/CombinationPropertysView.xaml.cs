/*
 * Constructs a WPF user control from its XAML markup; InitializeComponent must run before any
 * named element is used.
 */
using System.Windows.Controls;

namespace Norlenex.Views.PropertyViews
{
    /// <summary>
    /// CombinationPropertysView.xaml 的交互逻辑
    /// </summary>
    public partial class CombinationPropertysView : UserControl
    {
        public CombinationPropertysView()
        {
            InitializeComponent();
        }
    }
}
