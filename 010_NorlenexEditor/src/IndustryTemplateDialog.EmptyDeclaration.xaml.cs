using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using norlenex.Languages;
using norlenex.util;
using Norlenex.WebApi;

namespace norlenex.Editor
{
    public partial class IndustryTemplateDialog : Controls.SimpleWindow
    {
    }
}
