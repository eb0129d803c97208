/*
 * Shapes menu panel that loads its XAML and closes itself from Button_Click whenever one of its
 * buttons is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using Utils;
using Norlenex.ViewModels;
using Norlenex.Documents.ViewModels;
using Norlenex.Documents;

namespace Norlenex.Views.Tools
{
    /// <summary>
    /// ShapesMenu.xaml 的交互逻辑
    /// </summary>
    public partial class ShapesMenu
    {
        public ShapesMenu()
        {
            InitializeComponent();
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            base.IsOpen = false;
        }
    }
}
