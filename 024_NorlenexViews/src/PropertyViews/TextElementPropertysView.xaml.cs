#pragma warning restore CS1591

using Norlenex.Documents.Common;
using Norlenex.Documents.ViewModels.Elements.Main;
using Norlenex.Documents.ViewModels.Shapes.Elements;
using Common;
using Norlenex.ViewModels.Elements.Main;
using System.Windows;
using System.Windows.Controls;
using Norlenex.Languages;

namespace Norlenex.Views.PropertyViews
{
    #pragma warning disable CS1591

    /// <summary>
    /// TextElementPropertys.xaml 的交互逻辑
    /// </summary>
    public partial class TextElementPropertysView
        : UserControl
    {
        public TextElementPropertysView()
        {
            // Creates the visual tree from the XAML and assigns x:Name fields; until it runs, the
            // control has no child content.
            InitializeComponent();
        }

    }
}
