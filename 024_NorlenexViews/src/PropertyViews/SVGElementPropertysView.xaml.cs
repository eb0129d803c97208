/*
 * Code-behind for a WPF UserControl; constructing it parses the paired XAML markup, and no further
 * code runs here.
 */
#pragma warning restore CS1591

using Norlenex.Documents.ViewModels.Elements.Main;
using System.Windows;
using System.Windows.Controls;

namespace Norlenex.Views.PropertyViews
{
    #pragma warning disable CS1591

    /// <summary>
    /// SVGElementPropertys.xaml 的交互逻辑
    /// </summary>
    public partial class SVGElementPropertysView
        : UserControl
    {
        public SVGElementPropertysView()
        {
            // Creates the visual tree from the XAML and assigns any x:Name fields for this
            // control.
            InitializeComponent();
        }
    }
}
