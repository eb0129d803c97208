/*
 * Code-behind for a vertical toolbar bound to the shared application view model. Each menu button
 * opens its popup for images, symbols, tables, shapes, carving or borders, and picking a carving
 * shape closes the carving popup again.
 */
using System.Windows;
using System.Windows.Controls;
using Norlenex.Documents;
using Norlenex.ViewModels;
using Norlenex.Views.Tools;
using Utils;

namespace Norlenex.Views.Menues
{
    /// <summary>
    /// VerticalToolBarView.xaml 的交互逻辑
    /// </summary>
    public partial class VerticalToolBarView : UserControl
    {
        public VerticalToolBarView()
        {
            InitializeComponent();
            // Bindings resolve against the single AppViewModel.Instance, not against any data
            // context inherited from the parent.
            this.DataContext = AppViewModel.Instance;
        }
        private void ImageMenus_Click(object sender, RoutedEventArgs e)
        {
            popImage.IsOpen = true;
        }
        private void SymbolMenus_Click(object sender, RoutedEventArgs e)
        {
            SymbolImage.IsOpen = true;
        }
        private void TableMenus_Click(object sender, RoutedEventArgs e)
        {
            TableCreateView.IsOpen = true;
        }
        private void ShapeMenus_Click(object sender, RoutedEventArgs e)
        {
            ShapesMenu.IsOpen = true;
        }

        private void CarvingButton_Click(object sender, RoutedEventArgs e)
        {
            CarvingPopup.IsOpen = true;
        }

        /// <summary>
        /// This handler only closes the carving popup and does nothing with the chosen shape.
        /// </summary>
        private void CarvingShape_Click(object sender, RoutedEventArgs e)
        {
            CarvingPopup.IsOpen = false;
        }

        private void BorderMenus_Click(object sender, RoutedEventArgs e)
        {
            popBorder.IsOpen = true;
        }
    }
    

}
