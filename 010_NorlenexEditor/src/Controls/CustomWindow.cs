using Avalonia.Controls;

namespace norlenex.Editor.Controls
{
    /// <summary>
    /// Base window of the editor's windows (MainWindow, SimpleWindow and the dialogs).
    /// </summary>
    public class CustomWindow : Window
    {
    }
}
