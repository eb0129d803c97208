/*
 * Code-behind for a WPF user control that only loads its XAML-defined content when constructed.
 */
using System.Windows.Controls;

namespace Norlenex.Views.PropertyViews
{
    /// <summary>
    /// ShapePathPropertyView.xaml 的交互逻辑
    /// </summary>
    public partial class ShapePathPropertyView : UserControl
    {
        public ShapePathPropertyView()
        {
            InitializeComponent();
        }
    }
}
