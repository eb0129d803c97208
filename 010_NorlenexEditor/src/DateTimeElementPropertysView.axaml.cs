using System.CodeDom.Compiler;
using Avalonia.Controls;
using Norlenex.Document.Views.ViewModels;

namespace norlenex.Editor;

public partial class DateTimeElementPropertysView : UserControl {
    public DateTimeElementPropertysView() {
        InitializeComponent();
    }

}
