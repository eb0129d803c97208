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
  }
}
