/*
 * Code-behind for a WPF UserControl; its only code is a constructor that loads the paired XAML,
 * with CS1591 missing-doc warnings disabled inside the namespace.
 */
#pragma warning restore CS1591

using Norlenex.Documents.Common;
using Norlenex.Documents.ViewModels.Elements.Main;
using Norlenex.Languages;
using System.Windows;
using System.Windows.Controls;
using Norlenex.ViewModels.Elements.Main;

namespace Norlenex.Views.PropertyViews
{
    #pragma warning disable CS1591

    /// <summary>
    /// TwoDimensionalCodeElementPropertys.xaml 的交互逻辑
    /// </summary>
    public partial class TwoDimensionalCodeElementPropertysView
        : UserControl
    {
        public TwoDimensionalCodeElementPropertysView()
        {
            // InitializeComponent is generated from the XAML at build time, so the XAML's x:Class
            // must keep matching this class name.
            InitializeComponent();
        }

    }
}
