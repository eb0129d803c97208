/*
 * Code-behind for a WPF UserControl whose whole construction is the XAML load; the CS1591
 * missing-doc warning is disabled again inside the namespace.
 */
#pragma warning restore CS1591
using Norlenex.Documents.ViewModels.Elements.Main;
using System.Windows.Controls;

namespace Norlenex.Views.PropertyViews
{
    #pragma warning disable CS1591

    /// <summary>
    /// RFIDPropertys.xaml 的交互逻辑
    /// </summary>
    public partial class RFIDPropertysView
        : UserControl
    {

        public RFIDPropertysView()
        {
            InitializeComponent();
        }
    }
}
