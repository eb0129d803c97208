/*
 * Code-behind for a text property view that loads its XAML and adds one bindable flag,
 * IsShowHeaderText, for the markup to use.
 */
using System.Windows;
using System.Windows.Controls;
using Norlenex.Documents.Properties;
using Norlenex.ViewModels.Properties;
using WPF.Utils;

namespace Norlenex.Views.PropertyViews
{
    /// <summary>
    /// TerminalTextPropertyView.xaml 的交互逻辑
    /// </summary>
    public partial class TerminalTextPropertyView
    {
        public bool IsShowHeaderText
        {
            get { return (bool)GetValue(IsShowHeaderTextProperty); }
            set { SetValue(IsShowHeaderTextProperty, value); }
        }
        /// <summary>
        /// Registered with a default of true, so the header shows unless a binding or setter turns
        /// it off.
        /// </summary>
        public static readonly DependencyProperty IsShowHeaderTextProperty =
            DependencyProperty.Register("IsShowHeaderText", typeof(bool), typeof(TerminalTextPropertyView), new FrameworkPropertyMetadata(true));
        public TerminalTextPropertyView()
        {
            InitializeComponent();
        }
    }
}
