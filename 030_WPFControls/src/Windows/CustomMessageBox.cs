using System.Windows;

namespace WPF.Windows
{
    /// <summary>
    /// Message box of the WPF version: owned by the main window when there is one.
    /// </summary>
    public static class CustomMessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Window owner = Application.Current?.MainWindow;
            if (owner != null)
                return MessageBox.Show(owner, messageBoxText, caption, button);
            return MessageBox.Show(messageBoxText, caption, button);
        }
    }
}
