using norlenex.Editor.Controls;
using norlenex.Editor.TemplateSelectors;
using norlenex.Editor.ViewModels.Print;
using norlenex.Print;
using static norlenex.Editor.Localizer;

namespace norlenex.Editor;
public partial class TubeLabelPrintView : SimpleWindow {
  /// <summary>
  /// InitializeComponent loads the XAML resources; without it no templates or themes apply.
  /// </summary>
  public TubeLabelPrintView () : base () {
    InitializeComponent();
  }
}
