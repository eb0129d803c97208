/*
 * WPF user control code-behind with no logic beyond the constructor's InitializeComponent call
 * that builds its markup content.
 */
using System.Windows.Controls;

namespace Norlenex.Views.PropertyViews
{
    /// <summary>
    /// UsbNet980SLabelPropertysView.xaml 的交互逻辑
    /// </summary>
    public partial class UsbNet980SLabelPropertysView : UserControl
    {
        public UsbNet980SLabelPropertysView()
        {
            InitializeComponent();
        }
    }
}
