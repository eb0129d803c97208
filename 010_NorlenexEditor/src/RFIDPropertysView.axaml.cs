using System.Diagnostics.CodeAnalysis;
using System.CodeDom.Compiler;
using Avalonia.Controls;
namespace norlenex.Editor
{
    /// <summary>
    /// Bindings resolve by reflection, so DataContext must expose RFIDTypes, RFIDType,
    /// RFIDPositions and RFIDPosition.
    /// </summary>
    public class RFIDPropertysView : UserControl
    {
        /// <summary>
        /// Without loading markup the panel shows nothing.
        /// </summary>
        public RFIDPropertysView() { InitializeComponent(); }
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.1.0"), global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
            }
        }
    }
}
