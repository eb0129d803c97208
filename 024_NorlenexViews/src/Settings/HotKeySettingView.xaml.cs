using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using Norlenex.Themes;
using Norlenex.Languages;
using Norlenex.ViewModels;
using WPF.Windows;

namespace Norlenex.Views.Settings
{
    /// <summary>
    /// HotKeySettingView.xaml 的交互逻辑
    /// </summary>
    public partial class HotKeySettingView
    {
        /// <summary>
        /// Binds to the shared Settings view model, read once when the window is constructed.
        /// </summary>
        public HotKeySettingView()
        {
            InitializeComponent();
            SettingsViewModel _settingsViewModel = AppViewModel.Instance.Settings;
            this.DataContext = _settingsViewModel;
        }
    }
}
