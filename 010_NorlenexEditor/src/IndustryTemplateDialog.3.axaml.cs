using System.ComponentModel;
using System.Reactive;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Svg.Skia;
using norlenex.Editor.Controls;
using ReactiveUI;
namespace norlenex.Editor;

public partial class IndustryTemplateDialog : SimpleWindow
{
}
