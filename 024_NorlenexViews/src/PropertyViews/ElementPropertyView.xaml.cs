/*
 * Constructs a WPF user control from its markup by calling InitializeComponent; no further logic
 * lives in this code-behind.
 */
using System.Windows.Controls;

namespace Norlenex.Views.PropertyViews
{
    /// <summary>
    /// ElementPropertyView.xaml 的交互逻辑
    /// </summary>
    public partial class ElementPropertyView : UserControl
    {
        public ElementPropertyView()
        {
            InitializeComponent();
        }
    }
}
