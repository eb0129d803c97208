/*
 * A user control whose clear-button handler empties the account text box.
 */
using norlenex.Editor.Controls;

namespace norlenex.Editor;

public partial class AccountBox : CustomUserControl
{
    public AccountBox()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Runs on any pointer press, since the handler never checks which button was used.
    /// </summary>
    private void ClearButton_MouseLeftButtonDown(object sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        AccountTextBox.Clear();
    }
}
