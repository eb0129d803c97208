/*
 * Code-behind for RegionBox, which only loads its XAML-defined content.
 */
using WPF.Controls;

namespace Norlenex.Views.Users
{
    /// <summary>
    /// RegionBox.xaml 的交互逻辑
    /// </summary>
    public partial class RegionBox : CustomUserControl
    {
        public RegionBox()
        {
            InitializeComponent();
        }
    }
}
