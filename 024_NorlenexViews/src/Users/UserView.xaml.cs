/*
 * Code-behind for UserView that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace Norlenex.Views.Users
{
    /// <summary>
    /// UserView.xaml 的交互逻辑
    /// </summary>
    public partial class UserView : UserControl
    {
        public UserView()
        {
            InitializeComponent();
        }
    }
}
