namespace WPF.Windows
{
    /// <summary>
    /// Plain dialog window of the WPF version (CheckUpdateView, NoNeedUpdateView).
    /// </summary>
    public class SimpleWindow : CustomWindow
    {
    }
}
