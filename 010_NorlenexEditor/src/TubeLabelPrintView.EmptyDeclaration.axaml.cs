using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels;
using System.ComponentModel;

namespace norlenex.Editor;

public partial class TubeLabelPrintView : SimpleWindow
{
}
