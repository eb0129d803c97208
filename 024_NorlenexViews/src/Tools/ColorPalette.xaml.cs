using System.Windows;
using System.Windows.Controls;
using Norlenex.Documents.ViewModels;
using WPF.Windows;

namespace Norlenex.Views.Tools
{
    /// <summary>
    /// ColorPalette.xaml 的交互逻辑
    /// </summary>
    public partial class ColorPalette
    {
        /// <summary>
        /// All layout is in XAML, and the grid starts empty.
        /// </summary>
        public ColorPalette()
        {
            InitializeComponent();
        }
    }
}
