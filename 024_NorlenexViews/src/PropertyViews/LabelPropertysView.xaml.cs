/*
 * Builds a WPF user control from its XAML markup in the constructor; no other code-behind logic
 * exists here.
 */
using System.Windows.Controls;

namespace Norlenex.Views.PropertyViews
{
    /// <summary>
    /// LabelPropertysView.xaml 的交互逻辑
    /// </summary>
    public partial class LabelPropertysView : UserControl
    {
        public LabelPropertysView()
        {
            InitializeComponent();
        }
    }
}
