/*
 * WPF user control code-behind: the constructor loads the XAML-defined content, and a click
 * handler with an empty body is declared for a routed event.
 */
using System.Windows;
using System.Windows.Controls;

namespace Norlenex.Views.PropertyViews
{
    /// <summary>
    /// ImageElementPropertysView.xaml 的交互逻辑
    /// </summary>
    public partial class ImageElementPropertysView : UserControl
    {
        public ImageElementPropertysView()
        {
            InitializeComponent();
        }      

        private void ImagePath_click(object sender, RoutedEventArgs e)
        {
        }
    }
}
