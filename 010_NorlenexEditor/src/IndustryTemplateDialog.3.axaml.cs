using System.ComponentModel;
using System.Reactive;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Svg.Skia;
using Norlenex.Screen.FetchTemplates;
using norlenex.Editor.Controls;
using norlenex.Editor.Helpers;
using norlenex.Editor.Workspace;
using norlenex.util.Controls;
using norlenex.util.Helpers;
using ReactiveUI;
namespace norlenex.Editor;

public partial class IndustryTemplateDialog : SimpleWindow
{
}
