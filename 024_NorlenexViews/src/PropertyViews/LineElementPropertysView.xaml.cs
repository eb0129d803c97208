/*
 * WPF user control code-behind; its constructor calls InitializeComponent to create the
 * markup-declared content, with nothing else added.
 */
using System.Windows.Controls;

namespace Norlenex.Views.PropertyViews
{
    /// <summary>
    /// LineElementPropertysView.xaml 的交互逻辑
    /// </summary>
    public partial class LineElementPropertysView : UserControl
    {
        public LineElementPropertysView()
        {
            InitializeComponent();
        }
    }
}
