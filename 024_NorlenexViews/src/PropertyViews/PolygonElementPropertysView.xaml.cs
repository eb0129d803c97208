/*
 * Code-behind for a WPF UserControl that adds no logic of its own; constructing it only loads the
 * paired XAML markup.
 */
#pragma warning restore CS1591
using Norlenex.Documents.Common;
using Norlenex.Documents.ViewModels.Elements.Main;
using System.Windows.Controls;

namespace Norlenex.Views.PropertyViews
{
    #pragma warning disable CS1591

    /// <summary>
    /// PolygonElementPropertys.xaml 的交互逻辑
    /// </summary>
    public partial class PolygonElementPropertysView
        : UserControl
    {
        public PolygonElementPropertysView()
        {
            // Builds the element tree declared in the XAML, so it must run before any named child
            // element is used.
            InitializeComponent();
        }
    }
}
