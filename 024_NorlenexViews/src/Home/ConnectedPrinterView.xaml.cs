/*
 * WPF user control whose content comes only from its XAML markup.
 */
using System.Windows.Controls;

namespace Norlenex.Views.Home
{
    /// <summary>
    /// ConnectedPrinterView.xaml 的交互逻辑
    /// </summary>
    public partial class ConnectedPrinterView : UserControl
    {
        public ConnectedPrinterView()
        {
            // Loads that markup; named XAML elements are null until this call returns.
            InitializeComponent();
        }
    }
}
