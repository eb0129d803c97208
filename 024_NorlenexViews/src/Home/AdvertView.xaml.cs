/*
 * Code-behind for an advert user control; it only loads its XAML layout and adds no behavior.
 */
using HandyControl.Tools.Extension;
using System.Windows;
using System.Windows.Controls;

namespace Norlenex.Views.Home
{
    /// <summary>
    /// AdvertView.xaml 的交互逻辑
    /// </summary>
    public partial class AdvertView : UserControl
    {
        public AdvertView()
        {
            InitializeComponent();

        }
    }
}
