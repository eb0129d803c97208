/*
 * WPF user control that only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace Norlenex.Views.Home
{
    /// <summary>
    /// HomeView.xaml 的交互逻辑
    /// </summary>
    public partial class HomeView : UserControl
    {
        public HomeView()
        {
            // Named XAML elements are unavailable before this call.
            InitializeComponent();
        }
    }
}
