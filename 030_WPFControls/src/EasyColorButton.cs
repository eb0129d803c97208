using System.Windows.Controls;

namespace WPF.Controls
{
    /// <summary>
    /// Button of the WPF version's windows (CheckUpdateView's cancel button).
    /// </summary>
    public class EasyColorButton : Button
    {
    }
}
