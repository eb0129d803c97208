/*
 * Code-behind for VerifyCodeBox. It loads its XAML-defined content and adds no behavior of its
 * own.
 */
using System.Windows;
using WPF.Controls;

namespace Norlenex.Views.Users
{
    /// <summary>
    /// VerifyCodeBox.xaml 的交互逻辑
    /// </summary>
    public partial class VerifyCodeBox : CustomUserControl
    {
        static VerifyCodeBox()
        {
        }
        public VerifyCodeBox()
        {
            InitializeComponent();
        }
    }
}
