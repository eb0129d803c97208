using norlenex.Editor.Controls;
using norlenex.Editor.TemplateSelectors;
using norlenex.Print;

namespace norlenex.Editor;
public partial class TubeLabelPrintView : SimpleWindow {
  /// <summary>
  /// InitializeComponent loads the XAML resources; without it no templates or themes apply.
  /// </summary>
  public TubeLabelPrintView () : base () {
    InitializeComponent();
    // The repeat mode's M112233 picture and the 690-line toggle's text (the pieces
    // .RepeatModeM112233Content and .Line690Template).
    RepeatModeM112233Button.Content = BuildRepeatModeM112233Content();
    Line690CheckBox.Content = Line690Template.Build();
  }
}
