/*
 * Code-behind for a WPF UserControl; the constructor delegates to the XAML-generated
 * InitializeComponent and adds nothing else.
 */
#pragma warning restore CS1591

using Norlenex.Documents.Common;
using Norlenex.Documents.ViewModels.Elements.Main;
using System.Windows;
using System.Windows.Controls;
using Norlenex.ViewModels.Elements.Main;

namespace Norlenex.Views.PropertyViews
{
    #pragma warning disable CS1591

    /// <summary>
    /// TablePropertys.xaml 的交互逻辑
    /// </summary>
    public partial class TableElementPropertysView
        :UserControl
    {
        public TableElementPropertysView()
        {
            // Without this call the control would show no content, since its layout is declared in
            // XAML rather than built in code.
            InitializeComponent();
        }

    }
}
