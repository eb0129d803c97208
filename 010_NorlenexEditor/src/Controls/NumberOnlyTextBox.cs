/*
 * Admits only the digits 0–9. Typed text is filtered in OnTextInput, undo history is turned off
 * and the input method is disabled in the constructor. Paste keys are intercepted by handlers that
 * read the clipboard, splice the text into the current selection and assign the result only when
 * IsValidText finds every character is an ASCII digit. The caret is then placed after the pasted
 * part.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using System.Linq;

namespace norlenex.Editor.Controls;

/// <summary>
/// 只允许数字输入的 TextBox
/// </summary>
public class NumberOnlyTextBox : TextBox
{
    public NumberOnlyTextBox()
    {
        // An UndoLimit of 0 keeps no undo history.
        UndoLimit = 0;

        InputMethod.SetIsInputMethodEnabled(this, false);
    }
    /// <summary>
    /// 捕获 Ctrl+V（粘贴快捷键）
    /// </summary>
    private async void OnPreviewKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.V && e.KeyModifiers == KeyModifiers.Control)
        {

            e.Handled = true;
            OnPasting();
        }
        //Shift+Insert
        if (e.Key == Key.Insert && e.KeyModifiers == KeyModifiers.Shift)
        {

            e.Handled = true;
            OnPasting();
        }
    }

    /// <summary>
    /// Splices clipboard text over the selection, starting at the smaller end and removing the
    /// distance between the ends, so backward selections work; with null Text the pasted text
    /// stands alone. Example: '1234', selection 3..1, paste '9' gives '14' then '194', caret at 2.
    /// Without a clipboard an empty string is pasted, which just deletes the selection.
    /// </summary>
    protected async void OnPasting()
    {
        var topLevel = TopLevel.GetTopLevel(this);
        var clipboard = topLevel?.Clipboard;
        string text = string.Empty;
        if (clipboard is not null)
        {
            text = await clipboard.GetTextAsync() ?? string.Empty;
        }
        int curStart = System.Math.Min(SelectionStart, SelectionEnd);
        string newText = Text?.Remove(curStart, System.Math.Abs(SelectionEnd - SelectionStart)).Insert(curStart, text) ?? text;

        if (IsValidText(newText))
        {
            Text = newText;
            CaretIndex = curStart + text.Length;
        }
    }

    /// <summary>
    /// 输入检查
    /// </summary>
    /// <param name="e"></param>
    protected override void OnTextInput(TextInputEventArgs e)
    {
        // A whole input chunk is rejected if any character is not a digit; char.IsDigit also
        // accepts other Unicode decimal digits, unlike IsValidText.
        e.Handled = !e.Text.All(char.IsDigit);
        if (!e.Handled)
            base.OnTextInput(e);
    }

    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);
        // Tunnel routing with handledEventsToo set catches Ctrl+V and Shift+Insert before the TextBox's own paste,
        // even when the event is already handled.
        AddHandler(KeyDownEvent, async (s, ss) =>
        {
            // Shift+Insert goes to OnPasting, which is not awaited.
            if (ss.Key == Key.Insert && ss.KeyModifiers == KeyModifiers.Shift)
            {
                ss.Handled = true;
                OnPasting();
            }

            // For Ctrl+V the clipboard text itself must be all digits before splicing; otherwise
            // the text is left unchanged.
            if (ss.Key == Key.V && ss.KeyModifiers == KeyModifiers.Control)
            {
                ss.Handled = true;
                var topLevel = TopLevel.GetTopLevel(this);
                var clipboard = topLevel?.Clipboard;
                if (clipboard is not null)
                {
                    var text = await clipboard.GetTextAsync();
                    if (text != null)
                    {

                        if (text.All(char.IsDigit))
                        {
                            // Replaces the selection, or inserts at the caret when nothing is selected.
                            int curStart = System.Math.Min(SelectionStart, SelectionEnd);
                            string newText = Text?.Remove(curStart, System.Math.Abs(SelectionEnd - SelectionStart)).Insert(curStart, text) ?? text;


                            if (IsValidText(newText))
                            {
                                Text = newText;
                                CaretIndex = curStart + text.Length;
                            }


                        }

                    }
                }


            }
        }, RoutingStrategies.Tunnel, true);
    }

    /// <summary>
    /// Null or empty text is valid; otherwise each character must lie between '0' and '9'.
    /// </summary>
    private bool IsValidText(string textr)
    {
        if (textr == null || textr=="") 
            return true;

        foreach (var c in textr)
        {
            if (c < '0' || c > '9')
                return false;
        }
        return true;
    }

    /// <summary>
    /// Ctrl+V variant that inserts at CaretIndex without replacing a selection. Example: '12' with
    /// the caret at 1 and clipboard '3' gives '132', caret at 2.
    /// </summary>
    private async void OnPasteKeyDown(object? s, KeyEventArgs e)
    {
        if (e.Key == Key.V && e.KeyModifiers == KeyModifiers.Control)
        {
            e.Handled = true;
            var topLevel = TopLevel.GetTopLevel(this);
            var clipboard = topLevel?.Clipboard;
            if (clipboard is not null)
            {
                var text = await clipboard.GetTextAsync();
                if (text != null)
                {

                    if (text.All(char.IsDigit))
                    {
                        int curStart = CaretIndex;
                        string newText = Text?.Insert(curStart, text) ?? text;
                        if (IsValidText(newText))
                        {
                            Text = newText;
                            CaretIndex = curStart + text.Length;
                        }
                    }
                }
            }
        }
    }
}
