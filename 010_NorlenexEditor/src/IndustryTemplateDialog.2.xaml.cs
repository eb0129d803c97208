using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Norlenex.Templates.Database;
using Norlenex.Templates.Models;
using Norlenex.Templates.View;
using norlenex.languages;
using norlenex.util;
using norlenex.webApi;

namespace norlenex.Editor
{
    public partial class IndustryTemplateDialog : Controls.SimpleWindow
    {
    }
}
