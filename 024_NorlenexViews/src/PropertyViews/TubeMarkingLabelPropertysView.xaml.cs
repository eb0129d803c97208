/*
 * Code-behind for a WPF user control; construction loads the XAML-defined elements, which must
 * happen before any named element is accessed.
 */
using System.Windows.Controls;

namespace Norlenex.Views.PropertyViews
{
    /// <summary>
    /// TubeMarkingLabelPropertysView.xaml 的交互逻辑
    /// </summary>
    public partial class TubeMarkingLabelPropertysView : UserControl
    {
        public TubeMarkingLabelPropertysView()
        {
            InitializeComponent();
        }
    }
}
