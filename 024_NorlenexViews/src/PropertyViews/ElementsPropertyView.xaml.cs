/*
 * WPF user control code-behind whose only work is loading its XAML-defined content during
 * construction.
 */
using System.Windows.Controls;

namespace Norlenex.Views.PropertyViews
{
    /// <summary>
    /// ElementsPropertyView.xaml 的交互逻辑
    /// </summary>
    public partial class ElementsPropertyView : UserControl
    {
        public ElementsPropertyView()
        {
            InitializeComponent();
        }
    }
}
