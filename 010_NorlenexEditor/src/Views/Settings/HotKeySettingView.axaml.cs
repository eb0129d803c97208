using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels;
using norlenex.Editor.Views;

namespace norlenex.Editor.Views.Settings;

public partial class HotKeySettingView : SimpleWindow
{

    public HotKeySettingView()
    {
        InitializeComponent();

        SettingsViewModel viewModel = AppViewModel.Instance.Settings;
        DataContext = viewModel;
    }
}
