/*
 * Code-behind for a property view that only loads its XAML layout in the constructor and sets no
 * data context.
 */
using System.Windows;
using System.Windows.Controls;
using Norlenex.ViewModels;
using Norlenex.Documents.ViewModels.Properties;

namespace Norlenex.Views.PropertyViews
{
    /// <summary>
    /// TerminalPropertysView.xaml 的交互逻辑
    ///用于显示标签模板属性视图
    /// </summary>
    public partial class TerminalPropertysView
    {
        public TerminalPropertysView()
        {
            InitializeComponent();
        }
    }
}
