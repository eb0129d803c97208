using System.CodeDom.Compiler;
using Avalonia.Controls;
using Norlenex.Document.Views.ViewModels;

namespace norlenex.Editor;

public class DateTimeElementPropertysView : UserControl {
    public DateTimeElementPropertysView() {
        InitializeComponent();
    }

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.1.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true) {
        if (loadXaml) {
            global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
        }
    }
}
