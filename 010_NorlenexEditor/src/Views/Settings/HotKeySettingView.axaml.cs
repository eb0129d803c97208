using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels;
using norlenex.Editor.Views;

namespace norlenex.Editor.Views.Settings;

public class HotKeySettingView : SimpleWindow
{
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.1.0")]
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true, bool attachDevTools = true)
    {
#pragma warning disable 0169
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
#pragma warning restore 0169
    }

    public HotKeySettingView()
    {
        InitializeComponent();

        SettingsViewModel viewModel = AppViewModel.Instance.Settings;
        DataContext = viewModel;
    }
}
