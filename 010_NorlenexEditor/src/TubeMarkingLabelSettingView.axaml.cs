/*
 * Avalonia user control whose code-behind only loads its markup layout.
 */
using Avalonia.Controls;
using norlenex.Editor.Controls;
using norlenex.Editor.TemplateSelectors;
using Norlenex.WebApi.Model;

namespace norlenex.Editor;

public partial class TubeMarkingLabelSettingView : UserControl
{
    public TubeMarkingLabelSettingView()
    {
        // Builds the control tree declared in the paired markup file.
        InitializeComponent();
        
    }
}
