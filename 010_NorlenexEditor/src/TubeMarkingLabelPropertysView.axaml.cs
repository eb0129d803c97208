using Avalonia.Markup.Xaml;
using Avalonia.Controls;
using System.CodeDom.Compiler;

namespace norlenex.Editor;

public partial class TubeMarkingLabelPropertysView : UserControl
{
    public TubeMarkingLabelPropertysView()
    {
        InitializeComponent();
    }

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.1.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml) {
            global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
        }

        global::Avalonia.Controls.INameScope scope = global::Avalonia.Controls.NameScopeExtensions.FindNameScope((global::Avalonia.LogicalTree.ILogical)this);
        DocumentDirectionSettingPanel = (object)scope != null ? global::Avalonia.Controls.NameScopeExtensions.Find<global::Avalonia.Controls.Grid>(scope, "DocumentDirectionSettingPanel") : default(global::Avalonia.Controls.Grid);
    }

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.1.0")]
    internal Avalonia.Controls.Grid DocumentDirectionSettingPanel;
}
