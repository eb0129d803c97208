using System.Windows;

namespace WPF.Windows
{
    /// <summary>
    /// Base window of the WPF version's windows (SimpleWindow derives from it).
    /// </summary>
    public class CustomWindow : Window
    {
    }
}
